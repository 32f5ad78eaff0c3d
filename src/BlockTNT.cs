/*
 * Runs a blast block: a creation animation when shown, then an explosion on a ring of nearby slots
 * when run. ShowFromPool plays the creation effect one frame later. The effector is kept in
 * _effect and reused for the action animation. Run calls Attack, which sets ON_ATTACK, plays the
 * action effect with a board shake and collects targets. The targets are hit 0.2 s later. Damage
 * with any code other than UFOX2 is ignored.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UniRx;
using ZalriBex;

public class BlockTNT: SpecialBlock
{
	Effector _effect;

	public ShakeType shakeType;

	IDisposable _tntActionEffectTimer;

	public BlockTNT() 
	{
	}

	public override void ShowFromPool() {
		base.ShowFromPool();
		HideIcon();
		// shakeType is public and is reset to TNT on every reuse from the pool.
		shakeType = ShakeType.TNT;

		// The creation effect starts on the frame after ShowFromPool, not during it.
		Observable.TimerFrame(1).Subscribe(_ => 
		{
			this.PlayCreateEffect();
		});
	}

	public override void PlayCreateEffect() {
		string triggerName = "BlockTNTCreation";

		Animator eft = Singleton<EffectFactory>.Instance.GetSpecialBlockCreateEffect(code);
		eft.transform.SetParent(this.transform);
		eft.transform.localPosition = Vector2.zero;
		Effector tmpEffect = eft.GetComponent<Effector>();
		_effect = tmpEffect;

		// Without a creation effect, completion runs at once, so CREATE_EFFECT_COMPLETE is still
		// dispatched either way.
		if (UseCreateEffect) {
			HideIcon();
			tmpEffect.AddOnCompleteListener(delegate() {
				this.OnCreationEffectComplete();
			});
			tmpEffect.Play(triggerName, false);

			AudioManager.PlayEffect(SoundCommon.TNT_CREATION);
		} else {
			OnCreationEffectComplete();
		}
	}

	private void OnCreationEffectComplete() {
		_effect.RemoveListener();
		_effect.Stop();
		// The effect object is only deactivated, not returned; CreateActionEffect reactivates it
		// for the attack.
		_effect.gameObject.SetActive(false);

		ShowIcon();

		DispatchEvent(CREATE_EFFECT_COMPLETE);
	}

	public override void Run() {
		// A block with no slot returns early and neither calls base.Run nor attacks.
		if (_connectedSlot == null) {
			return;
		}
		base.Run();

		Attack();
	}


	public override void OnDamageBy(string code) {
		if (code.Equals(GameDefine.UFOX2)) {
			base.OnDamageBy(code);

			// The UFOX2 path removes the block from its slot and returns it to the pool at once.
			_connectedSlot.disconnectBlock();
			BlockFactory.Instance.ReturnBlock(this);
		}
	}

	protected override void Attack() {
		ChangeState(BLOCK_STATE.ON_ATTACK);

		CreateActionEffect();
		CollectTargetSlots();

		RemoveUfoReadyEffect();
	}

	public void CreateActionEffect() {
		HideIcon();
		_effect.gameObject.SetActive(true);
		string triggerName = "BlockTNTAction";
		_effect.AddOnCompleteListener(delegate(){
			_effect.RemoveListener();
			DispatchOnComplete();
		});
		ShakeBoard();
		_effect.Play(triggerName, true);

		AudioManager.PlayEffect(SoundCommon.TNT_RUN);
	}

	private void ShakeBoard() {
		BlockBoard.Instance.boardShaker.Shake(shakeType);
	}

	private void CollectTargetSlots() {
		// Targets are the six surrounding slots plus three slots in each column two away. At (5,4)
		// the extra slots are (3,3), (3,4), (3,5), (7,3), (7,4) and (7,5), for up to twelve slots.
		List<TileSlot> targetSlots = MapDataManager.Instance.GetAroundSixSlots(_connectedSlot.col, _connectedSlot.row);
		int col = _connectedSlot.col - 2;
		int row = _connectedSlot.row;
		CollectSideTargetSlot(col, row, targetSlots);

		col = _connectedSlot.col + 2;
		CollectSideTargetSlot(col, row, targetSlots);

		Observable.Timer(TimeSpan.FromSeconds(0.2f)).Subscribe(_ => {
			AttackTargetSlots(targetSlots);
		});
	}

	private void CollectSideTargetSlot(int col, int row, List<TileSlot> targetSlots) {
		MapDataManager mapDm = MapDataManager.Instance;
		for(int i = -1; i <= 1; i++) {
			int r = row + i;
			TileSlot slot = mapDm.getTileSlot(col, r);
			// Positions with no slot are skipped.
			if (slot != null) {
				targetSlots.Add(slot);
			}
		}
	}

	private void AttackTargetSlots(List<TileSlot> targetSlots) {
		for(int i = 0; i < targetSlots.Count; i++) {
			TileSlot slot = targetSlots[i];
			SpecialBlockController.Instance.AddTile(slot, true);
		}
	}

	public override void OnReturnToPool() {
		base.OnReturnToPool();

		if (_effect != null) {
			// The effect kept across the block's life goes back to the factory here.
			EffectFactory.Instance.ReturnEffect(_effect.gameObject);
		}

		RemoveUfoReadyEffect();
	}
}
