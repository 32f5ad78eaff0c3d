/*
 * Runs a double-UFO blast. Run takes a drop lock, then a run effect plays beside the block and the
 * board shakes. At 2.5 seconds every non-sleeping slot is damaged in a ripple ordered by distance;
 * once the farthest ring is due, the lock is released, the block is returned and the drop sequence
 * runs. The effect goes back at 4 seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;
using System;

public class BlockUFOX2 : BlockMix
{

	Dictionary<int, List<TileSlot>> _dicTargetSlots = new Dictionary<int, List<TileSlot>>();
	List<TileSlot> _targetSlotList = new List<TileSlot>();

	public BlockUFOX2()
	{

	}

	public void Run()
	{
		// The lock taken here is released in Annihilation's final timer, which holds drops while
		// the ripple runs.
		DropController.ADDDropLockCount(this.GetType());
		Attack();
	}

	protected override void Attack()
	{
		CreateUFOEffect();
	}

	#region  UFO 이펙트 
	void CreateUFOEffect()
	{
		GameObject effect = Singleton<EffectFactory>.Instance.GetSpecialBlockRunEffect(code);
		effect.transform.SetParent(transform.parent);
		effect.transform.localPosition = transform.localPosition;	

		Observable.Timer(TimeSpan.FromSeconds(2.5)).Subscribe(_ => {
			Annihilation();
		});

		Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ => {
			Singleton<EffectFactory>.Instance.ReturnEffect(effect);
		});	

		AudioManager.PlayEffect(SoundCommon.UFO_2);

		ShakeBoard();
	}	
	#endregion

	#region  주위 블록들 파괴
	void Annihilation()
	{
		CollectTargetSlotsByDistance();
		var slots = _dicTargetSlots.Keys;
		float maxDelay = 0;
		foreach (int key in slots)
		{
		    List<TileSlot> value = _dicTargetSlots[key];
			// The ring key is the floor of the squared distance, at 0.01 s per unit. A slot at
			// squared distance 4.7 gets key 4 and is hit after 0.04 s; the block's own slot has
			// key 0 and is hit at once.
			float delay = key * 0.01f;
			maxDelay = Mathf.Max(delay, maxDelay);
			
			foreach(TileSlot tile in value){			
				// Cleared straight away for every target, before its delayed damage.
				tile.RemoveAdjacencySpecialBlockEffect();
				Observable.Timer(TimeSpan.FromSeconds(delay)).Subscribe(_ => {
					tile.OnDamageBy(code);// Tile안에 있는 Block의 OnDamageBy를 호출합니다. Tile은 단지 연결고리
					if(tile.getBlock() is ITargetSpecialBlock)
					{
						(tile.getBlock() as ITargetSpecialBlock).OnDamage(this);
					}
				});
			}
		}

		Observable.Timer(TimeSpan.FromSeconds(maxDelay)).Subscribe(_ => {
			DropController.DecreaseDropLockCount();
			ReturnThis();
			Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.DROP, default(ObserverData), true);		
		});
	}
	
	void ShakeBoard()
	{
		Singleton<BlockBoard>.Instance.boardShaker.Shake(ShakeType.UFO_X_UFO);
	}

	void ReturnThis()
	{
		_connectedSlot.disconnectBlock();
		Singleton<BlockFactory>.Instance.ReturnBlock(this);
	}

	void CollectTargetSlotsByDistance()
	{
		List<TileSlot> allSlots = Singleton<MapDataManager>.Instance.GetAllSlots();
		Vector3 dirVec;
		float magnitude;
		foreach(TileSlot slot in allSlots)
		{
			if(slot.currentState == TILE_SLOT_STATE.SLEEP) continue;

			dirVec = slot.transform.localPosition - _connectedSlot.transform.localPosition;
			magnitude = dirVec.sqrMagnitude;

			int key = Mathf.FloorToInt(magnitude);
			if(!_dicTargetSlots.ContainsKey(key))
			{
				_dicTargetSlots[key] = new List<TileSlot>();
			}
			_dicTargetSlots[key].Add(slot);
			_targetSlotList.Add(slot);
		}
	}
	#endregion

	public override void OnReturnToPool()
	{
		base.OnReturnToPool();
		_dicTargetSlots.Clear();
		_targetSlotList.Clear();
	}
}
