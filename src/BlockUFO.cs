/*
 * Runs a colour-clearing block: it strikes every slot holding its colour. SetData takes the colour
 * from the code. Run calls Attack, which sets ON_ATTACK, plays "BlockWildActionA" and gathers
 * matching slots not already targeted. Every target is queued with SpecialBlockController
 * immediately. A line effect then flies to each target, 0.1 s apart, and lights it on arrival.
 * Half a second after the last line lands, "BlockWildActionB" plays; when it ends, the line
 * effects are returned and completion is dispatched. _createLineIndex and the three lists carry
 * this state between tween callbacks and are reset on reuse.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UniRx;
using DG.Tweening;
using ZalriBex;

public class BlockUFO: SpecialBlock
{
	Effector _effect;
	private string _colorCode;
	/// <summary>
	/// Counts line tweens that have landed; reset in ShowFromPool and used to index _targetSlots.
	/// </summary>
	private int _createLineIndex;

	private List<GameObject> _lineEffects = new List<GameObject>();
	private List<TileSlot> _targetSlots = new List<TileSlot>();
	private List<GameObject> _lightEffects = new List<GameObject>();

	public BlockUFO() 
	{
	}

	public override void ShowFromPool() {
		base.ShowFromPool();

		_createLineIndex = 0;

		HideIcon();

		Observable.TimerFrame(1).Subscribe(_ => {
			this.PlayCreateEffect();
		});
	}

	public override void OnDamageBy(string code) {
		// A block that is not on a slot ignores damage.
		if (_connectedSlot == null) {
			return;
		}
		CheckAndCoverDamage(code);
	}

	public override void SetData(BlockSpec specData) {
		base.SetData(specData);
		// "b" plus the second character of code: a second character '3' gives "b3". This is
		// compared with slot codes in CollectTargets.
		_colorCode = "b" + code[1];
	}

	public override void PlayCreateEffect() {
		string triggerName = "BlockWildCreation";

		Animator eft = EffectFactory.Instance.GetSpecialBlockCreateEffect(code);
		eft.transform.SetParent(this.transform);
		eft.transform.localPosition = Vector2.zero;
		Transform ufo = eft.transform.Find("Wild_00");
		// The creation animation's "Wild_00" child shows this block's current sprite.
		ufo.GetComponent<SpriteRenderer>().sprite = this.GetComponent<SpriteRenderer>().sprite;
		Effector tmpEffect = eft.GetComponent<Effector>();
		_effect = tmpEffect;

		if (UseCreateEffect) {
			HideIcon();
			tmpEffect.gameObject.SetActive(true);
			tmpEffect.AddOnCompleteListener(delegate() {
				ShowIcon();
				this.OnCreationEffectComplete();
			});
			tmpEffect.Play(triggerName, true);
			AudioManager.PlayEffect(SoundCommon.UFO_CREATION);
		} else {
			OnCreationEffectComplete();
		}
	}

	private void OnCreationEffectComplete() {
		_effect.RemoveListener();
		_effect.Stop();
		_effect.gameObject.SetActive(false);
		ShowIcon();
		DispatchEvent(CREATE_EFFECT_COMPLETE);
	}

	public string colorCode {
		get { return _colorCode; }
	}

	public override void Run() {
		base.Run();

		Attack();
	}

	protected override void Attack() {
		ChangeState(BLOCK_STATE.ON_ATTACK);

		CreateActionEffect();

		CollectTargets();
		CreateLineEffects();
	}

	private void CreateLineEffects() {
		float startTime = 0;
		float time = 0.1f;

		foreach(TileSlot slot in _targetSlots) {
			// All targets are queued at once; only the visual lines are staggered. With four
			// targets, lines start at 0, 0.1, 0.2 and 0.3 s, the last lands at 0.5 s and the boom
			// starts at 1.0 s.
			SpecialBlockController.Instance.AddTile(slot, true);

			Observable.Timer(TimeSpan.FromSeconds(startTime)).Subscribe(_ => 
			{
				this.CreateTheLineEffect(slot);
			}).AddTo(this);
			startTime += time;
		}

		// With no targets, the boom plays at once, so completion is still dispatched.
		if (_targetSlots.Count == 0) {
			PlayBoomEffect();
		}
	}

	private void CreateActionEffect() {
		string triggerName = "BlockWildActionA";

		HideIcon();
		_effect.gameObject.SetActive(true);
		_effect.Play(triggerName, false);

		AudioManager.PlayEffect(SoundCommon.UFO_RUN);
	}
	
	private void CreateTheLineEffect(TileSlot slot) {
		BlockSpec spec = this.specData;
		GameObject eftPrefab = spec.RunEffectPrefab2;
		Transform eft = EffectFactory.Instance.GetEffectByName(eftPrefab.name);
		// Each line starts at the UFO's slot and moves in world space to the target in 0.2 s.
		eft.SetParent(_connectedSlot.transform);
		eft.localPosition = Vector2.zero;
		eft.transform.DOMove(slot.transform.position, 0.2f).OnComplete(() => {
			// Indexes by the counter, not the captured slot. The two match only because every
			// tween lasts 0.2 s and starts in list order.
			TileSlot targetSlot = _targetSlots[_createLineIndex];
			CreateLightEffectOnTargetSlot(targetSlot);

			// Checked before the counter is advanced, so only the last line's tween triggers the
			// finish.
			if (_createLineIndex == _targetSlots.Count - 1) {
				CompleteLineEffects();
			}

			_createLineIndex++;
		});

		_lineEffects.Add(eft.gameObject);

	}

	private void CompleteLineEffects() {
		Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(__ => 
		{
			this.PlayBoomEffect();
		});
	}

	private void PlayBoomEffect() {
		// Line effects are returned only when the boom animation ends; light effects are returned
		// as soon as it starts.
		_effect.AddOnCompleteListener(delegate(){
			_effect.RemoveListener();

			foreach(GameObject eft1 in _lineEffects) {
				EffectFactory.Instance.ReturnEffect(eft1);
			}

			DispatchOnComplete();
		});
		_effect.Play("BlockWildActionB", true);
		ShakeBoard();

		EffectFactory ef = EffectFactory.Instance;
		foreach(GameObject eft in _lightEffects) {
			ef.ReturnEffect(eft);
		}
		AudioManager.PlayEffect(SoundCommon.UFO_RUN_BOOM);
	}

	private void ShakeBoard() {
		BlockBoard.Instance.boardShaker.Shake(ShakeType.UFO);
	}

	private void CollectTargets() 
	{
		_targetSlots.Clear();

		SpecialBlockController spController = SpecialBlockController.Instance;

		List<TileSlot> AllSlots = MapDataManager.Instance.GetAllSlots();

		// 받기중인 블럭이 존재하는 슬롯 제외.
		var slotQuery = from t in AllSlots
					where t.code == _colorCode
					where !spController.ContainTargetBlock(t) 
					select t;

		// Replaces the cleared list with a new one holding matching slots that
		// SpecialBlockController does not already target.
		_targetSlots = slotQuery.ToList();
	}

	private void CreateLightEffectOnTargetSlot(TileSlot targetSlot) {
		Block block = targetSlot.getBlock();
		// An empty target slot gets no light effect, though its line still counts toward
		// finishing.
		if (block == null) {
			return;
		}

		string triggerName = "BlockReady";

		GameObject eftPrefab = this.specData.RunEffectPrefab;
      	Transform eft = HSPoolManager.Instance.GetEffect(eftPrefab.name);
      	eft.SetParent(targetSlot.transform);
      	eft.localPosition = Vector2.zero;
		eft.localScale = Vector2.one;

		SpriteRenderer blockSprite = eft.transform.Find("Block").GetComponent<SpriteRenderer>();
		// The highlight shows the target block's own sprite from this spec's atlas.
		blockSprite.sprite = specData.blockAtlas.GetSprite(block.code);

		Effector childEft = eft.GetComponent<Effector>();

		childEft.Play(triggerName, true);
		_lightEffects.Add(childEft.gameObject);

		Block cov = targetSlot.GetCover();
		if (cov != null) {
			// A cover on the target slot is moved to the "Effect2" layer, order 1.
			cov.ChangeLayer("Effect2", 1);
		}
	}

	public override void DispatchOnComplete() {
		// The run-complete callback fires first, if set, and then the COMPLETE event.
		if (_OnRunComplete != null) {
			_OnRunComplete(this);
		}

		DispatchEvent(COMPLETE);
	}

	public override void OnReturnToPool() {
		base.OnReturnToPool();

		// The pooled effect objects in these lists were handed back in PlayBoomEffect; only the
		// references are dropped.
		_lineEffects.Clear();
		_lightEffects.Clear();

		if (_effect != null) {
			EffectFactory.Instance.ReturnEffect(_effect.gameObject);
		}
	}
}
