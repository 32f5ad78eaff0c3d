/*
 * Keeps the board playable at the SHUFFLE step. execute first looks for two adjacent general
 * blocks with the same code; if such a pair exists, no shuffle is needed and the flow moves to
 * LEVEL_RESULT_CHECK. Otherwise the general blocks are gathered, shuffled and dealt back, with one
 * same-code pair first placed on two adjacent slots so a match exists afterwards. If no pair can
 * be placed, a board with a special block continues and any other board ends through
 * LevelResultChecker. ForceShuffle runs the same redistribution on demand, without the first
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class ShuffleChecker : EventDispatcher, IController, IFlowController
{
    [SerializeField] private BlockPreviewIconController _blockIconPreviewController;

    private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.SHUFFLE;
    public LOGIC_SEQUENCE logicSequence
    {
        get { return _logicSequence; }
    }

    private MapDataManager _mapdataManager;

    /// <summary>
    /// Blocks gathered from the shuffleable slots. The two pre-matching blocks are removed from it
    /// so the rest map one to one onto the remaining slots.
    /// </summary>
    private List<Block> _blockBuffer = new List<Block>();
    private List<TileSlot> _shuffleEnableSlots = new List<TileSlot>();

    private Block _prematchingBlock1;
    private Block _prematchingBlock2;

    private TileSlot _preMatchingTile1;
    private TileSlot _preMatchingTile2;

    /// <summary>
    /// Set by JustShuffleCheckNotNextLogic so the next NextLogic dispatches COMPLETE instead of
    /// continuing the logic sequence; NextLogic resets it.
    /// </summary>
    private bool _cantNextLogic;
    private bool _isShuffle;

    private LinkedList<TileSlot> _shuffleSlotLinkedList = new LinkedList<TileSlot>();

    public void execute(ObserverData data)
    {
        _isShuffle = false;

        if (ShuffleCheck())
        {
            _isShuffle = true;
            CollectionUtil.Shuffle(_shuffleEnableSlots);

            CheckPreMatching();
        }
        else
        {
            NextLogic();
        }
    }

    public void JustShuffleCheckNotNextLogic()
    {
        _cantNextLogic = true;
        // execute does not read its argument.
        execute(default(ObserverData));
    }

    public void ShuffleByItem(Action onComplete)
    {
        ForceShuffle(onComplete);
    }

    public void ForceShuffle(Action onComplete)
    {
        // Unlike execute, no adjacent-match check runs, so the board is rearranged even if moves
        // remain. onComplete fires after 0.6 seconds, the same length as the 0.2 plus 0.4 second
        // block tween.
        CollectShuffleEnableSlots();
        CheckPreMatching();
        CheckSpecialBlockPreview();

        Observable.Timer(TimeSpan.FromSeconds(0.6f)).Subscribe(__ =>
        {
            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    private void CheckSpecialBlockPreview()
    {
        _blockIconPreviewController.Check();
    }


    private void NextLogic()
    {
        if (_isShuffle)
        {
            CheckSpecialBlockPreview();
        }

        // Both lists are cleared here, including when ShuffleCheck returned false early and left
        // _shuffleEnableSlots partly filled.
        _shuffleEnableSlots.Clear();
        _blockBuffer.Clear();

        if (_cantNextLogic)
        {
            _cantNextLogic = false;
            DispatchEvent(COMPLETE);
            return;
        }
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.LEVEL_RESULT_CHECK, new ObserverData(), needDelay: true);
    }

    /// <summary>
    /// Returns false, meaning a move already exists, as soon as a shuffleable slot has a
    /// shuffleable neighbour with the same code. True means no match exists and _shuffleEnableSlots
    /// holds every shuffleable slot.
    /// </summary>
    private bool ShuffleCheck()
    {
        _mapdataManager = Singleton<MapDataManager>.Instance;
        List<TileSlot> allSlot = _mapdataManager.GetAllSlots();

        foreach (var slot in allSlot)
        {
            if (!IsCheckCanShuffleSlot(slot))
            {
                continue;
            }

            if (!CheckTheSlot(slot))
            {
                return false;
            }

            _shuffleEnableSlots.Add(slot);
        }
        return true;
    }

    private void CollectShuffleEnableSlots()
    {
        _mapdataManager = Singleton<MapDataManager>.Instance;
        List<TileSlot> allSlot = _mapdataManager.GetAllSlots();

        foreach (var slot in allSlot)
        {
            if (!IsCheckCanShuffleSlot(slot))
            {
                continue;
            }

            _shuffleEnableSlots.Add(slot);
        }

        CollectionUtil.Shuffle(_shuffleEnableSlots);
    }

    private bool CheckTheSlot(TileSlot slot)
    {
        List<TileSlot> aroundSlots = _mapdataManager.GetAroundSixSlots(slot.col, slot.row);
        foreach (var destSlot in aroundSlots)
        {
            if (IsCheckCanShuffleSlot(destSlot))
            {
                Block block = destSlot.getBlock();
                if (slot.code == destSlot.code)
                {
                    return false;
                }
            }
        }
        return true;
    }

    private bool IsCheckCanShuffleSlot(TileSlot slot)
    {
        // Only slots that are not SLEEP and hold a GeneralBlock take part; other block types and
        // empty slots keep their places.
        return slot.currentState != TILE_SLOT_STATE.SLEEP && slot.getBlock() != null && slot.getBlock() is GeneralBlock;
    }

    private void CheckPreMatching()
    {
        // Three outcomes: shuffle with a guaranteed pair and continue after 0.8 seconds, continue
        // unchanged when a special block exists, or force game over.
        if (CheckSameCodeCount() && CheckPreMatchingArea())
        {
            Shuffle();
            Observable.Timer(TimeSpan.FromSeconds(0.8f)).Subscribe(__ =>
            {
                NextLogic();
            });
        }
        else if (CheckHasSpecialBlocks())
        {
            NextLogic();
        }
        else
        {
            Singleton<GameManager>.Instance.getController<LevelResultChecker>().ForceGameOverOnCantShuffle();
        }
    }

    private bool CheckSameCodeCount()
    {
        // Sorting by code puts equal codes next to each other, so one pass finds a pair. Example:
        // codes B, A, B sort to A, B, B, and the two B blocks become the pre-matching blocks.
        var query = _shuffleEnableSlots.OrderBy(t => t.code);

        TileSlot prevSlot = null;
        foreach (var slot in query)
        {
            if (prevSlot != null && slot.code.Equals(prevSlot.code))
            {
                _prematchingBlock1 = prevSlot.getBlock();
                _prematchingBlock2 = slot.getBlock();
                return true;
            }

            prevSlot = slot;
        }
        return false;
    }

    private bool CheckPreMatchingArea()
    {
        // Picks the first shuffleable slot that has any shuffleable neighbour. Codes are not
        // compared here, because the pre-matching blocks will be moved onto these two slots.
        foreach (var slot in _shuffleEnableSlots)
        {
            List<TileSlot> aroundSlots = Singleton<MapDataManager>.Instance.GetAroundSixSlots(slot.col ,slot.row);

            foreach (var aroundSlot in aroundSlots)
            {
                if (IsCheckCanShuffleSlot(aroundSlot))
                {
                    Block destBlock = aroundSlot.getBlock();

                    _preMatchingTile1 = slot;
                    _preMatchingTile2 = aroundSlot;
                    return true;
                }
            }
        }
        return false;
    }

    private bool CheckHasSpecialBlocks()
    {
        List<TileSlot> allSlot = Singleton<MapDataManager>.Instance.GetAllSlots();
        foreach (var slot in allSlot)
        {
            Block block = slot.getBlock();
            if (block != null && block is SpecialBlock)
            {
                return true;
            }
        }
        return false;
    }

    private void PreMatching()
    {
        _blockBuffer.Remove(_prematchingBlock1);
        _blockBuffer.Remove(_prematchingBlock2);

        _shuffleEnableSlots.Remove(_preMatchingTile1);
        _shuffleEnableSlots.Remove(_preMatchingTile2);


        MoveToDestSlot(_prematchingBlock1, _preMatchingTile1);
        MoveToDestSlot(_prematchingBlock2, _preMatchingTile2);
    }

    /// <summary>
    /// Order matters: blocks are collected and shuffled, then the pair is placed and removed from
    /// both lists, then the rest are dealt by index. With 10 shuffleable slots, 8 blocks are dealt
    /// to the 8 remaining slots.
    /// </summary>
    private void Shuffle()
    {
        AudioManager.PlayEffect(SoundCommon.SHUFFLE);

        _blockBuffer.Clear();

        SetShuffleSlotToLinkedList();

        PreMatching();

        for (int i = 0; i < _blockBuffer.Count; i++)
        {
            Block block = _blockBuffer[i];
            TileSlot slot = _shuffleEnableSlots[i];

            MoveToDestSlot(block, slot);
        }
    }

    private void SetShuffleSlotToLinkedList()
    {
        _shuffleSlotLinkedList.Clear();

        //< slot에서 block collect
        for (int i = 0; i < _shuffleEnableSlots.Count; i++)
        {
            TileSlot slot = _shuffleEnableSlots[i];
            Block block = slot.getBlock();

            _blockBuffer.Add(block);
        }

        //< 블럭 셔플
        CollectionUtil.Shuffle(_blockBuffer);
    }

    private void MoveToDestSlot(Block block, TileSlot destSlot)
    {
        // connectBlock links the block to its new slot at once, while the tween only moves it on
        // screen. The block first pulls back half a unit away from the target over 0.2 seconds,
        // then travels to it over 0.4 seconds. Example: moving from (0,0,0) to (2,0,0), the
        // midpoint is (-0.5,0,0).
        destSlot.connectBlock(block);

        Vector3 worldPos = destSlot.transform.position;
        Vector3 worldLocalPos = block.transform.position;

        Vector3 midPos;
        Vector3 offset = worldPos - worldLocalPos;
        midPos = offset.normalized * -0.5f + worldLocalPos;

        Sequence sequence = DOTween.Sequence();
        sequence.Append(block.transform.DOMove(midPos, 0.2f));
        sequence.Append(block.transform.DOMove(worldPos, 0.4f));
        sequence.onComplete = () =>
        {
            // After the tween the block is parented to its slot at zero local position, so it
            // follows the slot from then on.
            block.transform.SetParent(destSlot.transform);
            block.transform.localPosition = Vector2.zero;
        };
    }

    #region Interface

    public void Init()
    {
    }

    public void LevelStart()
    {
    }

    public void LevelFinish()
    {
    }
    #endregion
}
