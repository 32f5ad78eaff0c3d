/*
 * Decides when the board has settled after a move: each frame, unless the level is over or drops
 * are locked, it checks that no slot is LOCK, every block is idle in both drop and block state,
 * and no BlockBring is active. After a settled frame, if execute has armed it and the pending
 * count has run out, it refreshes special-block previews and asks GameManager to run the SHUFFLE
 * step. The static lock counter lets any code pause both this check and TileSlot gravity until
 * every lock has been released. Init must run before checks begin, since it supplies the slot
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class DropController : EventDispatcher, IController, IFlowController, IUpdateController
{
    [SerializeField] private BlockPreviewIconController _blockIconPreviewController;

    public static bool DROP_LOCK
    {
        get
        {
            return _DROP_LOCK;
        }
    }

    /// <summary>
    /// Static, so one lock state is shared by every TileSlot and this controller.
    /// </summary>
    private static bool _DROP_LOCK = false;
   
    private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.DROP;
    public LOGIC_SEQUENCE logicSequence { get { return _logicSequence; } }

    private bool _isCheckEnable = false;
    private MapDataManager _mapDataManager;
    /// <summary>
    /// Counts nested lock requests; the lock clears only when the count falls back to 0.
    /// </summary>
    private static int DROP_LOCK_COUNT;
    
    public void Init()
    {
        DROP_LOCK_COUNT = 0;
        _DROP_LOCK = false;
        _mapDataManager = Singleton<MapDataManager>.Instance;
        allTiles = _mapDataManager._mapTileSlot1D;
    }

    public static void ADDDropLockCount(System.Type t)
    {
        DROP_LOCK_COUNT++;
        _DROP_LOCK = true;
        Debug.Log("드랍잠금   " + DROP_LOCK_COUNT);
    }

    public static void DecreaseDropLockCount()
    {
        DROP_LOCK_COUNT--;
        if (DROP_LOCK_COUNT <= 0)
        {
            // Clamped so extra decrements cannot leave a negative count that later locks would
            // have to pay back.
            DROP_LOCK_COUNT = 0;
            _DROP_LOCK = false;
        }
        Debug.Log("드랍열림   " + DROP_LOCK_COUNT);

    }

	/// <summary>
	/// Incremented by execute and decremented on every settled frame; reset to 0 when the next step
	/// fires.
	/// </summary>
	private int logicBuffer = 0;
    public void execute(ObserverData data)
    {
        logicBuffer++;
        _isCheckEnable = true;
    }
    
  
    public void OnUpdate()
    {
        
    }

    private List<TileSlot> allTiles;

    // Update is called once per frame
    void Update()
    {
	    if (LevelResultChecker.level_finish)
		    return;
        // While locked, neither this check nor TileSlot gravity runs.
        if (_DROP_LOCK)
            return;
        CheckDropComplete();
    }

    private void CheckDropComplete()
    {
        if(allTiles == null)
        {
            return;
        }

        for (int i = 0; i < allTiles.Count; i++)
        {
            TileSlot slot = allTiles[i];
            Block block = slot.getBlock();

            // A single LOCK slot, such as one locked by a match or dart timer, means the board is
            // still busy.
            if (slot.currentState == TILE_SLOT_STATE.LOCK)
            {
                //진행한다.
                return;
            }

            if (block != null)
            {
                // BlockBring.BRING_COUNT is global, so any active bring holds back completion even
                // when every block is idle.
                if (block.currentDropState != DROP_STATE.IDLE
                    || block.currentState != BLOCK_STATE.IDLE || BlockBring.BRING_COUNT > 0)
                {
                    return;
                }
            }
        }

        // With two execute calls, the first settled frame leaves 1 and nothing fires; the second
        // leaves 0 and the next step runs once.
        logicBuffer--;
        if(_isCheckEnable && logicBuffer <= 0)
        {
	        logicBuffer = 0;
			DebugX.Log("드랍 체크" + Singleton<IngameDataStorage>.Instance.moveCount.Value);
            CheckSpecialBlockPreview();

            NextLogic();
            _isCheckEnable = false;
        }
    }
    
    private void CheckSpecialBlockPreview()
    {
        _blockIconPreviewController.Check();
    }

    private void NextLogic()
    {
        // Hands control to the SHUFFLE step of the logic sequence.
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.SHUFFLE, default(ObserverData), true);
    }
    
    public void LevelStart()
    {

    }

    public void LevelFinish()
    {
    }
}
