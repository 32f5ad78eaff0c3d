/*
 * Runs the level-start goal slide plus the finale and fail effects. ShowSlide_GameStart opens
 * InGameStartPopup, may spawn a booster ad under the popup's pivot, then waits 1.5 seconds, or 5
 * when the booster is set up. ClosingSlider closes the popup and returns the booster to its pool.
 * After 0.8 seconds, SetReadyToPlay dispatches COMPLETE and starts the in-game music. The booster
 * fields are shared between the coroutine and ClosingSlider, and the waiting coroutine is stored
 * so a skip can cancel it.
 */
using System.Collections;
using UniRx;
using UnityEngine;
using PathologicalGames;
public class SlideManager : Singleton<SlideManager> {

    public GameObject slide_Start;
    public GameObject FailSkipObject;

    private Coroutine CoroutineSlideWaiting = null;

    private Transform boosterAD = null;

    private InGameStartBoosterAD boosterUI = null;

    private Transform failSpawn = null;

    /// <summary>
    /// Stops all audio and plays the finale sound, then spawns two finale effects from the game UI
    /// pool. After 3.5 seconds it resumes the in-game music on non-treasure levels, despawns any
    /// effect still spawned, and sets isFinale.
    /// </summary>
    public void ShowFinaleEffect()
    {
        AudioManager.StopAll();
        AudioManager.PlayEffect(SoundCommon.FINALE_TOYPARTY, false);

        Transform fx = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_Finale_SA");
        Transform fx2 = PoolManager.Pools["PoolManager_GameUI"].Spawn("FX_Finale");

        // fx sits at z -1300 and fx2 at z -1000. fx2 is spawned at 1% scale.
        fx.localPosition = new Vector3(0, 0, -1300f);
        fx2.localPosition = new Vector3(0, 0, -1000f);
        fx.localScale = new Vector3(0.9f, 0.9f, 0.9f);
        fx2.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        Observable.Timer(System.TimeSpan.FromSeconds(3.50f)).Subscribe(
            _ =>
        {
            if (GameGlobalData.isTreauseLevel)
            {
            }
            else
            {
                AudioManager.PlayBGM(SoundCommon.INGAME_BGM, true);
            }

            // The IsSpawned check skips despawning an effect the pool has already reclaimed during
            // the 3.5 seconds.
            if (PoolManager.Pools["PoolManager_GameUI"].IsSpawned(fx))
            {
                PoolManager.Pools["PoolManager_GameUI"].Despawn(fx);
            }

            if (PoolManager.Pools["PoolManager_GameUI"].IsSpawned(fx2))
            {
                PoolManager.Pools["PoolManager_GameUI"].Despawn(fx2);
            }

            GameGlobalData.isFinale = true;
        });
    }

    public void ShowSlide_GameStart()
    {
        StartCoroutine(showslideGameStart());
    }

    private IEnumerator showslideGameStart()
    {
        Debug.Log("[목표 슬라이드 연출] - 시작");

        // Waits 0.3 seconds before opening the goal popup and 0.5 seconds more before checking the
        // booster.
        yield return new WaitForSeconds(0.3f);

        // 목표 팝업을 띄우고, Pivot을 받아온다
        Transform pivotBooster = ShowSliderPopup();

        yield return new WaitForSeconds(0.5f);

        // 받아온 Pivot을 기반으로 부스터 정보 갱신
        bool showBooster = Singleton<MetaContentsManager>.Instance.ingameAdBoosterManager.IsBoosterAvailable(GameGlobalData.NowPlayLevel);

        float sliderWaitTime = 1.5f;

        // The booster is spawned only if it is available for the current level and the popup
        // supplied a pivot.
        if (showBooster && pivotBooster != null)
        {
            boosterAD = PoolManager.Pools["popupPool"].Spawn("InGameStartBooster");

            if (boosterAD != null)
            {
                boosterUI = boosterAD.GetComponent<InGameStartBoosterAD>();

                if (boosterUI != null)
                {
                    boosterUI.Initialize();

                    // The popup blocker is turned on only when the booster UI is set up;
                    // ClosingSlider turns it off again.
                    GameUtils.ShowPopupBlocker(true);

                    boosterAD.parent = pivotBooster;
                    boosterAD.localPosition = Vector3.zero;
                    boosterAD.localScale = Vector3.one;

                    sliderWaitTime = 5.0f;
                }
            }
        }

        // Stored so StopSlideWaiting can cancel it. Otherwise, after a skip, this timer would
        // still fire and call ClosingSlider a second time.
        CoroutineSlideWaiting = StartCoroutine(Timer(sliderWaitTime, ClosingSlider));
    }

