/*
 * Dart hard item: after the usability check on the chosen tile, it plays the dart effect there
 * and, 0.25 seconds in, hits the tiles along the board's two diagonal lines through that tile.
 * Targets are gathered by walking outward from the selected slot in both directions of each line,
 * then filtered to slots holding non-special blocks. Run either queues the targets in
 * SpecialBlockController and waits for its effect-complete event, or damages each target directly;
 * both paths end in UseSuccess, which destroys the item.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;

public class HardItemDartController : HardItemController
{
    List<TileSlot> _targetSlots = new List<TileSlot>();

    /// <summary>
    /// A failed check dispatches ITEM_USE_FAIL and leaves the item alive; otherwise the effect
    /// starts at once.
    /// </summary>
    public override void Use(TileSlot slot)
    {
        this._selectedSlot = slot;
        if (CheckUseEnable(this._selectedSlot) == false)
        {
            this.UseFail();
            return;
        }

        this.PlayRunEffect();
    }

    private void PlayReadyEffect(TileSlot slot)
    {
        this.effector.gameObject.SetActive(true);
        this.effector.transform.SetParentWithZeroPos(slot.transform);

        this.effector.AddOnCompleteListener(() =>
        {
            this.effector.RemoveListener();
            PlayRunEffect();
        });
        this.effector.Play("DartIdle", true);
    }

    /// <summary>
    /// The hit is timed by the 0.25-second timer, not by the animation end; AddTo(this) ties the
    /// timer to this component, so it is dropped if the item is destroyed first. The effector
    /// destroys its own GameObject when its animation completes.
    /// </summary>
    private void PlayRunEffect()
    {
        this.effector.gameObject.SetActive(true);
        this.effector.transform.SetParentWithZeroPos(this._selectedSlot.transform);

        Observable.Timer(System.TimeSpan.FromSeconds(0.25f)).Subscribe((_)=> {
            this.Run();
        }).AddTo(this);

        this.effector.AddOnCompleteListener(() =>
        {
            this.effector.RemoveListener();
            Destroy(this.effector.gameObject);
        });
        this.effector.Play("Dart", true);

        AudioManager.PlayEffect(SoundCommon.DART, false);
    }

    private void Run()
    {
        this.CollectTarget();

        if (CheckSpecialBlocks())
        {
            this.AttackTargetSlotWithSpecialBlocks();
        }
        else
        {
            this.AttackTargetSlots();
            this.UseSuccess();
        }
    }

    /// <summary>
    /// The selected slot is queued first, and UseSuccess waits for SPECIAL_BLOCK_EFFECT_COMPLETE
    /// through a listener that removes itself; targets in SLEEP state are left out of the queue.
    /// </summary>
    private void AttackTargetSlotWithSpecialBlocks()
    {
        var spController = Singleton<SpecialBlockController>.Instance;

        spController.AddTile(_selectedSlot, true);
        EventDispatcher.ListenerDelegate callBack = null;
        callBack = delegate (string type)
        {
            this.UseSuccess();
            spController.RemoveEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, callBack);
        };
        spController.AddEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, callBack);

        foreach (var tile in this._targetSlots)
        {
            if (tile.currentState != TILE_SLOT_STATE.SLEEP)
            {
                spController.AddTile(tile, true, true);
            }
        }
    }

    /// <summary>
    /// Each target takes item damage with this dart as its source; Run then calls UseSuccess, which
    /// destroys the item.
    /// </summary>
    private void AttackTargetSlots()
    {
        for (int i = 0; i < this._targetSlots.Count; i++)
        {
            TileSlot slot = this._targetSlots[i];
            slot.OnDamgeByItem(this);
        }
    }

    protected bool CheckSpecialBlocks()
    {
        foreach (var item in this._targetSlots)
        {
            Block block = item.getBlock();
            if (block != null && block is SpecialBlock)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each line walk starts one step away from the selected slot, so the slot itself is added
    /// here, at most once; the Where then replaces the list, dropping empty slots and slots holding
    /// special blocks.
    /// </summary>
    private void CollectTarget()
    {
        this.CollectTargetTo11To5();
        this.CollectTargetTo2To7();
        this._targetSlots.AddUnique(this._selectedSlot);
        this._targetSlots = this._targetSlots.Where(t => {
            return t.getBlock() != null && !(t.getBlock() is SpecialBlock);
        }).ToList();
    }

    /// <summary>
    /// Walks one diagonal in both directions until IsInBoard fails. Columns alternate in row
    /// offset, so the row shifts only when stepping off a column of one parity: from col 3, row 4,
    /// the leftward walk visits (2,4), (1,5), (0,5) and the rightward walk visits (4,3), (5,3),
    /// (6,2).
    /// </summary>
    private void CollectTargetTo11To5()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        int col = this._selectedSlot.col;
        int row = this._selectedSlot.row;

        if (col % 2 == 0)
        {
            row++;
        }

        col--;

        while (MapDataManager.IsInBoard(col, row))
        {
            TileSlot tile = mapDataManager.getTileSlot(col, row);
            this._targetSlots.Add(tile);
            if (col % 2 == 0)
            {
                row++;
            }
            col--;
        }

        col = this._selectedSlot.col;
        row = this._selectedSlot.row;

        if (col % 2 == 1)
        {
            row--;
        }

        col++;

        while (MapDataManager.IsInBoard(col, row))
        {
            TileSlot tile = mapDataManager.getTileSlot(col, row);
            this._targetSlots.Add(tile);
            if (col % 2 == 1)
            {
                row--;
            }
            col++;
        }
    }

    /// <summary>
    /// Same walk with the parities swapped, giving the second diagonal: from col 3, row 4, the
    /// leftward walk visits (2,3), (1,3), (0,2) and the rightward walk visits (4,4), (5,5), (6,5).
    /// </summary>
    private void CollectTargetTo2To7()
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        int col = this._selectedSlot.col;
        int row = this._selectedSlot.row;

        if (col % 2 == 1)
        {
            row--;
        }

        col--;

        while (MapDataManager.IsInBoard(col, row))
        {
            TileSlot tile = mapDataManager.getTileSlot(col, row);
            this._targetSlots.Add(tile);
            if (col % 2 == 1)
            {
                row--;
            }
            col--;
        }

        col = this._selectedSlot.col;
        row = this._selectedSlot.row;

        if (col % 2 == 0)
        {
            row++;
        }

        col++;

        while (MapDataManager.IsInBoard(col, row))
        {
            TileSlot tile = mapDataManager.getTileSlot(col, row);
            this._targetSlots.Add(tile);
            if (col % 2 == 0)
            {
                row++;
            }
            col++;
        }
    }
}
