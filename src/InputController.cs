/*
 * Turns taps on the board into game actions. On each mouse-button release, while input is not LOCK
 * and no popup is queued or shown, it either skips the finale in the FINALE state or raycasts to a
 * tile_slot and, if the block there is settled and the turn is complete, starts a match, fires a
 * special block or uses the selected hard item. CurrentState starts as LOCK and returns to LOCK on
 * enable and at level start; other controllers switch it through ChangeState.
 */
using System;
using UnityEngine;
using UniRx;
using Ingame;
using System.Linq;

public class InputController : MonoBehaviour, IController
{

    [SerializeField] private FinaleController finaleController;

    IObservable<Unit> _mouseUpObserver;

    public INPUT_STATE CurrentState = INPUT_STATE.LOCK;

    public TURN_STARTER TurnStarter;

    private Block _selectedBlock;

    private void Awake()
    {
        Vector3 pos = Input.mousePosition;
        RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);
    }

    public void Init()
    {
    }

    public void LevelStart()
    {
        CurrentState = INPUT_STATE.LOCK;
    }

    public void LevelFinish()
    {
    }

    private void OnEnable()
    {
        CurrentState = INPUT_STATE.LOCK;
    }

    public void ChangeState(INPUT_STATE state)
    {
        CurrentState = state;
    }

    // Update is called once per frame
    private void Update()
    {
        if (CurrentState == INPUT_STATE.LOCK)
            return;

        if (!POPUP_DEFINE.IsEmpty() || POPUP_DEFINE.IsDisplayed())
            return;

        if (Input.GetMouseButtonUp(0))
        {

            // In FINALE any release skips the finale wherever it lands, and no raycast is made.
            if (CurrentState == INPUT_STATE.FINALE)
            {
                this.finaleController.SkipFinale();
                return;
            }

            Vector3 pos = Input.mousePosition;
            // A zero-direction 2D raycast only tests the collider under the touched world point.
            RaycastHit2D hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(pos), Vector2.zero);

            if (hit && hit.transform.gameObject.tag != string.Empty && hit.transform.gameObject.tag == "tile_slot")
            {
                TileSlot slot = hit.transform.gameObject.GetComponent<TileSlot>();

                // Both the per-slot checks and the global turn-complete flag must pass, so taps
                // during an unfinished turn are dropped.
                if (TouchEnable(slot) && TurnCompleteController.IS_TURN_COMPLETE)
                {
                    
                    if (CurrentState.Equals(INPUT_STATE.DEFAULT))
                        DefaultInput(slot);
                    else if (CurrentState.Equals(INPUT_STATE.ITEM))
                        HardItemInput(slot);

                    if (Singleton<TutorialManager>.Instance.IsTutorial)
                    {
                        Singleton<TutorialManager>.Instance.CheckNextTutorial();
                    }

                }
            }
        }
    }





    /// <summary>
    /// General blocks start the matching sequence. Special blocks clear IS_TURN_COMPLETE before
    /// their sequence runs, which rejects further taps until the turn is complete again, and call
    /// DecreaseMoveCount here; obstacles only shake.
    /// </summary>
    void DefaultInput(TileSlot slot)
    {
        Block block = slot.getBlock();
        ObserverData obsData;
        obsData = new ObserverData();
        obsData.addParams(slot);


        this._selectedBlock = block;

        if (block is GeneralBlock)
        {
            TurnStarter = TURN_STARTER.GENERAL;
            Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.MATCHING, obsData);
        }
        else if (block is SpecialBlock)
        {
            TurnStarter = TURN_STARTER.SPECIAL;
            TurnCompleteController.IS_TURN_COMPLETE = false;
            Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.SPECIAL_BLOCK, obsData, true);
            Singleton<IngameDataStorage>.Instance.DecreaseMoveCount();
        }
        else if (block is BlockObstacle)
        {
            block.Shake();
        }
    }

    private void TurnRockets()
    {
        var allSlots = Singleton<MapDataManager>.Instance.GetAllSlots();
        var result = allSlots.Where(t => t.getBlock() is BlockRocket).Select(t => t.getBlock());

        foreach(var block in result)
        {
            if(block == this._selectedBlock)
            {
                continue;
            }

            (block as BlockRocket).NextDirectionOnTurnEnd();

        }
    }
    /// <summary>
    /// A tap counts only on an occupied slot in DEFAULT state whose block has finished dropping and
    /// is in DEFAULT state, with at least one move left; a move count of 0 or less rejects every
    /// tap.
    /// </summary>
    private bool TouchEnable(TileSlot slot)
    {
        Block block = slot.getBlock();

        if (block == null)
            return false;

        if (slot.currentState != TILE_SLOT_STATE.DEFAULT || block.currentDropState != DROP_STATE.END)
            return false;

        if (block.currentState != BLOCK_STATE.DEFAULT)
            return false;

        if (Singleton<IngameDataStorage>.Instance.moveCount.Value <= 0)
            return false;

        return true;
    }

    /// <summary>
    /// Item taps bypass the block-type logic and pass the slot to HardItemManager; TouchEnable has
    /// already required an occupied, settled slot.
    /// </summary>
    private void HardItemInput(TileSlot slot)
    {
        TurnStarter = TURN_STARTER.ITEM;
        Singleton<HardItemManager>.Instance.UseItem(slot);
    }
}
