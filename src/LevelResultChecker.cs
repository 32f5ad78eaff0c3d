/*
 * Decides, at the LEVEL_RESULT_CHECK step of the logic sequence, whether the turn continues, the
 * level fails or the level is cleared. execute reads the remaining goal counts and moves from
 * IngameDataStorage and routes to one of four outcomes. On success it plays the clear text effect
 * and, when moves remain, the finale. It then sends the result, grants a life and shows the clear
 * popup. Failure opens the continue popup, where buying moves resumes play. Most steps chain
 * through one-shot listeners that remove themselves when they fire, and closing the final popup
 * ends the level via GameManager.levelFinish.
 */
using System;
using System.Linq;
using UnityEngine;

public class LevelResultChecker : MonoBehaviour, IController, IFlowController
{
    private LOGIC_SEQUENCE _logicSequence = LOGIC_SEQUENCE.LEVEL_RESULT_CHECK;
    public LOGIC_SEQUENCE logicSequence
    {
        get { return _logicSequence; }
    }
    [SerializeField] private FinaleController finaleController;
    [SerializeField] private LevelClearTextEffect LevelClearEffect;

    #region Indicator

    /// <summary>
    /// Static, so every instance shares it; Start resets it, and LevelSuccess and LevelFinish set
    /// it true.
    /// </summary>
    public static bool level_finish = false;
    private void Start()
    {

        level_finish = false;
    }
    #endregion 

    /// <summary>
    /// Called by ShuffleChecker when no shuffle is possible and no special block exists. A failed
    /// result is sent immediately, and the level finishes once LevelFailPopup reports COMPLETE.
    /// </summary>
    public void ForceGameOverOnCantShuffle()
    {
        POPUP_DEFINE.Add(POPUP_NAME.CantNextShuffle);
        // callBack is declared before the lambda so the lambda can remove itself, which makes the
        // listener fire once.
        EventDispatcher.ListenerDelegate callBack = null;
        PopupSingleton<LevelFailPopup>.Instance.AddEventListener(EventDispatcher.COMPLETE, callBack = (type) =>
        {
            PopupSingleton<LevelFailPopup>.Instance.RemoveEventListener(EventDispatcher.COMPLETE, callBack);
            Singleton<GameManager>.Instance.levelFinish();
        });

        LevelResultData resultData = Singleton<IngameDataStorage>.Instance.GetResultData(isSuccess: false);
        SendResult(resultData);
    }

    /// <summary>A treasure level's result goes to game_end_tbox for the treasure level; any other to game_end.</summary>
    public static void SendResult(LevelResultData r, bool isQuit = false)
    {
        // isQuit reaches only the treasure call; GameResult receives the whole data object
        // instead.
        if (GameGlobalData.isTreauseLevel)
            Singleton<NetworkManager>.Instance.GameResulttBox(r.isSuccess, r.score, GameGlobalData.NowPlayTreasureLevel, r.move, r.addMove, r.item1, r.item2, r.item3, r.item4, r.item5, r.resultReason, isQuit);
        else
            Singleton<NetworkManager>.Instance.GameResult(r);
    }

    public void execute(ObserverData data)
    {
        var goalBlocks = Singleton<IngameDataStorage>.Instance.goalBlocks;
        var collectGoals = Singleton<IngameDataStorage>.Instance.collectGoals;
        int moveCount = Singleton<IngameDataStorage>.Instance.moveCount.Value;

        // A collectGoals value above zero for any goal code means the level is not yet cleared.
        // Example: remaining {A:0, B:2} makes isClear false.
        bool isClear = true;
        foreach (var goal in goalBlocks)
        {
            string code = goal.Key;
            int orgGoalAmount = goal.Value;
            int currentCollect = collectGoals[code];
            if (currentCollect > 0)
            {
                isClear = false;
                break;
            }
        }

        // Four outcomes: goals left with moves continues the turn; goals left with no moves fails;
        // goals met with moves left runs the finale; goals met with zero moves succeeds without a
        // finale.
        if (!isClear && moveCount > 0)
        {
            NextLogic();
            return;
        }

        if (!isClear && moveCount <= 0)
        {
            LevelFail();
            return;
        }

        if (isClear && moveCount > 0)
        {
            Finale();
            return;
        }
        else
        {
            LevelSuccessWithMoveZero();
        }
    }

    private void Finale()
    {
        // Input is locked first so no taps reach the board during the clear text and finale. The
        // remaining moves are saved to moveCountBeforeFinale before the finale starts.
        Singleton<GameManager>.Instance.getController<InputController>().ChangeState(INPUT_STATE.LOCK);

        Singleton<IngameDataStorage>.Instance.moveCountBeforeFinale = Singleton<IngameDataStorage>.Instance.moveCount.Value;
        ShowLevelClearTextEffect(() =>
        {
            finaleController.AddEventListener(FinaleController.ON_COMPLETE_FINALE, OnFinaleComplete);
            finaleController.StartFinale();
        });
    }

    private void OnFinaleComplete(string type)
    {
        // Removes itself so a later ON_COMPLETE_FINALE cannot trigger a second success.
        finaleController.RemoveEventListener(FinaleController.ON_COMPLETE_FINALE, OnFinaleComplete);
        LevelSuccess();
    }

