/*
 * Gathers the tiles hit during one special-block turn and decides when that turn is finished.
 * Special blocks are tracked separately from the other blocks they strike. Each special block
 * reports back through OnCompleteSpecialBlock. Once all of them have reported, every collected
 * block is told the effect ended and borders are hidden. After 0.5 s the blocks are destroyed, the
 * drop lock taken in AddTriggerTile is released, state is cleared, and the drop step runs. Events
 * go out through an EventDispatcher that must sit on the same GameObject.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System;
using System.Linq;

/// <summary>
/// 스페셜 영역 정보 및 블럭 정보를 저장하는 곳.
/// 특정 영역에 특수 블럭이 모두 도달했다면, 능력을 사용한다.
/// </summary>
public class SpecialBlockController : Singleton<SpecialBlockController>
{
	public static string SPECIAL_BLOCK_EFFECT_COMPLETE = "special_block_effect_complete";
	public static string SPECIAL_BLOCK_COMPLETE = "special_block_complete";

    [SerializeField] private BlockPreviewIconController _blockPreviewController;

    /// <summary>
    /// Both tables are keyed by slot name, so a slot is registered at most once per turn in each.
    /// </summary>
    private Dictionary<string, TileSlot> _dicSpecialTiles = new Dictionary<string, TileSlot>();
	private Dictionary<string, TileSlot> _dicTargetTiles = new Dictionary<string, TileSlot>();
    private List<TileSlot> _drawnBorderSlots = new List<TileSlot>();
    private List<Block> _allBlocks = new List<Block>();

    /// <summary>
    /// Compared against the number of registered special tiles to tell when every special block has
    /// finished.
    /// </summary>
    private int _currentCompleteSpecialBlockCount = 0;
    private TileSlot _triggerSlot;

    private IDisposable _specialBlockRemoveDelay;

	/// <summary>
	/// Entry point for a turn: it takes a drop lock that only the delayed cleanup in
	/// NotifyOnDestroyBySpecialBlock releases, and it remembers the slot that started the chain.
	/// </summary>
	public void AddTriggerTile(TileSlot tile)
	{
        DropController.ADDDropLockCount(GetType());
        _triggerSlot = tile;
        AddTile(tile);
	}

	public void AddTile(TileSlot tile, bool isSync = true)
	{
		var block = tile.getBlock();
        if (block != null)
        {
            if (block is SpecialBlock)
            {
                AddSpecialBlockTile(tile, isSync);
            }
            else
            {
                AddTargetTileSlot(tile);
            }
        }
	}

	/// <summary>
	/// With two arguments, C# picks the first overload, so this one runs only with three. It
	/// ignores sleeping slots, always syncs damage and does not apply the trigger-only UFO rule.
	/// </summary>
	public void AddTile(TileSlot tile, bool byHardItem, bool isSync = true)
	{
		if (tile.currentState == TILE_SLOT_STATE.SLEEP)
		{
			return;
		}
			
        var block = tile.getBlock();
        if (block != null)
        {
            if (block is SpecialBlock)
            {
                AddSpecialBlockTileByItem(tile);
            }
            else
            {
                AddTargetTileSlot(tile);
            }
        }
	}

    private void AddTargetTileSlot(TileSlot slot)
    {
        // The slot is recorded even when it has no block or its code is "0", so repeated hits on
        // it this turn are ignored; only other blocks are damaged and collected.
        if (!ContainTargetBlock(slot))
        {
            var block = slot.getBlock();
            if (block != null && block.code != "0")
            {
                _allBlocks.AddUnique<Block>(block);
                block.OnSyncDamageBySpecialBlock();
                // An obstacle hit directly by a special block takes the hit from the round's special block.
                if (block is ITargetSpecialBlock)
                {
                    (block as ITargetSpecialBlock).OnDamage(_allBlocks.OfType<SpecialBlock>().FirstOrDefault());
                }

                // Every collected block except a BlockJack gets a damage border.
                if ((block is BlockJack) == false)
                {
                    DrawBorderOnTargetSlot(slot);    
                }
            }
            _dicTargetTiles.Add(slot.name, slot);
        }
    }

	private void AddSpecialBlockTile(TileSlot slot, bool isSync = true)
    {
        if (!ContainSpecialBlock(slot))
        {
			SpecialBlock ble = slot.getBlock() as SpecialBlock;
            if (ble != null)
            {
                // A UFO only joins when it sits on the trigger slot; a UFO reached by another
                // blast is left out of this turn.
                if (slot != _triggerSlot && ble is BlockUFO) return;
                _allBlocks.Add(ble);
            }
            ble.AddOnComplete(OnCompleteSpecialBlock);

            DrawBorderOnTargetSlot(slot);

			slot.RemoveAdjacencySpecialBlockEffect();

			if (isSync)
			{
                ble.OnSyncDamageBySpecialBlock();
			}

            // A duplicate slot name logs the name rather than throwing.
            try
            {
                _dicSpecialTiles.Add(slot.name, slot);
            }
            catch
            {
                Debug.Log(slot.name);
            }

            
        }
    }

    private void AddSpecialBlockTileByItem(TileSlot slot)
    {
        if (!ContainSpecialBlock(slot))
        {
			SpecialBlock ble = slot.getBlock() as SpecialBlock;

			if(ble != null)
            {
				_allBlocks.Add(ble);
			}
            ble.AddOnComplete(OnCompleteSpecialBlock);
            ble.OnSyncDamageBySpecialBlock();
			slot.RemoveAdjacencySpecialBlockEffect();

            DrawBorderOnTargetSlot(slot);

            try
            {
                _dicSpecialTiles.Add(slot.name, slot);
            }
            catch
            {
                Debug.Log(slot.name);
            }
        }
    }

    private void OnCompleteSpecialBlock(SpecialBlock specialBlock)
    {
        specialBlock.RemoveOnComplete();

        _currentCompleteSpecialBlockCount++;

        // Example: with three special tiles, the first two completions raise the count to 1 and 2,
        // and the third reaches 3 and finishes the turn. A special tile added while others are
        // still running raises the target.
        if (_currentCompleteSpecialBlockCount == _dicSpecialTiles.Count)
        {
            NotifySpecialBlockEffectComplete();
            NotifyOnDestroyBySpecialBlock();
        }
    }

    private void NotifySpecialBlockEffectComplete()
    {
		for (int i = 0; i < _allBlocks.Count; i++)
		{
			Block blk = _allBlocks[i];
			// Blocks already detached from a slot are skipped.
			if (blk.getConnectedSlot() != null)
			{
				blk.OnCompleteSpecialBlocksEffect();				
			}		
		}

        foreach (TileSlot slot in _drawnBorderSlots)
        {
            slot.HideDamageBorder();
        }

        DispatchEvent(SPECIAL_BLOCK_EFFECT_COMPLETE);
    }

    private void NotifyOnDestroyBySpecialBlock()
    {
        float delayTime = 0.5f;

        // The 0.5 s delay separates the end-of-effect notification from the actual destruction and
        // the drop.
        _specialBlockRemoveDelay = Observable.Timer(TimeSpan.FromSeconds(delayTime)).Subscribe(_ =>
        {
			for (int i = 0; i < _allBlocks.Count; i++)
			{
				Block blk = _allBlocks[i];

    			blk.OnDestroyBySpecialBlock();
			}

            DropController.DecreaseDropLockCount();
            // State is cleared before the drop and the completion event, so listeners and the next
            // turn start from empty tables.
            Clear();

            CheckNextMatchingPreviewIcon();
            NextLogic();
            DispatchEvent(SPECIAL_BLOCK_COMPLETE);
        });
    }

    private void CheckNextMatchingPreviewIcon()
    {
        _blockPreviewController.Check();
    }

    private void NextLogic()
    {
		// During the finale no drop is started from here.
		if (GameManager.Instance.getController<InputController>().CurrentState == INPUT_STATE.FINALE)
		{
			return;	
		}

        TurnRockets();
        
        GameManager.Instance.executeLogic(LOGIC_SEQUENCE.DROP, new ObserverData());
    }

    private void TurnRockets()
    {
		// Rockets change direction only when the turn was started by a special block.
		if (GameManager.Instance.getController<InputController>().TurnStarter == TURN_STARTER.SPECIAL)
		{
			var slots = MapDataManager.Instance.GetAllSlots();
			var blocks = slots.Where(t => t.getBlock() is BlockRocket).Select(t => t.getBlock());
			
			foreach (var block in blocks)
			{
				(block as BlockRocket).NextDirectionOnTurnEnd();
			}	
		}
    }

    private void Clear()
    {
        _currentCompleteSpecialBlockCount = 0;
		_dicSpecialTiles.Clear();
		_dicTargetTiles.Clear();
        _allBlocks.Clear();
        _drawnBorderSlots.Clear();
    }

    private void DrawBorderOnTargetSlot(TileSlot slot)
    {
        _drawnBorderSlots.AddUnique<TileSlot>(slot);
        slot.ShowDamageBorder();
    }

	public bool ContainTargetBlock(TileSlot slot)
	{
		return _dicTargetTiles.ContainsKey(slot.name);
	}

	private bool ContainSpecialBlock(TileSlot slot)
	{
		return _dicSpecialTiles.ContainsKey(slot.name);
	}

	/// <summary>
	/// These forwarders call GetComponent each time, so they need an EventDispatcher on this
	/// GameObject.
	/// </summary>
	public void AddEventListener(string type, EventDispatcher.ListenerDelegate listener)
    {
        GetComponent<EventDispatcher>().AddEventListener(type, listener);
    }

    public void RemoveEventListener(string type, EventDispatcher.ListenerDelegate listener)
    {
        GetComponent<EventDispatcher>().RemoveEventListener(type, listener);        
    }

    public void DispatchEvent(string type)
    {
        GetComponent<EventDispatcher>().DispatchEvent(type);
    }
}
