/*
 * Handles a tap at the MATCHING step. Starting from the tapped slot, a recursive flood fill over
 * six-neighbour links collects every connected slot with the same code. A group of two or more
 * whose blocks are all idle and grounded is matched: it costs one move, turns every rocket, and is
 * handed to SPECIAL_BLOCK_MAKE. A lone block shakes instead. The working lists are shared fields
 * that are cleared on each execute.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MatchingController : MonoBehaviour, IController, IFlowController
{
    private MapDataManager _mapDataManager;
    private TileSlot _selectSlot;
    private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.MATCHING;
    public LOGIC_SEQUENCE logicSequence
    {
        get { return _logicSequence; }
    }

    List<TileSlot> _matchingSlots = new List<TileSlot>();
    List<TileSlot> _checkedSlots = new List<TileSlot>();
    private List<Block> _aroundObstacles = new List<Block>();
    /// <summary>
    /// Set when the fill reaches a same-code block that is not idle or not grounded; this stops the
    /// fill and cancels the match for this tap.
    /// </summary>
    private bool _hasNonIdleBlock;

    public void Init()
    {
        _mapDataManager = Singleton<MapDataManager>.Instance;
    }

    public void execute(ObserverData data)
    {
        _hasNonIdleBlock = false;

        _matchingSlots.Clear();
        _checkedSlots.Clear();

        _selectSlot = data.getParams(0) as TileSlot;
        check();
    }

    private void check()
    {
        _checkedSlots.Add(_selectSlot);
        checkTheSlot(_selectSlot);

        // A group of two or more that contains such a block does nothing, not even a shake.
        if (_matchingSlots.Count > 1 && !_hasNonIdleBlock)
        {
            removeBlocks();
            Singleton<IngameDataStorage>.Instance.DecreaseMoveCount();
            TurnRockets();
            NextLogic();
        }
        else if (_matchingSlots.Count == 1)
        {
            ShakeSelectBlock();
        }
    }

    private void TurnRockets()
    {
        List<TileSlot> allTileSlots = Singleton<MapDataManager>.Instance.GetAllSlots();
        IEnumerable<Block> blockRockets = allTileSlots.Where(t => t.getBlock() is BlockRocket).Select(t => t.getBlock());
        foreach (var blockRocket in blockRockets)
        {
            ((BlockRocket)blockRocket).NextDirectionOnTurnEnd();
        }
    }

    private void ShakeSelectBlock()
    {
        Block selectBlock = _matchingSlots[0].getBlock();
        selectBlock.Shake();
    }

    private void NextLogic()
    {
        ObserverData data = new ObserverData();
        data.addParams(_matchingSlots);
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.SPECIAL_BLOCK_MAKE, data);
    }


    /// <summary>
    /// Every visited neighbour is marked checked even when its code differs, so each slot is
    /// examined at most once per tap. Example: tapping a red block whose two red neighbours also
    /// touch each other adds all three, each only once.
    /// </summary>
    private void checkTheSlot(TileSlot slot)
    {
        _matchingSlots.Add(slot);

        List<TileSlot> destSlots = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);

        for (int i = 0; i < destSlots.Count; i++)
        {
            if (_hasNonIdleBlock) return;

            TileSlot destSlot = destSlots[i];
            if (_checkedSlots.Contains(destSlot)) continue;

            _checkedSlots.Add(destSlot);

            if (destSlot.code == _selectSlot.code)
            {
                Block block = destSlot.getBlock();

                if (block.currentState != BLOCK_STATE.IDLE || block.currentDropState != BLOCK_DROP_STATE.GROUND)
                {
                    _hasNonIdleBlock = true;
                    return;
                }

                checkTheSlot(destSlot);
            }
        }
    }

    /// <summary>
    /// 블럭만 파괴된다.
    /// 특수블럭 생산은 NextLogic인 LOGIC_SEQUENCE.SPECIAL_BLOCK_MAKE에서 담당한다.
    /// </summary>
    private void removeBlocks()
    {
        // Removal runs only for group counts that IsRange(2, 4, ...) accepts. Other counts skip
        // removal here, while the move cost and the hand-off in check still happen.
        if (MathUtil.IsRange(2, 4, _matchingSlots.Count))
        {
            // Cleared for each match, so an obstacle next to several matched slots takes damage
            // only once.
            _aroundObstacles.Clear();
            AudioManager.PlayEffect(SoundCommon.MATCH);

            for (int i = 0; i < _matchingSlots.Count; i++)
            {
                TileSlot slot = _matchingSlots[i];

                CheckMatchingAroundObstacle(slot);
                slot.OnMatching();
            }
        }
    }

    private void CheckMatchingAroundObstacle(TileSlot slot)
    {
        List<TileSlot> destSlots = _mapDataManager.GetAroundSixSlots(slot.col, slot.row);
        Block block = slot.getBlock();
        foreach (TileSlot destSlot in destSlots)
        {
            Block destBlock = destSlot.getBlock();
            if (destBlock != null && destBlock is IAroundMatchingObstacle && !_aroundObstacles.Contains(destBlock))
            {
                _aroundObstacles.Add(destBlock);
                (destBlock as IAroundMatchingObstacle).OnDamage(block);
            }
        }
    }

    #region Interface

    public void LevelStart()
    {
    }

    public void LevelFinish()
    {
    }
    #endregion
}
