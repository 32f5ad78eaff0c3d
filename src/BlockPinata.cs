/*
 * Breaks the pinata through the shared ON_DAMAGE path: break effect at once, and OnEffectProgress
 * after 0.2 seconds, with the timer pushed onto _effectProgressTimer.
 */
using System;
using UniRx;
using DG.Tweening;

public class BlockPinata : BlockObstacle, ITargetSpecialBlock
{
	public void OnDamage(Block block)
	{
		if ((BLOCK_STATE.NORMAL != currentState) && !(block is SpecialBlock))
		{
			return;
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		PlayBreakEffect();

		var breakTimer = Observable.Timer(TimeSpan.FromSeconds(0.2f)).
			Subscribe(__ =>
			{
				OnEffectProgress();
			}).
			AddTo(this);
		_effectProgressTimer.Push(breakTimer);
	}
}
