/*
 * Collects a beach-ball plane on any matching, direct, item or special-block damage, with no color
 * check. Item damage is ignored when the plane has no slot. Collecting acts once while NORMAL: it
 * detaches the slot, adds the plane score, counts the goal, hides the icon and starts the ball
 * burst. After 0.9 seconds the burst is returned to the effect pool and the block to the block
 * factory.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class BlockPlane : BlockObstacle, IAroundMatchingObstacle
{
	public override void ShowFromPool()
	{
		base.ShowFromPool();
		gameObject.SetActive(true);
	}

	public override void OnDamgeByItem(HardItemController controller)
	{
		if (null == _connectedSlot)
		{
			return;
		}

		Collecting();
	}

	public override void OnDamageBy(string code)
	{
		OnDamage(null);
	}
	
	public void OnDamage(Block block)
	{
		Collecting();
	}

	private void Collecting()
	{
		if ((BLOCK_STATE.NORMAL != currentState))
		{
			return;
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		_connectedSlot.disconnectBlock();
		Singleton<ScoreManager>.Instance.AddScore(GameDefine.COLLECT_PLANE_SCORE);
		CollectGoal();
		HideIcon();
		PlayBoomEffect();
	}

	private void PlayBoomEffect()
	{
		Transform effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_Ball");
		effect.transform.SetParent(this.transform);
		effect.transform.localPosition = Vector2.zero;
		Observable.Timer(TimeSpan.FromSeconds(0.9f)).
					Subscribe(_ =>
					{
						Singleton<EffectFactory>.Instance.ReturnEffect(effect.gameObject);
						this.OnDamageComplete();
					}).
					AddTo(this);
		AudioManager.PlayEffect(SoundCommon.BEACH_BALL, false);
	}

	protected override void OnDamageComplete()
	{
		Singleton<BlockFactory>.Instance.ReturnBlock(this);
	}

	public override void OnCompleteSpecialBlocksEffect()
	{
		Collecting();
	}
}
