/*
 * Base behaviour for a board block. SetData loads the block's spec and sprite. ConnectSlot and
 * Drop tie the block to a TileSlot, and Update animates an accelerating fall until the block
 * reaches its slot, then plays a landing effect. OnDamageBy passes hits to the slot's cover and
 * marks the block damaged; subclasses queue timers with AddEffectEndCheckTimer, and when the last
 * one fires, OnDamageComplete frees the slot and returns the block to BlockFactory. OnReturnToPool
 * and ShowFromPool reset the shared state between pool uses.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using System;
using UniRx;
using System.Collections.Generic;
using BLOCK_ACTION = SoundCommon.EnumBlockActionSound;
using BLOCK_SPECIAL_CREATION = SoundCommon.EnumSpecialBlockCreationSound;
using BLOCK_SPECIAL_ACTION = SoundCommon.EnumSpecialBlockActionSound;
using BLOCK_SPECIAL_COMPLETE = SoundCommon.EnumSpecialBlockCompleteSound;

public class Block : EventDispatcher
{
	[SerializeField]
	private SpriteRenderer dropEndEffectIcon;

	[SerializeField]
	private Effector dropEndEffector;

	public BLOCK_STATE currentState = BLOCK_STATE.IDLE;
	public BLOCK_DROP_STATE currentDropState = BLOCK_DROP_STATE.IDLE;

	protected BlockSpec specData;
	protected TileSlot _connectedSlot;
	protected SpriteRenderer _icon;
	protected bool IsReturnedPool;

	protected float _dropSpeed = GameDefine.DROP_SPEED;
	private bool _isDropComplete = true;

	/// <summary>
	/// Holds one entry per pending effect timer and serves only as a counter: when OnEffectProgress
	/// brings it to zero, the damage completes.
	/// </summary>
	protected Stack<IDisposable> _effectProgressTimer = new Stack<IDisposable>();

	public virtual void ShowFromPool()
	{
		IsReturnedPool = false;
		ShowIcon();
	}

	private bool _isShakeTweening;

	public void Shake()
	{
		// While a shake tween runs, further calls return at once, so neither a second shake nor a
		// second miss sound starts.
		if (_isShakeTweening == true)
		{
			return;
		}
		_isShakeTweening = true;
		GameObjectUtil.DoShakeRotationZ(transform, () =>
		{
			_isShakeTweening = false;
		});
		AudioManager.PlayEffect(SoundCommon.MATCH_MISS);
	}

	public bool IsDropPause
	{
		get
		{
			return this.currentDropState == BLOCK_DROP_STATE.PAUSE;
		}
	}

	public void HideIcon()
	{
		if (_icon != null)
			_icon.enabled = false;
	}

	public void ShowIcon()
	{
		if (_icon != null)
			_icon.enabled = true;
	}

	public virtual void SetData(BlockSpec specData)
	{
		DebugX.Log(specData);
		this.specData = specData;
		// Must run before code is read anywhere, since code reads specData; _icon stays null until
		// the first SetData, which the icon helpers tolerate.
		_icon = GetComponent<SpriteRenderer>();
		_icon.sprite = specData.blockAtlas.GetSprite(code);
		SetDropEndEffect();
	}

	protected virtual void SetDropEndEffect()
	{
		if (_icon != null && specData.IsDropEnable && dropEndEffector != null)
		{
			dropEndEffector.gameObject.SetActive(false);
			this.dropEndEffectIcon.sprite = _icon.sprite;
		}
	}

	public BlockSpec GetSpecData()
	{
		return specData;
	}

	public void ConnectSlot(TileSlot slot)
	{
		_connectedSlot = slot;
		this.name = _connectedSlot.name;
	}

	public TileSlot getConnectedSlot()
	{
		return _connectedSlot;
	}

	public void ChangeLayer(string layerName, int order)
	{
		if (_icon != null)
		{
			_icon.sortingLayerName = layerName;
			_icon.sortingOrder = order;
		}
	}

	public void MergeToSpecialBlock(TileSlot targetSlot, Action onComplete)
	{
		Vector3 sourcePos = targetSlot.transform.position;
		Vector3 destPos = this.transform.position;
		// This point lies 0.3 units on the side away from the target, so the block pulls back for
		// 0.1s, travels 0.3s onto the target slot, and only then runs the callback and returns to
		// the pool.
		Vector3 offsetPos = (sourcePos - destPos).normalized * -0.3f + destPos;

		transform.DOMove(offsetPos, 0.1f).OnComplete(() =>
		{
			transform.DOMove(targetSlot.transform.position, 0.3f).OnComplete(() =>
			{
				onComplete.Invoke();
				BlockFactory.Instance.ReturnBlock(this);
			});
		});
	}

	public bool IsDropEnableFromSpecData
	{
		get
		{
			return specData.IsDropEnable;
		}
	}

	public string code
	{
		get
		{
			return specData.code;
		}
	}

	private Vector2 _destPos;
	private TileSlot _destTileSlot;

	public void CheckAndCoverDamage(string code)
	{
		if (_connectedSlot == null)
			return;

		Block cover = _connectedSlot.GetCover();
        if (cover != null)
        {
			// Only general and special blocks pass damage on to the slot's cover; other block
			// types leave the cover untouched.
			if (this is GeneralBlock || this is SpecialBlock)
				cover.OnDamageBy(code);
        }
	}

	public virtual void OnDamgeByItem(HardItemController controller){}

	public virtual void OnDamageBy(string code)
	{
		// A block with no slot ignores damage entirely, including the cover check and the state
		// change.
		if (_connectedSlot == null)
			return;
		CheckAndCoverDamage(code);
		ChangeState(BLOCK_STATE.ON_DAMAGE);
	}

	public virtual void OnDestroyBySpecialBlock()
	{
	}
	public virtual void OnCompleteSpecialBlocksEffect()
	{
	}

	public virtual void Drop(TileSlot destTile)
	{
		_destTileSlot = destTile;

		_destTileSlot.connectBlock(this);
		_destPos = destTile.transform.localPosition;
		currentDropState = BLOCK_DROP_STATE.DROP;
		_isDropComplete = false;
		// Parenting to the destination's parent puts the block in the same space as _destPos, the
		// slot's local position, so Update can compare local y values directly.
		transform.SetParent(destTile.transform.parent);
	}

	public virtual void ChangePreviewIcon(string targetCode)
	{
	}

	void Update()
	{
		// The fall freezes, keeping its current speed, while the connected slot is locked, this
		// block's drop is paused, or the global DROP_LOCK is set.
		if (currentDropState != BLOCK_DROP_STATE.IDLE)
		{
			if (_connectedSlot != null)
			{
				if (_connectedSlot.currentState == TILE_SLOT_STATE.LOCK)
				{
					return;
				}
			}
			if (IsDropPause == true || DropController.DROP_LOCK == true)
			{
				return;
			}

			Vector2 pos = transform.localPosition;
			// The step scales with deltaTime while speed grows by DROP_ACC once per frame; for
			// example, speed 0.2 with deltaTime 0.016 moves the block 0.2 * 50 * 0.016 = 0.16
			// units down.
			pos.y += _dropSpeed * -1 * 50 * Time.deltaTime;
			_dropSpeed += GameDefine.DROP_ACC;
			transform.localPosition = pos;

			// Any overshoot past the destination is removed by snapping to the slot's origin, and
			// the speed resets so the next drop starts slow again.
			if (transform.localPosition.y <= _destPos.y)
			{
				currentDropState = BLOCK_DROP_STATE.IDLE;
				_dropSpeed = GameDefine.DROP_SPEED;
                transform.SetParent(_connectedSlot.transform);
				transform.localPosition = Vector2.zero;

				PlayDropEndTween();
				OnArriveDestTileOnDrop();
			}
		}
	}

	protected virtual void PlayDropEndTween()
	{
		if (dropEndEffector == null)
		{
			return;
		}
		
		// The real icon is hidden while the effector plays a copy of the same sprite; the
		// completion listener turns the effector off, removes the listener and shows the icon
		// again.
		HideIcon();

		dropEndEffectIcon.sprite = _icon.sprite;
		dropEndEffector.gameObject.SetActive(true);

		dropEndEffector.AddOnCompleteListener(() =>
		{
			dropEndEffector.gameObject.SetActive(false);
			dropEndEffector.RemoveListener();
			this.ShowIcon();
		});

		dropEndEffector.Play("BlockDrop", true);
		AudioManager.PlayEffect(SoundCommon.DROP_END);
	}

	public virtual void OnArriveDestTileOnDrop()
	{
	}

	public virtual void OnMatching()
	{
	}

	public virtual void CollectGoal(bool isDisplayUpdate = true)
	{
		IngameDataStorage.Instance.CollectGoal(code, isDisplayUpdate);
	}

	protected void OnEffectProgress()
	{
		// A one-shot timer releases itself after firing; the popped entry may belong to a timer
		// still pending, so it is only counted off here and not disposed.
		_effectProgressTimer.Pop();

		if (_effectProgressTimer.Count == 0)
		{
			OnDamageComplete();
		}
	}

	protected void AddEffectEndCheckTimer(float durationSec)
	{
		// AddTo(this) ties the timer to this GameObject. With timers of 0.3s and 0.5s, the first
		// firing leaves one entry and the second leaves none, so OnDamageComplete runs once, after
		// the longest timer.
		IDisposable disposable = Observable.Timer(TimeSpan.FromSeconds(durationSec)).Subscribe(__ => OnEffectProgress()).AddTo(this);
		_effectProgressTimer.Push(disposable);
	}

	public virtual void OnSyncDamageBySpecialBlock(string attackerCode = "")
	{
		
	}

	protected virtual void PlayBreakEffect()
	{
	}

	protected void ChangeState(BLOCK_STATE state)
	{
		currentState = state;
	}

	public void ChangeDropState(BLOCK_DROP_STATE state)
	{
		currentDropState = state;
	}

	protected virtual void MoveToTop()
	{
		// A separate pooled block with the same code makes the flight, so this block is
		// independent of the animation; this requires a connected slot and an entry for code in
		// goalItemPos.
		Block moveBlock = BlockFactory.Instance.GetBlock(code);
		moveBlock.transform.SetParent(_connectedSlot.transform);
		moveBlock.transform.localPosition = Vector3.zero;
		moveBlock.ChangeLayer(GameDefine.BLOCK_COLLECT_MOVE_LAYER, 0);

		float moveX = UnityEngine.Random.Range(-1f, 1.5f);
		float moveY = UnityEngine.Random.Range(-1f, -0.5f);

		Vector3 moveTargetPosition = new Vector3(moveBlock.transform.position.x + moveX, moveBlock.transform.position.y + moveY, moveBlock.transform.position.z);

		Vector2 goalItemPos = UIIngameTopGoalItem.goalItemPos[code];

		float dist = Vector2.Distance(moveTargetPosition, goalItemPos);
		// Flight time is 0.1s per unit of distance, for example 0.8s for 8 units; the scale
		// sequence grows over the first 70% of that time and shrinks to the goal scale over the
		// last 30%.
		float moveTime = dist * 0.1f;

		Vector3 orgScale = moveBlock.transform.localScale;

		Vector3[] pos =
		{
			moveTargetPosition,
			goalItemPos
		};
		// 이동하면서, 도착 지점 바로 직전에 빠르게 확대 후 원복되는 걸 보여주기 위함 받는 사람 표시해줘 라는 의미
		moveBlock.transform.DOPath(pos, moveTime, PathType.CatmullRom).SetEase(Ease.Linear).OnComplete(() =>
		{
			SignalManager<object>.Notify(SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, new SignalData<object>());
			BlockFactory.Instance.ReturnBlock(moveBlock);
		});

		float endScale = getGoalMoveScale();
		float collectMaxScale = GameDefine.COLLECTING_MAX_SCALE;
		var scaleSeq = DG.Tweening.DOTween.Sequence();
		scaleSeq.Append(moveBlock.transform.DOScale(new Vector3(collectMaxScale, collectMaxScale, 1), moveTime * 0.7f));
		scaleSeq.Append(moveBlock.transform.DOScale(new Vector3(endScale, endScale, 1), moveTime * 0.3f)).OnComplete(() =>
		{
			// The copy's original scale is restored because it goes back to the pool.
			moveBlock.transform.localScale = orgScale;
		});
	}

	protected float getGoalMoveScale()
	{
		// One or two goals give 0.8, three give 0.7, four give 0.6, and any other count gives 1.
		switch (IngameDataStorage.Instance.goalBlocks.Count)
		{
			case 1:
				return 0.8f;
			case 2:
				return 0.8f;
			case 3:
				return 0.7f;
			case 4:
				return 0.6f;
			default:
				return 1f;
		}
	}

	public void DisConnectSlot()
	{
		_connectedSlot = null;
	}

	public virtual void OnReturnToPool()
	{
		ChangeState(BLOCK_STATE.IDLE);
		IsReturnedPool = true;
		// Tweens are killed before the scale reset so that a running tween cannot overwrite the
		// reset values.
		transform.DOKill();
		transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		currentDropState = BLOCK_DROP_STATE.IDLE;
		if (_connectedSlot != null)
			_connectedSlot.disconnectBlock();
		ChangeLayer("Block", 0);
	}

	protected virtual void OnDamageComplete()
	{
		if (_connectedSlot != null)
		{
			_connectedSlot.disconnectBlock();
		}
		BlockFactory.Instance.ReturnBlock(this);
	}
}
