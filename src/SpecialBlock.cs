/*
 * Base for special blocks. Run and Attack switch to ON_ATTACK, and subclasses override them and
 * PlayCreateEffect. Damage from another special block moves a NORMAL block to ON_DAMAGE and then
 * calls Attack. Item damage hits any cover on the slot and queues the slot with
 * SpecialBlockController. A single completion callback, set with AddOnComplete, is invoked by
 * DispatchOnComplete.
 */
using System;
using UnityEngine;

public class SpecialBlock : Block
{
	public static string CREATE_EFFECT_COMPLETE = "create_effect_complete";
	public static string RUN_COMPLETE = "run_complete";
	public bool UseCreateEffect = false;

    /// <summary>
    /// Holds one callback; AddOnComplete replaces any earlier one instead of adding to it.
    /// </summary>
    protected Action<SpecialBlock> _OnRunComplete;

    private Transform _ufoReadyEffect;
	
	public virtual void Run()
	{
        currentState = BLOCK_STATE.ON_ATTACK;
    }

	public virtual void PlayCreateEffect()
	{
	}

    public void AddUFOReadyEffect()
    {
        Transform effect = Singleton<EffectFactory>.Instance.GetEffectByName("FX_Block");
        effect.SetParent(this.transform);
        effect.localPosition = new Vector2(0f, 0f);
        // Plays BlockReady with the effect's own Block child sprite hidden. The reference is kept
        // so RemoveUfoReadyEffect can return it to the pool.
        effect.GetComponent<Effector>().Play("BlockReady", true);
        effect.Find("Block").GetComponent<SpriteRenderer>().enabled = false;
        _ufoReadyEffect = effect;
    }

    public void RemoveUfoReadyEffect()
    {
        if (_ufoReadyEffect != null)
        {
            Singleton<EffectFactory>.Instance.ReturnEffect(_ufoReadyEffect.gameObject);
            _ufoReadyEffect = null;
        }
    }

    public override void OnDamgeByItem(HardItemController controller)
    {
		if(null == _connectedSlot || BLOCK_STATE.NORMAL != currentState)
		{
			return;
		}
        Block block = _connectedSlot.GetCover();
        if (block != null)
        {
            block.OnDamageBy(this.code);
        }
        // The slot is queued as a trigger even when a cover took the hit.
        Singleton<SpecialBlockController>.Instance.AddTriggerTile(_connectedSlot);
    }

    public override void OnSyncDamageBySpecialBlock(string attackerCode = "")
    {
		if (BLOCK_STATE.NORMAL != currentState)
		{
			return;
		}
        // The ON_DAMAGE step before Attack keeps a second special-block hit from running the
        // attack twice.
        ChangeState(BLOCK_STATE.ON_DAMAGE);
        Attack();
    }

	protected virtual void Attack()
	{
		ChangeState(BLOCK_STATE.ON_ATTACK);
	}

	public override void OnCompleteSpecialBlocksEffect()
	{
		CheckAndCoverDamage(code);
		HideIcon();
	}

	public override void OnDestroyBySpecialBlock()
	{
		// Only a connected block is disconnected and pooled; otherwise nothing happens.
		if (null != _connectedSlot)
		{
			_connectedSlot.disconnectBlock();
			Singleton<BlockFactory>.Instance.ReturnBlock(this);
		}
		
	}

	public override void SetData(BlockSpec specData)
	{
		this.specData = specData;
		// The icon is this object's own SpriteRenderer.
		_icon = this.GetComponent<SpriteRenderer>();
    }

    public virtual void DispatchOnComplete()
    {
        if (_OnRunComplete != null)
            _OnRunComplete(this);
    }

    public void AddOnComplete(Action<SpecialBlock> onComplete)
    {
        _OnRunComplete = onComplete;
    }

    public void RemoveOnComplete()
    {
        _OnRunComplete = null;
    }
}
