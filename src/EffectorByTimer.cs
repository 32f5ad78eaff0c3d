using System;
using UnityEngine;
using UniRx;

/// <summary>
/// Plays an effect animation and calls back after a fixed time set in the inspector.
/// </summary>
public class EffectorByTimer : MonoBehaviour
{
	[SerializeField]
	private float time = 1f;

	private IDisposable _timer;

	public void Play(string trigger, Action onComplete)
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			animator.Play(trigger, 0, 0f);
		}

		Stop();
		_timer = Observable.Timer(TimeSpan.FromSeconds(time)).Subscribe(__ =>
		{
			_timer = null;
			onComplete();
		});
	}

	public void Stop()
	{
		if (_timer != null)
		{
			_timer.Dispose();
			_timer = null;
		}
	}
}
