using System;
using UnityEngine;
using UniRx;

/// <summary>
/// Plays an effect animation and tells its listeners when it has finished. The animation's length
/// is set in the inspector (duration); completion fires that long after Play.
/// </summary>
public class Effector : MonoBehaviour
{
	[SerializeField]
	private float duration = 1f;

	private Animator _animator;
	private Action _onComplete;
	private IDisposable _timer;

	public void AddOnCompleteListener(Action listener)
	{
		_onComplete += listener;
	}

	public void RemoveListener()
	{
		_onComplete = null;
	}

	/// <summary>
	/// Plays the state named trigger on the given layer, from its start unless fromStart is false.
	/// A new Play restarts the completion time.
	/// </summary>
	public void Play(string trigger, bool fromStart = true, int layer = 0)
	{
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}
		if (_animator != null)
		{
			_animator.Play(trigger, layer, fromStart ? 0f : float.NegativeInfinity);
		}

		Stop();
		_timer = Observable.Timer(TimeSpan.FromSeconds(duration)).Subscribe(__ => OnComplete());
	}

	/// <summary>
	/// Cancels a running play; its listeners are not called.
	/// </summary>
	public void Stop()
	{
		if (_timer != null)
		{
			_timer.Dispose();
			_timer = null;
		}
	}

	/// <summary>
	/// Called before the effect goes back to the pool, so a pooled effect carries no pending play
	/// or old listeners into its next use.
	/// </summary>
	public void OnToPool()
	{
		Stop();
		RemoveListener();
	}

	private void OnComplete()
	{
		_timer = null;
		// Listeners may remove themselves or add new ones while running.
		Action listeners = _onComplete;
		if (listeners != null)
		{
			listeners();
		}
	}
}
