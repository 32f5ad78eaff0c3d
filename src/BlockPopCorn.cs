/*
 * Popcorn obstacle with hit points. Each qualifying hit from a match, item or special block lowers
 * _currentHP, plays the damage animation for that step and swaps the icon. At zero it breaks: it
 * scores, counts the opc goal, bursts, then damages obstacle neighbours among the six surrounding
 * slots. A 0.65-second timer returns it to the pool. Each animation takes a DropController lock,
 * and its completion path releases it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UniRx;

public class BlockPopCorn : BlockObstacle, IAroundMatchingObstacle
{
	[SerializeField] private EffectorByTimer _effector;
	[SerializeField] public List<Sprite> popCornIcons = new List<Sprite>();

	/// <summary>
	/// Reset to 4 on every ShowFromPool; SetPhase can lower it from the block code.
	/// </summary>
	private int _currentHP = 4;

	private int _col;
	private int _row;

	public override void ShowFromPool()
	{
		base.ShowFromPool();
		ShowIcon();

		_currentHP = 4;

		_effector.Stop();
		_effector.gameObject.SetActive(false);
	}

	public void SetPhase(string code)
	{
		// The fourth code character sets HP: '3' leaves three hits and shows icon index 2.
		_currentHP = int.Parse(code[3].ToString());
		SetPhaseIcon();
	}

	public override void OnDamageBy(string code)
	{
		OnDamage(null);
	}

	public override void OnDamgeByItem(HardItemController controller)
	{
		if (null == _connectedSlot)
		{
			return;
		}
		OnDamage(null);
	}

	public void OnDamage(Block block)
	{
		// Hits are ignored while the block is detached or dropping.
		if ((null == _connectedSlot) ||
			(DROP_STATE.NORMAL != currentDropState))
		{
			return;
		}
		DecreaseHPByMatching();
	}

	private void DecreaseHPByMatching()
	{
		_currentHP--;
		if (_currentHP <= 0)
		{
			_currentHP = 0;
			Break();
		}
		else
		{
			PlayDamageEffect();
			SetPhaseIcon();
		}
	}

	private void PlayDamageEffect()
	{
		HideIcon();
		DropController.ADDDropLockCount(this.GetType());
		_effector.gameObject.SetActive(true);
		// Named after the HP before the hit: dropping from 3 to 2 plays "Popcorn03". The
		// completion callback releases the lock taken just above.
		_effector.Play("Popcorn0" + (_currentHP + 1), () =>
        {
			DropController.DecreaseDropLockCount();
		});
		AudioManager.PlayEffect(SoundCommon.POP_CORN_BOOM, false);
	}

	private void DecreaseHPBySpecialBlock()
	{
		_currentHP--;
		if (_currentHP <= 0)
		{
			_currentHP = 0;
		}
		else
		{
			SetPhaseIcon();
		}
	}

	private void SetPhaseIcon()
	{
		// HP 1 to 4 maps to sprites 0 to 3.
		var index = _currentHP -1 ;
		_icon.sprite = popCornIcons[index];
	}

	private void Break()
	{
		if (BLOCK_STATE.NORMAL != currentState)
		{
			return;
		}
		
		ChangeState(BLOCK_STATE.ON_DAMAGE);
		// Coordinates are saved before disconnecting, because AttackAroundObstacle needs them
		// after the slot is gone.
		_col = _connectedSlot.col;
		_row = _connectedSlot.row;
		_connectedSlot.disconnectBlock();
		Singleton<ScoreManager>.Instance.AddScore(GameDefine.BREAK_POPCORN);
		CollectGoal();
		PlayCollectingAnimation();
	}

	private void PlayCollectingAnimation()
	{
		DropController.ADDDropLockCount(this.GetType());
		HideIcon();
		_effector.gameObject.SetActive(true);
		// The burst starts one frame after the effector is activated. Only the end of the burst
		// attacks neighbours.
		Observable.TimerFrame(1).
			Subscribe(_ =>
			{
				_effector.Play("Popcorn01", ()=>
				{
					AttackAroundObstacle();
				});
			});

		// Returns the block after 0.65 seconds unless it is already pooled; AttackAroundObstacle
		// also handles that case.
		Observable.Timer(TimeSpan.FromSeconds(0.65f)).
			Subscribe(_ =>
			{
				if (!IsReturnedPool)
				{
					Singleton<BlockFactory>.Instance.ReturnBlock(this);
				}
			}).
			AddTo(this);
		AudioManager.PlayEffect(SoundCommon.POP_CORN_COLLECTING, false);
	}

	public override void CollectGoal(bool isDisplayUpdate = true)
	{
		Singleton<IngameDataStorage>.Instance.CollectGoal("opc", true);
	}

	private void AttackAroundObstacle()
	{
		// If the pool return came first, nothing is damaged, but the drop lock taken in
		// PlayCollectingAnimation is still released.
		if (IsReturnedPool)
		{
			DropController.DecreaseDropLockCount();
			return;
		}

		IList<TileSlot> aroundSlots = Singleton<MapDataManager>.Instance.GetAroundSixSlots(_col, _row);

		const float aroundDamageDelay = 0.05f;
		foreach (var slot in aroundSlots)
		{
			var block = slot.getBlock();
			if (null != block)
			{
				if(block is BlockObstacle)
				{
					// Only obstacle neighbours are hit, each 0.05 seconds later through its slot,
					// with this block's code as the attacker.
					Observable.Timer(TimeSpan.FromSeconds(aroundDamageDelay)).
						Subscribe(_ =>
						{
							slot.OnDamageBy(code);
						});
				}
				
			}
		}
		// Releases the burst's drop lock after the same short delay as the neighbour hits.
		Observable.Timer(TimeSpan.FromSeconds(aroundDamageDelay)).
			Subscribe(_ =>
			{
				DropController.DecreaseDropLockCount();
			});
	}

	public override void OnSyncDamageBySpecialBlock(string attackerCode = "")
	{
		// Special-block hits use the matching path, including its damage animation and drop lock.
		DecreaseHPByMatching();
	}

	public override void OnCompleteSpecialBlocksEffect()
	{

	}
}
