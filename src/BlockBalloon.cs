/*
 * Breaks the balloon only when it is NORMAL and the damaging block's code equals color_code;
 * ON_DAMAGE then blocks repeat hits before OnEffectProgress runs 0.2 seconds later.
 */
using System;
using UniRx;
using DG.Tweening;
using UnityEngine;
public class BlockBalloon : BlockObstacle, IAroundMatchingObstacle
{
	[SerializeField] private string color_code;

	public void OnDamage(Block block)
	{
		if (BLOCK_STATE.NORMAL != currentState || block.code != color_code)
		{
			return;
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		PlayBreakEffect();

		var breakTimer = Observable.Timer(TimeSpan.FromSeconds(0.2f)).
			Subscribe(__ =>
			{
				OnEffectProgress();
			})
			.AddTo(this);
		_effectProgressTimer.Push(breakTimer);
	}
}
