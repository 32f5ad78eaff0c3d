/*
 * Places the player's start items on the board when a level begins, then reports COMPLETE. Init
 * reads the chosen item ids and may add one rewarded rocket or TNT. Run shuffles the general block
 * tiles, and SetItems schedules one placement every 0.5 s. Each placed special block overwrites a
 * different random tile. COMPLETE is dispatched once every creation effect has reported back, or
 * at once when there are no items.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using System.Linq;
using System;

public class StartItemController : EventDispatcher, IController
{
    private List<int> _setItems;
    private List<TileSlot> _targetSlots;

    private int _currentCreateCount;
    private int _setItemCount;
    
    public void Init()
    {
        _setItems = HomeStoryGlobalDataStorage.Instance.levelStartItems;
        AddLevelStartAdBooster();
    }

    private void AddLevelStartAdBooster()
    {
        if (GameGlobalData.adRewardBooster == AdRewardPopup.RewardType.NONE)
        {
            return;
        }

        if (GameGlobalData.adRewardBooster == AdRewardPopup.RewardType.ROCKET)
        {
            HomeStoryGlobalDataStorage.Instance.levelStartItems.Add(GameDefine.START_ITEM_ROCKET_IID);
        }

        if (GameGlobalData.adRewardBooster == AdRewardPopup.RewardType.TNT)
        {
            HomeStoryGlobalDataStorage.Instance.levelStartItems.Add(GameDefine.START_ITEM_TNT_IID);
        }

        // The reward is reset so it applies to one level start only, and the failed-booster entry
        // for the current level is zeroed.
        GameGlobalData.adRewardBooster = AdRewardPopup.RewardType.NONE;
        GameGlobalData.dicFailedBoosterID[GameGlobalData.NowPlayLevel] = 0;
    }

    private void ClearBoosterList()
    {
        GameGlobalData.UseStartItemRocket = false;
        GameGlobalData.UseStartItemUFO = false;
        GameGlobalData.UseStartItemTNT = false;

        GameGlobalData.is_use_move_item = false;
        GameGlobalData.is_use_ufo_item = false;
        GameGlobalData.is_use_turtle_item = false;

        _setItems.Clear();
    }

    public void LevelStart()
    {
    }

    public void Run()
    {
        _targetSlots = MapDataManager.Instance.GetAllGeneralBlockTiles();
        _targetSlots.Shuffle();

        SetItems();
    }
    
    private void SetItems()
    {
        var time = 0f;
        Block targetBlock = null;
        _setItemCount = _setItems.Count;

        // Each item is placed on its own timer at 0, 0.5, 1.0 s and so on; each closure keeps its
        // own iid, so clearing _setItems below does not change what gets placed.
        foreach (var iid in _setItems)
        {
            Observable.Timer(TimeSpan.FromSeconds(time)).Subscribe(_ =>
            {
                targetBlock = GetBlock(iid);

                if (targetBlock != null)
                {
                    (targetBlock as SpecialBlock).UseCreateEffect = true;
                    EventDispatcher.ListenerDelegate callBack = null;
                    callBack = (string type) => 
                    {
                        targetBlock.RemoveEventListener(SpecialBlock.CREATE_EFFECT_COMPLETE, callBack);
                        CreateAnimationComplete();
                    };
                    targetBlock.AddEventListener(SpecialBlock.CREATE_EFFECT_COMPLETE, callBack);
                    SetBlock(targetBlock);
                }
            });
            time += 0.5f;
        }

        // With no items nothing will ever report back, so COMPLETE is sent right away.
        if (_setItemCount == 0)
        {
            DispatchEvent(COMPLETE);
        }
        else
        {
            BlockPreviewIconController.Instance.Check();
        }

        // This runs right after scheduling, before any item is actually placed; the count used for
        // completion was captured above.
        ClearBoosterList();
    }

    private void CreateAnimationComplete()
    {
        _currentCreateCount++;

        // Example: with 2 items, the first effect makes the count 1, and the second makes it 2,
        // which equals _setItemCount, so COMPLETE is sent and the counter reset.
        if (_setItemCount == _currentCreateCount)
        {
            BlockPreviewIconController.Instance.Check();
            _currentCreateCount = 0;
            DispatchEvent(COMPLETE);
        }
    }

    private void SetBlock(Block block)
    {
        // Items always take the head of the shuffled list, which is then removed so each item
        // lands on a different tile.
        var targetSlot = _targetSlots[0];

        targetSlot.DestroyBlock();

        block.transform.SetParent(targetSlot.transform);
        block.transform.localPosition = Vector2.zero;

        targetSlot.connectBlock(block);

        _targetSlots.Remove(targetSlot);
    }

    private Block GetBlock(int code)
    {
        var factory = BlockFactory.Instance;
        Block block = null;
        
        // Codes other than ROCKET, TNT or UFO return null, and SetItems skips placing them.
        switch (code)
        {
            case (int)START_ITEM_TYPE.ROCKET:
                block = factory.GetBlock(GameDefine.ROCKET);
                break;
            case (int)START_ITEM_TYPE.TNT:
                block = factory.GetBlock(GameDefine.TNT);
                break;
            case (int)START_ITEM_TYPE.UFO:
                int range = UnityEngine.Random.Range(0, (GameDefine.UFO_CODES.Count - 1));
                block = factory.GetRandomUFO();

                break;
        }

        return block;
    }

    public void LevelFinish()
    {
        _setItems.Clear();
    }
}