    private void LevelSuccessWithMoveZero()
    {
        Singleton<IngameDataStorage>.Instance.moveCountBeforeFinale = 0;
        ShowLevelClearTextEffect(() =>
        {
            LevelSuccess();
        });
    }

    private void ShowLevelClearTextEffect(Action OnComplete)
    {
        EventDispatcher.ListenerDelegate callBack = null;
        LevelClearEffect.AddEventListener(EventDispatcher.COMPLETE, callBack = (type) =>
        {
            LevelClearEffect.RemoveEventListener(EventDispatcher.COMPLETE, callBack);
            OnComplete();
        });
        LevelClearEffect.Play();
    }

    private void LevelSuccess()
    {
        // Reads lastLevelTrophy and the total score for the rank refresh, then sends the result,
        // shows the clear popup and logs a funnel event on tutorial levels.
        level_finish = true;
        int lastTimeAttackRank = Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy;

        Singleton<NetworkManager>.Instance.RefreshRankData(GameGlobalData.NowPlayLevel, Singleton<ScoreManager>.Instance.totalScore.Value, lastTimeAttackRank);

        SendLevelSuccess();
        ShowLevelSuccessPopUp();
        SendLevelSuccessAppEventForNewUser();
    }

    private void SendLevelFailAppEventForNewUser()
    {
        string eventName = "101. Level Failed";
        Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M(eventName);
    }

    private void SendLevelSuccessAppEventForNewUser()
    {
        if (IsTutorialLevel())
        {
            int level = Singleton<NetworkManager>.Instance.userInfo.game_level;
            string eventName = level + " Level Cleared";
            Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M(eventName);
        }

    }

    private bool IsTutorialLevel()
    {
        // True when any tutorial entry's gid equals the player's current game_level; the ordering
        // does not change the count.
        int myLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
        var tutorialList = Singleton<NetworkManager>.Instance.tutorialList;

        return tutorialList
            .Where(t => myLevel == t.gid)
            .OrderBy(t => t.order)
            .Count() > 0;
    }

    private void SendLevelSuccess()
    {
        // A life is added before the success result is built and sent.
        Singleton<LifeManager>.Instance.AddLife1();
        LevelResultData resultData = Singleton<IngameDataStorage>.Instance.GetResultData(isSuccess: true);
        SendResult(resultData);
    }

    private void ShowLevelSuccessPopUp()
    {
        EventDispatcher.ListenerDelegate callBack = null;
        PopupSingleton<LevelClearPopup>.Instance.AddEventListener(EventDispatcher.COMPLETE, callBack = (type) =>
        {
            PopupSingleton<LevelClearPopup>.Instance.RemoveEventListener(EventDispatcher.COMPLETE, callBack);
            Singleton<GameManager>.Instance.levelFinish();
        });
        PopupSingleton<LevelClearPopup>.Instance.ShowPopup();
    }

    private void LevelFail()
    {
        ShowContinuePopUp();
    }

    /// <summary>
    /// Two listeners are attached: LevelFailPopup COMPLETE ends the level, and ContinuePopup
    /// BUY_MOVE resumes play. Whichever fires first removes both, so the other cannot act later.
    /// </summary>
    private void ShowContinuePopUp()
    {
        PopupSingleton<LevelFailPopup>.Instance.AddEventListener(EventDispatcher.COMPLETE, OnLevelFailClosePopUp);

        PopupSingleton<ContinuePopup>.Instance.AddEventListener(ContinuePopup.BUY_MOVE, OnCloseContinueBuyMove);

        PopupSingleton<ContinuePopup>.Instance.ShowPopup();
    }

    private void OnCloseContinueBuyMove(string type)
    {
        PopupSingleton<LevelFailPopup>.Instance.RemoveEventListener(EventDispatcher.COMPLETE, OnLevelFailClosePopUp);
        PopupSingleton<ContinuePopup>.Instance.RemoveEventListener(ContinuePopup.BUY_MOVE, OnCloseContinueBuyMove);

        // Buying a continue grants five moves and returns to TURNCOMPLETE, so the next result
        // check sees moves above zero.
        Singleton<IngameDataStorage>.Instance.moveCount.Value += 5;
        NextLogic();
    }

    private void OnLevelFailClosePopUp(string type)
    {
        PopupSingleton<LevelFailPopup>.Instance.RemoveEventListener(EventDispatcher.COMPLETE, OnLevelFailClosePopUp);
        PopupSingleton<ContinuePopup>.Instance.RemoveEventListener(ContinuePopup.BUY_MOVE, OnCloseContinueBuyMove);
        Singleton<GameManager>.Instance.levelFinish();
    }

    private void NextLogic()
    {
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.TURNCOMPLETE, new ObserverData(), needDelay: true);
    }

    #region Interface
    public void Init()
    {
    }

    public void LevelStart()
    {
    }

    /// <summary>
    /// Marks the level finished through the shared static flag; Init and LevelStart do nothing.
    /// </summary>
    public void LevelFinish()
    {
        level_finish = true;
    }
    #endregion
}
