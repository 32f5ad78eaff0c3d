/*
 * Runs an ordinary block: it can show a preview of the special block it would form, and it breaks
 * through several paths. Damage, item hits, matches and special-block effects each change state,
 * add score and damage any cover, in varying order. All of them end in PlayBreakEffect. That
 * method first checks goal collection and then swaps the block for a pooled break animation.
 */
using System;
using UnityEngine;
using UniRx;
using ZalriBex;

public class GeneralBlock: Block 
{
	/// <summary>
	/// Name of the sprite last set, so the atlas is read only when the preview changes; cleared on
	/// pool return.
	/// </summary>
	string _lastPreviewIconName = string.Empty;

	public GeneralBlock() 
	{
	}

	/// <summary>
	/// Prefixes the block's code by target type: a ROCKET target gives "Rocket_" plus the code. Any
	/// other target falls back to the plain code, which restores the normal icon.
	/// </summary>
	public override void ChangePreviewIcon(string targetCode) {
		var changedCode = this.code;
		if (targetCode == GameDefine.ROCKET) {
			changedCode = "Rocket_" + this.code;
		} else if (targetCode == GameDefine.TNT) {
			changedCode = "TNT_" + this.code;
		} 
		else if (GameDefine.UFO_CODES.Contains(targetCode)) {
			changedCode = "UFO_" + this.code;
		}

		if (this._icon == null) {
			this._icon = this.GetComponent<SpriteRenderer>();
		}

		if (!_lastPreviewIconName.Equals(changedCode)) {
			this._icon.sprite = specData.blockAtlas.GetSprite(changedCode);
			_lastPreviewIconName = changedCode;
		}
	}

	public override void OnDamageBy(string code) {
		// A block with no slot, or one not IDLE, ignores damage, so a block already breaking
		// cannot break twice.
		if (_connectedSlot == null || currentState != BLOCK_STATE.IDLE) {
			return;
		}
		base.OnDamageBy(code);
		AddEffectEndCheckTimer(0.3f);
		PlayBreakEffect();
	}

	public override void OnDamgeByItem(HardItemController controller) {
		if (_connectedSlot == null || currentState != BLOCK_STATE.IDLE) {
			return;
		}

		Block cov = _connectedSlot.GetCover();
		if (cov != null) {
			// An item hit also damages the cover on this block's slot before the block breaks.
			cov.OnDamageBy(code);
		}

		ChangeState(BLOCK_STATE.ON_DAMAGE);
		AddEffectEndCheckTimer(0.3f);
		ObtainDefaultScore();
		PlayBreakEffect();

		AudioManager.PlayEffect(SoundCommon.MATCH);
	}

	public override void OnMatching() {
		ChangeState(BLOCK_STATE.ON_DAMAGE);

		ObtainDefaultScore();
		// 커버는 상시로 데미지를 받음
		CheckAndCoverDamage(code);

		AddEffectEndCheckTimer(0.3f);
		PlayBreakEffect();
		// Only the match path releases the slot here, after the break effect has started.
		_connectedSlot.disconnectBlock();
	}

	public override void OnCompleteSpecialBlocksEffect() {
		ChangeState(BLOCK_STATE.ON_DAMAGE);

		CheckAndCoverDamage(code);
		ObtainDefaultScore();
		PlayBreakEffect();

		AudioManager.PlayEffect(SoundCommon.MATCH);
	}

	private void ObtainDefaultScore() {
		ScoreManager.Instance.AddScore(GameDefine.MATCHING_SCORE);
	}

	protected override void PlayBreakEffect() {
		CheckGoalBlock();

		// The block is hidden and the break animation is placed at its local position under the
		// same parent.
		gameObject.SetActive(false);
		GameObject effect = EffectFactory.Instance.GetBlockBreakEffect(this.code);
		effect.transform.SetParent(gameObject.transform.parent);
		effect.transform.localPosition = gameObject.transform.localPosition;
		Effector effector = effect.GetComponent<Effector>();
		// The second character of code must be a digit: '3' gives index 2 into
		// EFFECT_BLOCK_COLOR_CODE.
		var colorIdx = int.Parse(code[1].ToString()) - 1;
		string triggerName = "BlockCrush" + GameDefine.EFFECT_BLOCK_COLOR_CODE[colorIdx];
		effector.AddOnCompleteListener(delegate () {
			effector.RemoveListener();
			EffectFactory.Instance.ReturnEffect(effect.gameObject);
		});
		effector.Play(triggerName, true);
	}

	private void CheckGoalBlock() {
		if (IngameDataStorage.Instance.IsGoalBlock(this.code)) {
			this.CollectGoal(false);

			// A goal block is also flown to its goal icon by MoveToTop.
			MoveToTop();
		}
	}

	public override void OnDestroyBySpecialBlock() {
		// Destruction by a special block returns the block to the pool with no effect or score.
		BlockFactory.Instance.ReturnBlock(this);
	}

	public override void OnReturnToPool() {
		base.OnReturnToPool();
		_lastPreviewIconName = string.Empty;
	}

}
