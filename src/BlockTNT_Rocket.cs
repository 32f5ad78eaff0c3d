/*
 * Runs a combined TNT and rocket blast. At 1.6 seconds into the merge animation, it hits two rings
 * of neighbours and fires rocket lines both ways along three hex axes, one ROCKET_INTERVAL per
 * step. Completion comes from a timer started at 2.14 seconds that waits MAX_COL such steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;

public class BlockTNT_Rocket : BlockMix
{
	IDisposable _completeTimer;

	public BlockTNT_Rocket()
	{

	}

	protected override void Attack()
	{
		PlayTNTRocketEffect("BlockRocketxTNTAction");
		Observable.Timer(TimeSpan.FromSeconds(1.6f)).Subscribe(x => {
			RunTNT();
			RunTo11by5();
			RunTo12by6();
			RunTo2by7();
			ShakeBoard();
		});

		AudioManager.PlayEffect(SoundCommon.ROCKET_TNT);
		Observable.Timer(TimeSpan.FromSeconds(2.14f)).Subscribe(x => {
			// Each step of a column-changing leg moves one column, so such a leg ends within
			// MAX_COL steps, and its last hit is due before this fires.
			_completeTimer = Observable.Timer(TimeSpan.FromSeconds(GameDefine.MAX_COL * GameDefine.ROCKET_INTERVAL)).Subscribe(_ => {
				DispatchOnComplete();
				_completeTimer.Dispose();
			});
		});
	}

	void ShakeBoard()
	{
		Singleton<BlockBoard>.Instance.boardShaker.Shake(ShakeType.TNT_X_ROCKET);
	}

	void PlayTNTRocketEffect(string triggerName)
	{
		Animator effect = Singleton<EffectFactory>.Instance.GetSpecialBlockCreateEffect(code);
		effect.transform.SetParent(transform);
		effect.transform.localPosition = Vector2.zero;

		Effector effector = effect.GetComponent<Effector>();
		effector.AddOnCompleteListener(()=> {
			Singleton<EffectFactory>.Instance.ReturnEffect(effect.gameObject);
			_completeTimer = Observable.Timer(TimeSpan.FromSeconds(GameDefine.MAX_COL * GameDefine.ROCKET_INTERVAL)).Subscribe(__ => {});	
		});
		effector.Play(triggerName, true, 0);
	}

	void RunTNT()
	{
		// The first ring is the six neighbours, and each neighbour's own neighbours form the
		// second ring. Slots shared by two neighbours can therefore be passed to AddTile more than
		// once.
		List<TileSlot> slots = Singleton<MapDataManager>.Instance.GetAroundSixSlots(_connectedSlot.col, _connectedSlot.row);

		for(int i = 0; i < slots.Count; i++){	
			TileSlot slot = slots[i];
			Singleton<SpecialBlockController>.Instance.AddTile(slot);

			List<TileSlot> nextSlots = Singleton<MapDataManager>.Instance.GetAroundSixSlots(slot.col, slot.row);
			for(int j = 0; j < nextSlots.Count; j++){
				Singleton<SpecialBlockController>.Instance.AddTile(nextSlots[j]);
			}
		}
	}

	#region  로켓 실행
	/// <summary>
	/// Walks the diagonal where the row falls going left and rises going right. Because odd columns
	/// are offset, the row changes only on alternate columns; from (4,5) the left leg hits (3,5),
	/// (2,4), (1,4), (0,3).
	/// </summary>
	void RunTo2by7()
	{
		MapDataManager mapDM = Singleton<MapDataManager>.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;

		float t = 0;

		if(col % 2 == 1) row--;
		col--;
		while(MapDataManager.IsInBoard(col, row)){
			TileSlot slot = mapDM.getTileSlot(col, row);
			// The delay t starts at 0 on each leg and grows by ROCKET_INTERVAL per step, so both
			// halves move outward together. AddTo ties the timer to this component's lifetime.
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);					
			}).AddTo(this);

			if(col % 2 == 1) row--;
			col--;
			t += GameDefine.ROCKET_INTERVAL;
		}

		col = _connectedSlot.col;
		row = _connectedSlot.row;
		if(col % 2 == 0) row++;
		col++;
		t = 0;
		while(MapDataManager.IsInBoard(col, row)){
			TileSlot slot = mapDM.getTileSlot(col, row);
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);					
			}).AddTo(this);

			if(col % 2 == 0) row++;
			col++;
			t += GameDefine.ROCKET_INTERVAL;
		}

	}

	/// <summary>
	/// Walks the other diagonal, where the row rises going left and falls going right, again only
	/// on alternate columns. From (4,5) the left leg hits (3,6), (2,6), (1,7).
	/// </summary>
	void RunTo11by5()
	{
		MapDataManager mapDM = Singleton<MapDataManager>.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;

		float t = 0;
		if(col % 2 == 0) row++;
		col--;
		while(MapDataManager.IsInBoard(col, row))
		{
			TileSlot slot = mapDM.getTileSlot(col, row);
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);						
			}).AddTo(this);

			if(col % 2 == 0) row++; ;
			col--;
			t += GameDefine.ROCKET_INTERVAL;
		}

		col = _connectedSlot.col;
		row = _connectedSlot.row;
		if(col % 2 == 1) row--;
		col++;
		t = 0;
		while(MapDataManager.IsInBoard(col, row))
		{
			TileSlot slot = mapDM.getTileSlot(col, row);
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);				
			}).AddTo(this);

			if(col % 2 == 1) row--;
			col++;
			t += GameDefine.ROCKET_INTERVAL;
		}

	}

	/// <summary>
	/// Walks the straight leg: the column stays fixed and the walk steps row by row in both
	/// directions.
	/// </summary>
	void RunTo12by6()
	{
		MapDataManager mapDM = Singleton<MapDataManager>.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;

		float t = 0;
		row--;
		while(MapDataManager.IsInBoard(col, row))
		{
			TileSlot slot = mapDM.getTileSlot(col, row);
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);				
			}).AddTo(this);

			row--;
			t += GameDefine.ROCKET_INTERVAL;
		}

		row = _connectedSlot.row;
		row++;
		t = 0;
		while(MapDataManager.IsInBoard(col, row))
		{
			TileSlot slot = mapDM.getTileSlot(col, row);
			Observable.Timer(TimeSpan.FromSeconds(t)).Subscribe(__ => {
				Singleton<SpecialBlockController>.Instance.AddTile(slot);				
			}).AddTo(this);

			row++;
			t += GameDefine.ROCKET_INTERVAL;
		}
	}

	#endregion
}
