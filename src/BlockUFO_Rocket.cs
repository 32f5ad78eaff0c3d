/*
 * Runs a UFO and rocket merge. It finds the UFO colour, plays the first UFO animation and sends a
 * line every 0.1 s to each slot of that colour, where a rocket replaces the block. Once all
 * started lines have landed, the lines are returned 0.5 s later with the second animation, and the
 * rockets fire 0.1 s apart. Completion follows the last rocket, or the second animation when no
 * rocket was made.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using System;
using DG.Tweening;

public class BlockUFO_Rocket : BlockMix
{
	string _colorCode;
	BlockFactory _blockFactory;
	Effector _ufoEffect;
	List<TileSlot> _rocketSlots = new List<TileSlot>();
	List<GameObject> _lineEffects = new List<GameObject>();

	public BlockUFO_Rocket()
	{

	}

	protected override void Attack()
	{
		ChangeState(BLOCK_STATE.ON_ATTACK);
		_blockFactory = Singleton<BlockFactory>.Instance;		
		SetColorCode();
		CreateActionEffect();
		CreateRockets();

		AudioManager.PlayEffect(SoundCommon.UFO_ROCKET);
	}

	void SetColorCode()
	{
		foreach(string code in _mergeBlockCodes){
			if(GameDefine.UFO_CODES.IndexOf(code) > -1)
			{
				// The colour is "b" plus the UFO code's second character. For example, a second
				// character of 3 gives "b3", and the sprite below becomes "UFO_3".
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
		ufo00.GetComponent<SpriteRenderer>().sprite = specData.blockAtlas.GetSprite("UFO_" + _colorCode[1]);;

		Effector effector = effect.GetComponent<Effector>();
		_ufoEffect = effector;
		_ufoEffect.AddOnCompleteListener(() =>
		{
			_ufoEffect.RemoveListener();
			// With no colour targets no line ever lands, so this is the path that still reaches
			// the second animation.
			if(_rocketSlots.Count == 0)
			{
 				CompleteLineEffects();
			}
		});

		_ufoEffect.Play(triggerName, true, 0);
	}	

	#endregion

	#region  로켓 만들기
	void CreateRockets()
	{
		List<TileSlot> allSlots = Singleton<MapDataManager>.Instance.GetAllSlots();
		var rocketTargets =  allSlots.Where(s => s.code.Equals(_colorCode));
		BlockFactory factory = Singleton<BlockFactory>.Instance;

		float f = 0;
		foreach (var slot in rocketTargets){		
			// Delays run 0.1, 0.2, 0.3 s and so on, one step per target.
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
		Transform tf = Singleton<EffectFactory>.Instance.GetEffectByName(lineObject.name);
		tf.transform.SetParent(_connectedSlot.transform);
		tf.transform.localPosition = Vector2.zero;
		_lineEffects.Add(tf.gameObject);

		tf.transform.DOMove(slot.transform.position, 0.2f).OnComplete(()=> {
			CreateRocketOnslot(slot);

			// Checked on each arrival. _lineEffects counts lines started so far and _rocketSlots
			// counts arrivals, so equality means every started line has landed.
			if(_lineEffects.Count == _rocketSlots.Count)
			{
				CompleteLineEffects();
				RunRockets();
			}
		});
	}

	void CreateRocketOnslot(TileSlot slot)
	{
		slot.DestroyBlock();

		BlockRocket rocket = _blockFactory.GetBlock(GameDefine.ROCKET) as BlockRocket;
		rocket.transform.SetParent(slot.transform);
		rocket.transform.localPosition = Vector2.zero;
		rocket.UseCreateEffect = false;
		rocket.AddUFOReadyEffect();
		_rocketSlots.Add(slot);
		slot.connectBlock(rocket);
		rocket.shakeType = ShakeType.UFO_X_ROCKET;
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
			if(_rocketSlots.Count == 0){
			 	AllComplete();
			}
		});

		_ufoEffect.Play("BlockWildActionB", true, 0);
	}
	#endregion

	void RunRockets()
	{
		Observable.Timer(TimeSpan.FromSeconds(0.5f)).Subscribe(_ => {
			float f = 0;
			int totalCount = 0;
			foreach(var rocketSlot in _rocketSlots){		
				f += 0.1f;

				Observable.Timer(TimeSpan.FromSeconds(f)).Subscribe(__ => {
					// All these closures share this counter, so the call that reaches the total
					// finishes the block. Slots emptied in the meantime are still counted but are
					// not re-added.
					totalCount += 1;
					if(rocketSlot.getBlock() != null){
						Singleton<SpecialBlockController>.Instance.AddTile(rocketSlot);
					}

					if(totalCount == _rocketSlots.Count)
					{
						AllComplete();
					}
				}).AddTo(this);
			}	
		});
	}

	void AllComplete()
	{
		Singleton<EffectFactory>.Instance.ReturnEffect(_ufoEffect.gameObject);		
		DispatchOnComplete();
	}

	public override void OnReturnToPool()
	{
		base.OnReturnToPool();
		_rocketSlots.Clear();
		_lineEffects.Clear();
	}
}
