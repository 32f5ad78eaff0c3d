/*
 * Runs a combined rocket attack that clears three lines through the block's slot. Attack starts
 * the action animation and, 0.368 s later, shakes the board and walks the three lines. Each line
 * runs outward from the slot in both directions and queues every in-board slot with
 * SpecialBlockController. Each step adds 0.05 s of delay, so the blast spreads out from the
 * centre. The attack reports completion when the action animation ends, not when the line timers
 * fire.
 */
using System;
using UnityEngine;

using ZalriBex;
using UniRx;

public class BlockRocketX2: BlockMix {

	public BlockRocketX2() 
	{
	}

	protected override void Attack() {
		PlayEffect();

		Observable.Timer(TimeSpan.FromSeconds(0.368f)).Subscribe(__ => {
			ShakeBoard();
			RunTo11by5();
			RunTo12by6();
			RunTo2by7();
		});

		AudioManager.PlayEffect(SoundCommon.ROCKET_2_RUN);
	}

	private void ShakeBoard() {
		BlockBoard.Instance.boardShaker.Shake(ShakeType.ROCKET_X_ROCKET);
	}

	private void PlayEffect() {
		string triggerName = "BlockRocketxRocketAction";

		Animator eft = EffectFactory.Instance.GetSpecialBlockCreateEffect(code);
		eft.transform.SetParent(this.transform);
		eft.transform.localPosition = Vector2.zero;		
		Effector effector = eft.GetComponent<Effector>();
		effector.Stop();
		// The pooled effect goes back to the factory before completion is dispatched.
		effector.AddOnCompleteListener(delegate(){
			EffectFactory.Instance.ReturnEffect(effector.gameObject);
			DispatchOnComplete();
		});
		
		effector.Play(triggerName, false);
	}

	/// <summary>
	/// A diagonal on which the row shifts on every second column. Going left, an odd column lowers
	/// the row first. From (4,5) this visits (3,5), (2,4), (1,4), (0,3).
	/// </summary>
	private void RunTo2by7() {
		MapDataManager mapDm = MapDataManager.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;

		float startTime = 0;
		if (col % 2 == 1) {
			row--;
		}

		col--;
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			// Each timer is tied to this component with AddTo, and the delay grows 0.05 s per step
			// from the centre.
			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ => {
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);

			if (col % 2 == 1) {
				row--;
			}

			col--;
			startTime += 0.05f;
		}

		col = _connectedSlot.col;
		row = _connectedSlot.row;
		// Going right, an even column raises the row first. From (4,5) this visits (5,6), (6,6),
		// (7,7).
		if (col % 2 == 0) {
			row++;
		}

		col++;
		startTime = 0;
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ =>
			{
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);

			if (col % 2 == 0) {
				row++;
			}

			col++;
			startTime += 0.05f;
		}
	}

	/// <summary>
	/// The opposite diagonal. Going left, an even column raises the row: from (4,5) it visits
	/// (3,6), (2,6), (1,7). Going right, an odd column lowers it.
	/// </summary>
	private void RunTo11by5() {
		MapDataManager mapDm = MapDataManager.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;
		
		float startTime = 0;
		if (col % 2 == 0) {
			row++;
		}
		col--;

		// The walk stops at the first position IsInBoard rejects.
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ =>
			{
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);

			if (col % 2 == 0) {
				row++;
			}

			col--;
			startTime += 0.05f;
		}

		col = _connectedSlot.col;
		row = _connectedSlot.row;
		
		if (col % 2 == 1) {
			row--;
		}
		col++;

		startTime = 0;
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ =>
			{
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);

			if (col % 2 == 1) {
				row--;
			}

			col++;
			startTime += 0.05f;
		}
	}

	/// <summary>
	/// A straight line up and down the block's own column, both halves starting with no delay.
	/// </summary>
	private void RunTo12by6() {
		MapDataManager mapDm = MapDataManager.Instance;
		int col = _connectedSlot.col;
		int row = _connectedSlot.row;

		float startTime = 0;
		row--;
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ =>
			{
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);
			row--;
			startTime += 0.05f;
		}

		row = _connectedSlot.row;
		row++;

		startTime = 0;
		while(MapDataManager.IsInBoard(col, row)) {
			TileSlot slot = mapDm.getTileSlot(col, row); 

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ =>
			{
				SpecialBlockController.Instance.AddTile(slot, true);
			}).AddTo(this);
			row++;
			startTime += 0.05f;
		}
	}

}
