using System;
using UnityEngine;
using DG.Tweening;

public static class GameObjectUtil
{
	public static void SetParentWithZeroPos(this Transform target, Transform parent)
	{
		target.SetParent(parent);
		target.localPosition = Vector3.zero;
	}

	/// <summary>
	/// Wobbles the z rotation left and right and back to where it was, then calls onComplete.
	/// </summary>
	public static void DoShakeRotationZ(Transform target, Action onComplete)
	{
		Vector3 org = target.localEulerAngles;
		Sequence seq = DOTween.Sequence();
		seq.Append(target.DOLocalRotate(new Vector3(org.x, org.y, org.z + 10f), 0.05f));
		seq.Append(target.DOLocalRotate(new Vector3(org.x, org.y, org.z - 10f), 0.1f));
		seq.Append(target.DOLocalRotate(new Vector3(org.x, org.y, org.z + 5f), 0.08f));
		seq.Append(target.DOLocalRotate(org, 0.05f));
		seq.OnComplete(() =>
		{
			target.localEulerAngles = org;
			onComplete();
		});
	}
}
