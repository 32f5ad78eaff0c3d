/*
 * Runs a combined TNT blast. It plays the merge animation, and 1.4 seconds in it sends every slot
 * of a 7x7 window around the block to the special-block controller and shakes the board. The end
 * of the animation returns the effect and signals completion.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;

public class BlockTNTX2 : BlockMix
{
	List<TileSlot> _attackTargetSlots = new List<TileSlot>();

	public BlockTNTX2()
	{

	}

	protected override void Attack()
	{
		PlayEffect();
		// Runs right after PlayEffect schedules its timer, so the target list is filled before the
		// 1.4 second hit reads it.
		CollectTargetSlots();
	}

	void PlayEffect()
	{
		string triggerName = "BlockTNTxTNTAction";

		Animator effect = Singleton<EffectFactory>.Instance.GetSpecialBlockCreateEffect(code);
		effect.transform.SetParent(transform);
		effect.transform.localPosition = Vector2.zero;

		Effector effector = effect.GetComponent<Effector>();

		Observable.Timer(TimeSpan.FromSeconds(1.4f)).Subscribe(_ => {
			AttackTargetSlots();
			ShakeBoard();
		});

		effector.AddOnCompleteListener(() => {
			Singleton<EffectFactory>.Instance.ReturnEffect(effect.gameObject);
			DispatchOnComplete();
		});

		effector.Play(triggerName, true, 0);

		AudioManager.PlayEffect(SoundCommon.TNT_2_RUN);
	}

	void ShakeBoard()
	{
		Singleton<BlockBoard>.Instance.boardShaker.Shake(ShakeType.TNT_X_TNT);
	}

	void CollectTargetSlots()
	{
		MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;

		int targetCol = 0;
		int targetRow = 0;
		_attackTargetSlots.Clear();
		for(int i = -3; i <= 3; i++){
			for(int j = -3; j <= 3; j++){
				targetCol = i + _connectedSlot.col;
				targetRow = j + _connectedSlot.row;

				// Odd target columns drop their top row (j of -3). For example, from column 2,
				// column 3 scans rows row-2 to row+3, while columns 1, 2 and 4 scan row-3 to
				// row+3.
				if( targetCol % 2 == 1 && j == -3 ) continue;

				TileSlot slot = mapDataManager.getTileSlot(targetCol, targetRow);
				if(slot != null) {
					CollectionUtil.AddUnique(_attackTargetSlots, slot);
				}
			}
		}
	}

	void AttackTargetSlots()
	{
		foreach(TileSlot slot in _attackTargetSlots){
			Singleton<SpecialBlockController>.Instance.AddTile(slot);
		}
	}
}
