/*
 * Gives a block drop animations and a collect sequence that runs when it lands on a bottom slot.
 * Drop plays the "A" animation and PlayDropEndTween plays the "B" one. OnArriveDestTileOnDrop
 * checks whether the block should be collected. A collect adds score and plays "C". When "C"
 * finishes, MoveToTop flies the block to its goal icon, "D" plays and the slot releases the block.
 * The static BRING_COUNT is shared by all instances.
 */
using System;
using UnityEngine;
using DG.Tweening;

using ZalriBex;


public class BlockBring: Block 
{
	[SerializeField] Effector _effector;

	/// <summary>
	/// Shared by every instance: raised when a collect animation starts and lowered when its "C"
	/// part completes, so it is nonzero while any "C" animation is running.
	/// </summary>
	public static int BRING_COUNT = 0;

	public BlockBring() 
	{
	}

	public override void OnDamageBy(string code) {
		// Damage is only passed on to any cover; the block itself does not break here.
		CheckAndCoverDamage(code);
	}
	
	public override void SetData(BlockSpec specData) {
		base.SetData(specData);
		// The effector stays inactive except while one of this block's animations is playing.
		_effector.gameObject.SetActive(false);
	}

	public override void Drop(TileSlot destTile) {
		HideIcon();
		base.Drop(destTile);

		_effector.gameObject.SetActive(true);
		// Built from the third character of code, so code must be at least three characters long;
		// a third character '3' gives "BringDown3A".
		string triggerName = "BringDown" + code[2] + "A";
		// The listener is added before Play so that the animation's end hides the effector,
		// detaches itself and restores the icon.
		_effector.AddOnCompleteListener(delegate(){
			_effector.gameObject.SetActive(false);
			_effector.RemoveListener();
			ShowIcon();
		});
		_effector.Play(triggerName, true);
	}

	protected override void PlayDropEndTween() {
		HideIcon();

		_effector.gameObject.SetActive(true);
		_effector.AddOnCompleteListener(delegate(){
			_effector.gameObject.SetActive(false);
			_effector.RemoveListener();
			ShowIcon();
		});

		string triggerName = "BringDown" + code[2] + "B";
		_effector.Play(triggerName , true);
		AudioManager.PlayEffect(SoundCommon.BLOCK_FLOWER_DROP);
	}

	public override void OnArriveDestTileOnDrop() {
		CheckBringDownGoalBlock();
	}

	private void CheckBringDownGoalBlock() {
		// Only a block on a bottom slot whose spec sets ISBringDownBlock is collected; any other
		// arrival does nothing.
		if (_connectedSlot.isBottom && specData.ISBringDownBlock) {
			ScoreManager.Instance.AddScore(GameDefine.COLLECT_BRING_DOWN_SCORE);

			PlayCollectEffect();

			CollectGoal(false);
		}
	}

	private void PlayCollectEffect() {
		HideIcon();
		BRING_COUNT++;
		string triggerName = "BringDown" + code[2] + "C";
		// The slot is released only after "C" ends, so the block keeps its slot for the whole
		// first animation.
		_effector.AddOnCompleteListener(delegate () {
			BRING_COUNT--;
			MoveToTop();
			_effector.RemoveListener();

			// MoveToTop후 콜랙트 레이어로 바꿔준 경우이기 때문에.
			PCSortingGroup sortingGroup = _effector.gameObject.GetComponent<PCSortingGroup>();
			// Order 1 on the collect-move layer, set after MoveToTop put the block on order 0.
			sortingGroup.SortingLayer = GameDefine.BLOCK_COLLECT_MOVE_LAYER;
			sortingGroup.SortingLayerIndex = 1;
			sortingGroup.Apply();

			triggerName = "BringDown" + code[2] + "D";
			_effector.Play(triggerName, true);

			_connectedSlot.disconnectBlock();

		});
		_effector.Play(triggerName, true);
		AudioManager.PlayEffect(SoundCommon.BLOCK_FLOWER_COLLECTING);
	}

	protected virtual void MoveToTop() {
		BlockBring moveBlock = this;
		// Reparenting to the slot and zeroing the local position puts the flight start exactly on
		// the slot.
		moveBlock.transform.SetParent(this._connectedSlot.transform);
		moveBlock.transform.localPosition = Vector2.zero;
		moveBlock.ChangeLayer(GameDefine.BLOCK_COLLECT_MOVE_LAYER, 0);

		Vector3 startPos = moveBlock.transform.position;
		// The start point is jittered: x by -1 to 1.5, y by -1 to -0.5.
		startPos.x += UnityEngine.Random.Range(-1f, 1.5f);
		startPos.y += UnityEngine.Random.Range(-1f, -0.5f);

		Vector2 vEndPos = UIIngameTopGoalItem.goalItemPos[this.code];
		float distance = Vector2.Distance(startPos, vEndPos );
		// Flight time grows with distance: 8 units take 0.8 s.
		float duration = distance * 0.1f;

		// 이펙트와 탑 재료의 수집 타이밍이 맞지 않아서 탑 재료에 트윈을 걸어준다.
		var orgScale = moveBlock.transform.localScale;
		var path = new Vector3[]{ startPos, vEndPos };
		// When the path ends, the goal display is told to refresh and the block goes back to the
		// pool.
		moveBlock.transform.DOPath(path, duration, PathType.CatmullRom).OnComplete(()=> {
			SignalManager<object>.Notify(SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, new SignalData<object>());
			BlockFactory.Instance.ReturnBlock(moveBlock);
		}).SetEase(Ease.Linear);

		var goalScale = getGoalMoveScale();
		// The scale tweens take 70% and then 30% of the flight time, so they end together with the
		// path. The block grows to 0.8 of the maximum collecting scale and then shrinks to the
		// goal scale. Its original scale is restored at the end, so a pooled block comes back at
		// normal size.
		float endScale = GameDefine.COLLECTING_MAX_SCALE * 0.8f;

		Sequence mySequence = DOTween.Sequence();
		mySequence.Append(transform.DOScale( new Vector3(endScale,endScale,1),duration*0.7f ));
		mySequence.Append(transform.DOScale( new Vector3(goalScale,goalScale,1),duration * 0.3f ).OnComplete(()=> {
			moveBlock.transform.localScale = orgScale;
		}));
	}

}
