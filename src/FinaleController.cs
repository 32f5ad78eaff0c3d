/*
 * Plays the end-of-level sequence that turns leftover moves into score. StartFinale locks input
 * and drops and collects the board's general-block tiles and special blocks. It then runs a
 * 0.2-second interval that places up to one rocket per remaining move on a random general tile,
 * and fires the rockets together with the specials already on the board. When the specials report
 * completion, any UFO blocks are triggered; once each UFO listener has been called, Update polls
 * until the board settles and CompleteFinale raises ON_COMPLETE_FINALE. SkipFinale scores the
 * remaining moves and jumps straight to CompleteFinale, after which pending callbacks return
 * without acting because _isFinaleRunning is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public class FinaleController : EventDispatcher
{
    /// <summary>
    /// Dispatched by CompleteFinale, both at the end of the full sequence and after a skip.
    /// </summary>
    public static string ON_COMPLETE_FINALE = "on_complete_finale";
    [SerializeField] private InputController inputController;
    /// <summary>
    /// Switched on at the end of CreateRockets and hidden again when the specials fire or when
    /// there is nothing to fire.
    /// </summary>
    [SerializeField] private SpriteRenderer blocker;
    [SerializeField] private GameObject tapToSkiptext;

    private BlockFactory _blockFactory;
    private MapDataManager _mapDataManager;
    private SpecialBlockController _specialBlockController;

    /// <summary>
    /// General-block tiles, shuffled and consumed from the front, one per rocket placed.
    /// </summary>
    private List<TileSlot> _targetSlots = new List<TileSlot>();
    /// <summary>
    /// Non-UFO special blocks found at start plus every rocket created; RunRockets fires all of
    /// them together.
    /// </summary>
    private List<SpecialBlock> _specialBlocks = new List<SpecialBlock>();
    /// <summary>
    /// Kept apart because UFOs are triggered only after the other specials report completion.
    /// </summary>
    private List<BlockUFO> _remainUFO = new List<BlockUFO>();

    /// <summary>
    /// Set by UFOComplete; while true, Update checks the board for the settled state every frame.
    /// </summary>
    private bool _isDropCheckEnable;

    /// <summary>
    /// Cleared by CompleteFinale so creation, run and UFO callbacks that arrive after a skip do
    /// nothing.
    /// </summary>
    private bool _isFinaleRunning;

    /// <summary>
    /// Disposed in CompleteFinale, so a skip stops any interval ticks still to come.
    /// </summary>
    private System.IDisposable _rocketCreateTimer;
    
    /// <summary>
    /// Compared with _rocketTotalCount to decide when the last creation effect has finished.
    /// </summary>
    private int _currentCreatedCompleteRocket = 0;
    private int _rocketTotalCount = 0;

    private int _currentRunRocketCompleteCount = 0;

    /// <summary>
    /// Caches the singletons used during the finale and hides the blocker and skip hint until the
    /// finale shows them.
    /// </summary>
    private void Start()
    {
        this.blocker.gameObject.SetActive(false);

        this._blockFactory = Singleton<BlockFactory>.Instance;
        this._mapDataManager = Singleton<MapDataManager>.Instance;
        this._specialBlockController = Singleton<SpecialBlockController>.Instance;

        this.tapToSkiptext.SetActive(false);

    }

    /// <summary>
    /// Reached from a tap while input is in the FINALE state. AddScore runs once per move still
    /// left, so with 3 moves left it scores three times and sets moveCount to 0; the later dispose
    /// in CompleteFinale stops the interval from scoring any of them again.
    /// </summary>
    public void SkipFinale()
    {

        int repeat = Singleton<IngameDataStorage>.Instance.moveCount.Value;

        for (int i = 0; i < repeat; i++)
        {
            Singleton<ScoreManager>.Instance.AddScore(GameDefine.FINALE);
        }

        Singleton<IngameDataStorage>.Instance.moveCount.Value = 0;

        // Releases the drop lock count raised in StartFinale before completing.
        DropController.DecreaseDropLockCount();
        CompleteFinale();
    }

    public void StartFinale()
    {
        // Input switches to FINALE first so taps now skip the finale; targets and specials must be
        // collected before CreateRockets, which sizes the rocket count from _targetSlots.
        this._isFinaleRunning = true;
        this.inputController.ChangeState(INPUT_STATE.FINALE);
        DropController.ADDDropLockCount(this.GetType());
        this.collectTargets();
        this.CollectRemainSpecialBlocks();
        this.CreateRockets();

        this.tapToSkiptext.SetActive(true);
    }

    private void CollectRemainSpecialBlocks()
    {
        var allTile = this._mapDataManager.GetAllSlots();

        foreach (var slot in allTile) 
        {
            var block = slot.getBlock();
            if(block != null && block is SpecialBlock)
            {
                block.ChangeLayer("Effect2", 0);
                if(block is BlockUFO)
                {
                    this._remainUFO.Add(block as BlockUFO);
                } else
                {
                    this._specialBlocks.Add(block as SpecialBlock);
                }

            }
        }
    }

    private void collectTargets()
    {
        this._targetSlots = this._mapDataManager.GetAllGeneralBlockTiles();
    }

    private void CreateRockets()
    {
        int cnt = Singleton<IngameDataStorage>.Instance.moveCount.Value;

        // One rocket per move, capped by the available tiles: 5 moves over 3 general tiles gives 3
        // rockets, and the other 2 ticks only decrement and score.
        int rockCnt = Mathf.Min(cnt, this._targetSlots.Count);
        this._rocketTotalCount = rockCnt;
        this._currentCreatedCompleteRocket = 0;

        // Shuffling lets CreateTheRocket always take index 0 and still land on a random tile.
        CollectionUtil.Shuffle(this._targetSlots);

        // The interval runs cnt times, once per move rather than once per rocket, so every move is
        // decremented and scored even after the tiles run out.
        this._rocketCreateTimer = Observable.Interval(System.TimeSpan.FromSeconds(0.2f)).Take(cnt).Subscribe((_) => {
            if (this._targetSlots.Count > 0)
            {
                this.CreateTheRocket();
            }

            Singleton<IngameDataStorage>.Instance.DecreaseMoveCount();
            Singleton<ScoreManager>.Instance.AddScore(GameDefine.FINALE);
        }, (err) => {
            this._rocketCreateTimer.Dispose();
        }, () => {
            // With no tile for a rocket, the specials already on the board fire once every move
            // has scored.
            if (rockCnt == 0)
            {
                if (this._specialBlocks.Count > 0)
                {
                    this.RunRockets();
                }
                else
                {
                    // No special block runs, so the lock taken in StartFinale is released here.
                    this.blocker.gameObject.SetActive(false);
                    DropController.DecreaseDropLockCount();
                    this.OnTheRocketRunComplete();
                }
            }
        });

        if (!this.blocker.gameObject.activeSelf)
        {
            this.blocker.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Replaces the block on the first shuffled target with a rocket from BlockFactory, marks it to
    /// play its creation effect, and reports to CreateTheRocketComplete when that effect ends. The
    /// listener removes itself on its first call, so a later CREATE_EFFECT_COMPLETE from the same
    /// block is not counted again. Removing the slot from _targetSlots makes the next tick use a
    /// different tile.
    /// </summary>
    private void CreateTheRocket()
    {
        Block rocket = this._blockFactory.GetBlock(GameDefine.ROCKET);
        var targetSlot = this._targetSlots[0];

        rocket.ChangeLayer("Effect2", 0);
        (rocket as SpecialBlock).UseCreateEffect = true;

        targetSlot.DestroyBlock();
        targetSlot.connectBlock(rocket);

        rocket.transform.SetParentWithZeroPos(targetSlot.transform);

        EventDispatcher.ListenerDelegate callBack = null;
        callBack = delegate (string type)
        {
            rocket.RemoveEventListener(SpecialBlock.CREATE_EFFECT_COMPLETE, callBack);
            this.CreateTheRocketComplete();
        };
        rocket.AddEventListener(SpecialBlock.CREATE_EFFECT_COMPLETE, callBack);

        this._specialBlocks.Add(rocket as BlockRocket);
        this._targetSlots.Remove(targetSlot);
    }

    /// <summary>
    /// Rockets fire only after the creation effect of every rocket that can be placed has
    /// finished.
    /// </summary>
    private void CreateTheRocketComplete()
    {
        if (!this._isFinaleRunning)
        {
            return;
        }
        this._currentCreatedCompleteRocket++;
        // With 3 rockets, the third finished effect brings the count to 3 and fires them all; the
        // first two only count.
        if (this._currentCreatedCompleteRocket == this._rocketTotalCount)
        {
            this.RunRockets();
        }
    }

    /// <summary>
    /// Fires every collected special by queuing its slot in SpecialBlockController and hiding its
    /// icon. The listener is registered before the tiles are queued, so a completion raised while
    /// queuing still reaches it, and it removes itself on its first call before moving on to the
    /// UFO stage.
    /// </summary>
    private void RunRockets()
    {
        this.blocker.gameObject.SetActive(false);
        EventDispatcher.ListenerDelegate callBack = null;
        callBack = delegate (string Type)
        {
            this._specialBlockController.RemoveEventListener(SpecialBlockController.SPECIAL_BLOCK_COMPLETE, callBack);
            OnTheRocketRunComplete();
        };
        this._specialBlockController.AddEventListener(SpecialBlockController.SPECIAL_BLOCK_COMPLETE, callBack);

        foreach (var rocket in this._specialBlocks)
        {
            Singleton<SpecialBlockController>.Instance.AddTile(rocket.getConnectedSlot(), true);
            rocket.HideIcon();
        }
    }

    /// <summary>
    /// Entry to the UFO stage from both RunRockets and the no-rocket branch of CreateRockets.
    /// </summary>
    private void OnTheRocketRunComplete()
    {
        if (!this._isFinaleRunning)
        {
            return;
        }
        this.CheckRemainUFO();
    }

    /// <summary>
    /// Queues each remaining UFO as a trigger tile and registers one self-removing
    /// SPECIAL_BLOCK_COMPLETE listener per UFO. All listeners share the captured local
    /// currentCompleteCount; each call adds one and releases one drop lock, and the call that
    /// brings it to _remainUFO.Count moves on to UFOComplete. With no UFOs no listener is added and
    /// UFOComplete runs at once.
    /// </summary>
    private void CheckRemainUFO()
    {
        int currentCompleteCount = 0;
        for (int i = 0; i < this._remainUFO.Count; i++)
        {

            var ufo = this._remainUFO[i];

            EventDispatcher.ListenerDelegate callBack = null;

            this._specialBlockController.AddTriggerTile(ufo.getConnectedSlot());
            callBack = delegate (string Type)
            {
                this._specialBlockController.RemoveEventListener(SpecialBlockController.SPECIAL_BLOCK_COMPLETE, callBack);
                currentCompleteCount += 1;
                DropController.DecreaseDropLockCount();

                if (currentCompleteCount == this._remainUFO.Count)
                {
                    this.UFOComplete();
                }
            };
            this._specialBlockController.AddEventListener(SpecialBlockController.SPECIAL_BLOCK_COMPLETE, callBack);
        }

        if(this._remainUFO.Count == 0)
        {
            this.UFOComplete();
        }
    
    }

    private void UFOComplete()
    {
        if (!this._isFinaleRunning)
        {
            return;
        }
        this._isDropCheckEnable = true;
    }

    /// <summary>
    /// Returns immediately until the UFO stage has finished.
    /// </summary>
    private void Update()
    {
        if (!this._isDropCheckEnable)
        {
            return;
        }

        this.CheckDropComplete();
    }

    /// <summary>
    /// The finale ends on the first frame when every occupied slot holds a block with a finished
    /// drop and DEFAULT state and the global DROP_LOCK is off; empty slots are skipped, and any
    /// unsettled block ends the scan for that frame.
    /// </summary>
    private void CheckDropComplete()
    {
        var slots = this._mapDataManager.GetAllSlots();
        for (int i = 0; i < slots.Count; ++i)
        {
            var tileslot = slots[i];
            var block = tileslot.getBlock();
            if (block != null)
            {
                if (block.currentDropState != DROP_STATE.END || 
                    block.currentState != BLOCK_STATE.DEFAULT ||
                    DropController.DROP_LOCK)
                {
                    return;
                }
            }
        }

        this.CompleteFinale();
    }

    /// <summary>
    /// Common end for the full sequence and for SkipFinale. Clearing the flags stops the polling in
    /// Update and turns pending callbacks into no-ops, and the lists are emptied because the
    /// collection steps in StartFinale add to _specialBlocks and _remainUFO rather than replacing
    /// them.
    /// </summary>
    private void CompleteFinale()
    {
        this._isFinaleRunning = false;
        this._isDropCheckEnable = false;
        this._rocketCreateTimer.Dispose();
        this._specialBlocks.Clear();
        this._targetSlots.Clear();
        this._remainUFO.Clear();

        this.tapToSkiptext.SetActive(false);
        DispatchEvent(ON_COMPLETE_FINALE);
    }

    private void RocketReturnToPool()
    {
        foreach (var specialBlock in this._specialBlocks)
        {

            if(specialBlock.getConnectedSlot() != null)
            {
                specialBlock.getConnectedSlot().disconnectBlock();
                Singleton<BlockFactory>.Instance.ReturnBlock(specialBlock);
            }

        }
    }
}
