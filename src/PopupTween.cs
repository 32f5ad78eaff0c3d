using System;
using UnityEngine;
using DG.Tweening;

/// <summary>
/// Opening and closing animation of a popup: scales the target (the popup's panel, else this object) up
/// from startScale or down to it, then calls back.
/// </summary>
public class PopupTween : MonoBehaviour
{
	public Transform target;
	public float showTime = 0.25f;
	public float closeTime = 0.15f;
	public float startScale = 0.5f;

	private Transform Target
	{
		get { return target != null ? target : transform; }
	}

	public void ShowPopup(Action done = null)
	{
		Target.DOKill();
		Target.localScale = Vector3.one * startScale;
		Target.DOScale(Vector3.one, showTime).SetEase(Ease.OutBack).OnComplete(() =>
		{
			if (done != null)
				done();
		});
	}

	public void ShowPopupimmediate(Action done = null)
	{
		Target.DOKill();
		Target.localScale = Vector3.one;
		if (done != null)
			done();
	}

	public void ClosePopup(Action done = null)
	{
		Target.DOKill();
		Target.DOScale(Vector3.one * startScale, closeTime).SetEase(Ease.InBack).OnComplete(() =>
		{
			Target.localScale = Vector3.one;
			if (done != null)
				done();
		});
	}
}
