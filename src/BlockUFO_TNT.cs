/*
 * Runs a UFO and TNT merge. It takes the UFO colour from the merged codes, plays the first UFO
 * animation and sends a line every 0.1 s to each slot of that colour, where a TNT with a UFO-ready
 * effect replaces the block. When arrivals match the lines sent, the lines are returned 0.5 s
 * later with the second animation, and the TNTs go off one by one. Completion follows the last
 * TNT, or the second animation when none were made.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using System;
using DG.Tweening;

public class BlockUFO_TNT : BlockMix
{
	string _colorCode;
	int _totalCount;
	BlockFactory _blockFactory;
	Effector _ufoEffect;
	List<TileSlot> _tnts = new List<TileSlot>();
	List<GameObject> _lineEffects = new List<GameObject>();

	public BlockUFO_TNT()
	{

	}

	protected override void Attack()
	{
		_blockFactory = Singleton<BlockFactory>.Instance;	
		SetColorCode();
		CreateActionEffect();
		CreateTNTs();

		AudioManager.PlayEffect(SoundCommon.UFO_TNT);
	}

	void SetColorCode()
	{
		foreach(string code in _mergeBlockCodes){
			if(GameDefine.UFO_CODES.IndexOf(code) > -1)
			{
				// For example, a UFO code with 5 as its second character gives the colour "b5" and
				// the sprite "UFO_5".
				_colorCode = "b" + code[1];
				break;
			}
		}
	}


	#region 레이저 UFO 이펙트
	void CreateActionEffect()
	{
		string triggerName = "BlockWildActionA";

		Animator effect = Singleton<EffectFactory>.Instance.GetSpecialBlockCreateEffect(code);
		effect.transform.SetParent(transform);
		effect.transform.localPosition = Vector2.zero;

		Transform ufo00 = effect.transform.Find("Wild_00");
		ufo00.GetComponent<SpriteRenderer>().sprite = specData.blockAtlas.GetSprite("UFO_" + _colorCode[1]);

		Effector effector = effect.GetComponent<Effector>();
		_ufoEffect = effector;
		_ufoEffect.AddOnCompleteListener(() =>
		{
			_ufoEffect.RemoveListener();
			// The end of the first animation moves on to line cleanup and the second animation
			// only while no TNT has been made.
			if(_tnts.Count == 0)
			{
 				CompleteLineEffects();
			}
		});

		_ufoEffect.Play(triggerName, true, 0);
	}	

	#endregion

	#region  TNT 블록 만들기
	void CreateTNTs()
	{
		List<TileSlot> allSlots = Singleton<MapDataManager>.Instance.GetAllSlots();
		var tntTargets =  allSlots.Where(s => s.code.Equals(_colorCode));

		float f = 0;
		int totalCount = tntTargets.Count();
		foreach (var slot in tntTargets){		
			f += 0.1f;

			Observable.Timer(TimeSpan.FromSeconds(f)).Subscribe(_ => {							
				CreateLineEffect(slot);
			}).AddTo(this);
		}
	}

	void CreateLineEffect(TileSlot slot)
	{

		BlockSpec specData = this.specData;
		GameObject lineObject = specData.RunEffectPrefab2;
		Transform tf = Singleton<HSPoolManager>.Instance.GetEffect(lineObject.name);
		tf.transform.SetParent(_connectedSlot.transform);
		tf.transform.localPosition = Vector2.zero;

		_lineEffects.Add(tf.gameObject);

		tf.transform.DOMove(slot.transform.position, 0.2f).OnComplete(()=> {
			CreateTNTOnslot(slot);
			// _lineEffects counts lines launched and _tnts counts arrivals, so equality means
			// every launched line has landed.
			if(_lineEffects.Count == _tnts.Count)
			{
				CompleteLineEffects();
				RunTNTS();
			}
		});
	}

	void CreateTNTOnslot(TileSlot slot)
	{
		// Removes the coloured block so the new TNT can be connected to the slot.
		slot.DestroyBlock();

		BlockTNT tnt = _blockFactory.GetBlock(GameDefine.TNT) as BlockTNT;
		tnt.transform.SetParent(slot.transform);
		tnt.transform.localPosition = Vector2.zero;
		tnt.UseCreateEffect = false;
		tnt.AddUFOReadyEffect();
		_tnts.Add(slot);
		slot.connectBlock(tnt);
		tnt.shakeType = ShakeType.UFO_X_TNT;
	}

	void CompleteLineEffects()
	{
		Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ => {
			foreach(var lineEffect in _lineEffects){
				Singleton<EffectFactory>.Instance.ReturnEffect(lineEffect);
			}

			PlayBoomEffect();
		});
	}
	void PlayBoomEffect()
	{
		_ufoEffect.AddOnCompleteListener(() => {
			_ufoEffect.RemoveListener();
			if(_tnts.Count == 0){
			 	AllComplete();
			}
		});

		_ufoEffect.Play("BlockWildActionB", true, 0);
	}
	#endregion

	void RunTNTS()
	{
		Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ => {
			float f = 0;
			int totalCount = 0;
			foreach(var tntSlot in _tnts){		
				f += 0.1f;

				Observable.Timer(TimeSpan.FromSeconds(f)).Subscribe(__ => {
					totalCount += 1;			
					Block block = tntSlot.getBlock();			
					// Skips TNTs no longer in NORMAL state, but still counts them toward
					// completion.
					if(block != null && block.currentState == BLOCK_STATE.NORMAL){
						Singleton<SpecialBlockController>.Instance.AddTile(tntSlot);
					}

					if(totalCount == _tnts.Count)
					{
						AllComplete();
					}
				}).AddTo(this);
			}	
		});

		// Runs synchronously, before the 0.5 s timer fires, and only when the list is empty.
		if(_tnts.Count == 0) AllComplete();
	}

	void AllComplete()
	{
		Singleton<EffectFactory>.Instance.ReturnEffect(_ufoEffect.gameObject);		
		DispatchOnComplete();
	}

	public override void OnReturnToPool()
	{
		base.OnReturnToPool();
		// Cleared so a pooled block starts its next merge with no slots or lines left from the
		// previous one.
		_tnts.Clear();
		_lineEffects.Clear();
	}

}
