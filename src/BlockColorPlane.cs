/*
 * Collects a color plane when a match of its own color lands beside it, or with no color check on
 * item, direct or special-block damage. Every path goes through Collecting, which acts once while
 * NORMAL: it detaches the slot, adds score, counts the opb goal, hides the icon and plays a
 * balloon burst. The burst's 0.9-second timer returns the effect and then the block to their
 * factories.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class BlockColorPlane : BlockObstacle, IAroundMatchingObstacle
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
		Collecting();
	}

	public void OnDamage(Block block)
	{
		if (CheckColorCode(block.code))
		{
			Collecting();
		}
	}

	private bool CheckColorCode(string code)
	{
		// Takes characters 2 and 3 of this block's code for the comparison; a code "abcdef" gives
		// "cd".
		string colorCode = this.code.Substring(2, 2);
		if (colorCode.Equals(code))
		{
			return true;
		}
		return false;
	}

	private void Collecting()
	{
		if ((BLOCK_STATE.NORMAL != currentState))
		{
			return;
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		_connectedSlot.disconnectBlock();
		Singleton<ScoreManager>.Instance.AddScore(GameDefine.COLLECT_COLOR_PLANE_SCORE);
		CollectGoal();
		HideIcon();
		PlayBoomEffect();
	}

	public override void CollectGoal(bool isDisplayUpdate = true)
	{
		Singleton<IngameDataStorage>.Instance.CollectGoal("opb", isDisplayUpdate);
	}

	private void PlayBoomEffect()
	{
		// The fourth code character is a digit counted from 1, so '1' selects effect color index
		// 0.
		int index = int.Parse(code[3].ToString()) - 1;
		string colorCode = GameDefine.EFFECT_BLOCK_COLOR_CODE[index];
		Transform effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_Balloon" + colorCode);
		effect.transform.SetParent(this.transform);
		effect.transform.localPosition = Vector2.zero;
		Observable.Timer(TimeSpan.FromSeconds(0.9f)).
					Subscribe(_ =>
					{
						Singleton<EffectFactory>.Instance.ReturnEffect(effect.gameObject);
						this.OnDamageComplete();
					}).
					AddTo(this);

		AudioManager.PlayEffect(SoundCommon.BALLOON, false);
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
