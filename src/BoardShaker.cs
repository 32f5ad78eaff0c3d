using UnityEngine;
using DG.Tweening;

/// <summary>
/// Shakes the board (this transform) when a special block goes off, then puts it back where
/// InitPos said it rests.
/// </summary>
public class BoardShaker : MonoBehaviour
{
	private Vector3 _originPos;

	public void InitPos(Vector3 pos)
	{
		_originPos = pos;
	}

	public void Shake(ShakeType type)
	{
		float strength = 0.1f;
		float duration = 0.3f;
		switch (type)
		{
			case ShakeType.TNT:
			case ShakeType.UFO:
				strength = 0.15f;
				break;
			case ShakeType.ROCKET_X_ROCKET:
			case ShakeType.TNT_X_ROCKET:
			case ShakeType.UFO_X_ROCKET:
			case ShakeType.UFO_X_TNT:
				strength = 0.2f;
				duration = 0.4f;
				break;
			case ShakeType.TNT_X_TNT:
			case ShakeType.UFO_X_UFO:
				strength = 0.3f;
				duration = 0.5f;
				break;
		}

		transform.DOKill();
		transform.localPosition = _originPos;
		transform.DOShakePosition(duration, strength, 10, 90f, false, true).OnComplete(() =>
		{
			transform.localPosition = _originPos;
		});
	}
}