    private void ClosingSlider()
    {
        CloseSliderPopup();

        // Cleanup mirrors setup: Terminate, blocker off, deactivate, reparent under the pool's
        // transform, then despawn.
        if (boosterAD != null)
        {
            if (boosterUI != null)
            {
                boosterUI.Terminate();
            }

            GameUtils.ShowPopupBlocker(false);

            boosterAD.gameObject.SetActive(false);
            boosterAD.parent = PoolManager.Pools["popupPool"].transform;
            PoolManager.Pools["popupPool"].Despawn(boosterAD);
        }

        // Leaves a 0.8 second gap between closing the popup and SetReadyToPlay.
        StartCoroutine(Timer(0.8f, SetReadyToPlay));
    }
    /// <summary>
    /// Waits sec seconds of scaled time, then runs OnFinish if one was given.
    /// </summary>
    private IEnumerator Timer(float sec, System.Action OnFinish)
    {
        yield return new UnityEngine.WaitForSeconds(sec);
        OnFinish?.Invoke();
    }

    /// <summary>
    /// The skip path cancels the pending timer before closing immediately, so ClosingSlider runs
    /// once per slide.
    /// </summary>
    public void OnClickSkipBooster()
    {
        StopSlideWaiting();
        ClosingSlider();
    }

    /// <summary>
    /// Does nothing if no slide wait has started. The stored coroutine is not cleared after it is
    /// stopped.
    /// </summary>
    public void StopSlideWaiting()
    {
        if (CoroutineSlideWaiting != null)
        {
            StopCoroutine(CoroutineSlideWaiting);
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    #region  ShowSlider

    private Transform ShowSliderPopup()
    {
        AudioManager.PlayEffect(SoundCommon.INGAME_START_POPUP, false);

        PopupSingleton<InGameStartPopup>.Instance.ShowPopup();
        // The booster pivot is read from the popup right after ShowPopup.
        return PopupSingleton<InGameStartPopup>.Instance.pivotBoosterAD;
    }

    private void CloseSliderPopup()
    {
        PopupSingleton<InGameStartPopup>.Instance.Close();
    }

    private void SetReadyToPlay()
    {
        // Signals listeners that the start sequence has finished. Challenge and treasure levels do
        // not start the in-game BGM here.
        DispatchEvent(EventDispatcher.COMPLETE);
        Debug.Log("[목표 슬라이드 연출] - 입력 시작");

        if (!GameGlobalData.isChallenge)
        {
            if (GameGlobalData.isTreauseLevel)
            {
            }
            else
            {
                AudioManager.PlayBGM(SoundCommon.INGAME_BGM, false);
            }
        }
    }

    public void ShowFailEffect()
    {
        // Shows LevelFailPopup after a 0.1 second delay.
        Observable.Timer(System.TimeSpan.FromSeconds(0.1f)).Subscribe(
        _ =>
        {
            PopupSingleton<LevelFailPopup>.Instance.ShowPopup();
        });
    }

    IEnumerator startFailAnimation()
    {
        yield return new WaitForSeconds(0.1f);
    }


    #endregion
    ///////////////////////////////////////////////////////////////////////////////////////////
}
