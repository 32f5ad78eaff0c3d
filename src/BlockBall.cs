/*
 * Breaks the ball once while NORMAL: damage switches it to ON_DAMAGE, plays the break effect and
 * runs OnEffectProgress 0.2 seconds later.
 */
using System;
using UniRx;
using DG.Tweening;

public class BlockBall : BlockObstacle, IAroundMatchingObstacle
{
	public void OnDamage(Block block)
	{
		if ((BLOCK_STATE.NORMAL != currentState))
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
