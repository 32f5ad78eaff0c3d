/*
 * Wood breaks in one hit from matching, direct or special-block damage. Break acts once while
 * NORMAL: it counts a goal under the block's own code, adds score, hides the icon and plays a
 * break effect parented to the slot. The effect returns itself when done. The block is then
 * disconnected and pooled at once, so the effect outlives it.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;

public class BlockWood : BlockObstacle, IAroundMatchingObstacle
{
	public override void OnDamgeByItem(HardItemController controller)
	{
		if(null == _connectedSlot || BLOCK_STATE.NORMAL != currentState)
		{
			return;
		}
		// Item hits strike a cover on the slot first; the wood itself breaks only when no cover is
		// present.
		Block block = _connectedSlot.GetCover();
		if(null != block)
		{
			block.OnDamageBy(this.code);
		}
		else
		{
			Break();
		}
	}

	public override void OnDamageBy(string code)
	{
		OnDamage(null);
	}

	public void OnDamage(Block block)
	{
		Break();
	}

	private void Break()
	{
		if (BLOCK_STATE.NORMAL != currentState)
		{
			return;
		}
		ChangeState(BLOCK_STATE.ON_DAMAGE);
		Singleton<IngameDataStorage>.Instance.CollectGoal(code);
		Singleton<ScoreManager>.Instance.AddScore(GameDefine.BREAK_WOOD);
		PlayWoodBreakEffect();
		OnDamageComplete();
	}
	private void PlayWoodBreakEffect()
	{
		HideIcon();
		Transform effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_WoodBlock");
		effect.transform.SetParent(this.transform.parent);
		effect.transform.transform.localPosition = Vector2.zero;
		var effector = effect.GetComponent<Effector>();
		effector.AddOnCompleteListener(()=>
		{
			effector.RemoveListener();
			Singleton<EffectFactory>.Instance.ReturnEffect(effector.gameObject);
		});
		effector.Play("WoodBlock01");
		AudioManager.PlayEffect(SoundCommon.WOOD, false);
	}

	public override void OnCompleteSpecialBlocksEffect()
	{
		Break();
	}

	protected override void OnDamageComplete()
	{
		if (null != _connectedSlot)
		{
			_connectedSlot.disconnectBlock();
		}
		Singleton<BlockFactory>.Instance.ReturnBlock(this);
	}
}
