/*
 * Three hard items that act on the board once a tile is chosen. The net gun and punch controllers
 * store the chosen slot and check it with CheckUseEnable. If it passes, they play an effector
 * animation and start a UniRx timer whose firing applies the hit, so damage lands partway through
 * the animation. The effector destroys itself when its clip completes. The net gun damages a
 * cluster of blocks around the slot, the punch damages one block or hands a special block to
 * SpecialBlockController, and the shuffle item hands the work to ShuffleChecker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;

public class HardItemNetGunController : HardItemController
{
    /// <summary>
    /// Filled by CollectTargetSlots just before AttackTargetSlots reads it; it holds only slots
    /// whose block is present and is not a SpecialBlock.
    /// </summary>
    private List<TileSlot> _targetSlots;

    public override void Use(TileSlot slot)
    {
        _selectedSlot = slot;
        if (CheckUseEnable(_selectedSlot))
        {
            PlayRunEffect();
        }
        else
        {
            UseFail();
        }
    }

    private void PlayReadyEffect(TileSlot slot)
    {
        effector.gameObject.SetActive(true);
        GameObjectUtil.SetParentWithZeroPos(effector.transform, slot.transform);
        effector.AddOnCompleteListener(() =>
        {
            effector.RemoveListener();
            PlayRunEffect();
        });
        effector.Play("NetGunIdle", true);
    }

    private void PlayRunEffect()
    {
        effector.gameObject.SetActive(true);
        GameObjectUtil.SetParentWithZeroPos(effector.transform, _selectedSlot.transform);

        float delayForHitTiming = 1.15f;
        // Run applies the damage 1.15 seconds after the clip starts; AddTo(this) disposes the
        // timer if this component's GameObject is destroyed first.
        Observable.Timer(TimeSpan.FromSeconds(delayForHitTiming)).Subscribe(_ => { Run(); }).AddTo(this);

        // The effector unregisters its own listener and is destroyed when the NetGun clip ends,
        // independently of the hit timer.
        effector.AddOnCompleteListener(() =>
        {
            effector.RemoveListener();
            Destroy(effector.gameObject);
        });
        effector.Play("NetGun", true);
        AudioManager.PlayEffect(SoundCommon.NET_GUN);
    }

    private void Run()
    {
        CollectTargetSlots();
        AttackTargetSlots(_targetSlots);

        UseSuccess();
    }

    /// <summary>
    /// Targets are the six neighbours from GetAroundSixSlots, plus up to three slots in each column
    /// two steps left and right, plus the chosen slot itself. For a chosen slot at col 5, row 3 the
    /// side slots are (3,2), (3,3), (3,4), (7,2), (7,3) and (7,4); any that getTileSlot returns as
    /// null are skipped. Slots with no block or with a SpecialBlock are then dropped.
    /// </summary>
    private void CollectTargetSlots()
    {
        List<TileSlot> sixDirectionSlots = Singleton<MapDataManager>.Instance.GetAroundSixSlots(_selectedSlot.col, _selectedSlot.row);

        int col = _selectedSlot.col - 2;
        int row = _selectedSlot.row;
        CollectSideTargetSlot(col, row, sixDirectionSlots);

        col = _selectedSlot.col + 2;
        CollectSideTargetSlot(col, row, sixDirectionSlots);

        CollectionUtil.AddUnique(sixDirectionSlots, _selectedSlot);
        List<TileSlot> targetSlots = sixDirectionSlots.Where(t => t.getBlock() != null && !(t.getBlock() is SpecialBlock)).ToList();
        _targetSlots = targetSlots;
    }

    private bool CheckSpecialBlocks()
    {
        foreach (var tileSlot in _targetSlots)
        {
            Block block = tileSlot.getBlock();
            if (block != null && block is SpecialBlock)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Appends the slots at rows row-1, row and row+1 of the given column to the passed list, which
    /// is changed in place, without checking for duplicates.
    /// </summary>
    private void CollectSideTargetSlot(int col, int row, List<TileSlot> targetSlots)
    {
        MapDataManager mapDataManager = Singleton<MapDataManager>.Instance;
        for (int i = -1; i <= 1; i++)
        {
            int destRow = row + i;
            TileSlot foundSlot = mapDataManager.getTileSlot(col, destRow);
            if (foundSlot != null)
            {
                targetSlots.Add(foundSlot);
            }
        }
    }

    private void AttackTargetSlotWithSpecialBlocks()
    {
        var specialBlockController = Singleton<SpecialBlockController>.Instance;

        specialBlockController.AddTile(_selectedSlot, byHardItem: true);
        specialBlockController.AddEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, UseSuccess);

        foreach (TileSlot tileSlot in _targetSlots)
        {
            specialBlockController.AddTile(tileSlot, byHardItem: true, isSync: true);
        }
    }

    /// <summary>
    /// Removes itself from SpecialBlockController, dispatches ITEM_USE_SUCCESS and destroys the
    /// item's GameObject, so nothing on this controller should run after it.
    /// </summary>
    public override void UseSuccess(string type)
    {
        Singleton<SpecialBlockController>.Instance.RemoveEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, UseSuccess);
        DispatchEvent(ITEM_USE_SUCCESS, false);
        Destroy(this.gameObject);
    }

    private void AttackTargetSlots(List<TileSlot> targetSlots)
    {
        for (int i = 0; i < targetSlots.Count; i++)
        {
            TileSlot tileSlot = targetSlots[i];
            tileSlot.OnDamgeByItem(this);
        }
    }
}

public class HardItemPunchController : HardItemController
{
    public override void Use(TileSlot slot)
    {
        _selectedSlot = slot;
        if (CheckUseEnable(_selectedSlot))
        {
            PlayRunEffect();
        }
        else
        {
            UseFail();
        }
    }

    private void PlayReadyEffect(TileSlot slot)
    {
        effector.gameObject.SetActive(true);
        GameObjectUtil.SetParentWithZeroPos(effector.transform, slot.transform);
        effector.AddOnCompleteListener(() =>
        {
            effector.RemoveListener();
            PlayRunEffect();
        });
        effector.Play("PunchGunIdle", true);
    }

    private void PlayRunEffect()
    {
        effector.gameObject.SetActive(true);
        GameObjectUtil.SetParentWithZeroPos(effector.transform, _selectedSlot.transform);

        // The punch hits 0.16 seconds into the PunchGun clip, much sooner than the net gun's 1.15
        // seconds.
        float delayForHitTiming = 0.16f;
        Observable.Timer(TimeSpan.FromSeconds(delayForHitTiming)).Subscribe(_ => { Run(); }).AddTo(this);

        effector.AddOnCompleteListener(() =>
        {
            effector.RemoveListener();
            Destroy(effector.gameObject);
        });
        effector.Play("PunchGun", true);

        AudioManager.PlayEffect(SoundCommon.PUNCH_GUN);
    }

    private void Run()
    {
        Block slotBlock = _selectedSlot.getBlock();

        if (slotBlock != null)
        {
            if (CheckSpecialBlock(slotBlock))
            {
                var specialBlockController = Singleton<SpecialBlockController>.Instance;
                EventDispatcher.ListenerDelegate callBack = null;
                // callBack is assigned before the lambda runs so it can remove exactly itself. It
                // is attached before AddTile so that success waits for the special block's effect
                // to finish.
                specialBlockController.AddEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, callBack = (type) =>
                {
                    UseSuccess();
                    specialBlockController.RemoveEventListener(SpecialBlockController.SPECIAL_BLOCK_EFFECT_COMPLETE, callBack);
                });
                specialBlockController.AddTile(_selectedSlot, byHardItem: true, isSync: true);
            }
            else
            {
                // A plain block takes item damage directly, and success is reported at once.
                _selectedSlot.OnDamgeByItem(this);
                UseSuccess();
            }
        }
    }

    private bool CheckSpecialBlock(Block block)
    {
        if (block is SpecialBlock)
            return true;
        return false;
    }
}

public class HardItemShuffleController : HardItemController
{
    public override void Use(TileSlot slot)
    {
        // The chosen slot is ignored, because the shuffle rearranges the whole board.
        Run();
    }

    private void PlayReadyEffect()
    {
    }

    private void PlayRunEffect()
    {
    }

    private void Run()
    {
        ShuffleChecker shuffleChecker = Singleton<GameManager>.Instance.getController<ShuffleChecker>();
        // ShuffleByItem rearranges blocks even when moves remain and calls OnShuffleComplete after
        // a 0.6 second timer, which then reports success.
        shuffleChecker.ShuffleByItem(OnShuffleComplete);
        AudioManager.PlayEffect(SoundCommon.SHUFFLE);
    }

    private void OnShuffleComplete()
    {
        UseSuccess();
    }
}
