/*
 * Options popup opened during a level. Showing it locks input, raises the popup blocker, logs
 * whether the hint setting is on or off, fills the level text and tweens in. Quit and Restart both
 * restore Time.timeScale and close the popup. Quit also clears the failure streak for the level,
 * decides whether an interstitial is shown on quit, sends the level result as a quit, finishes the
 * level and opens the loading popup. Restart instead adds the level info popup to POPUP_DEFINE.
 * Input and the blocker are restored only when the close tween ends with no other popups pending.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using UniRx.Triggers;
using UniRx;

public class InGameOptionPopup : PopupSingleton<InGameOptionPopup>
{
	public GameObject Switch;
	public GameObject Main;
	private bool isTween;
    public Text levelText;

    public GameObject RestartObject;
    public GameObject TreasureObject;
    public GameObject[] ClearBallObject;
    public GameObject[] NoneClearBallObject;
    public GameObject[] ClearCheckObject;

    public GameObject HintOnObject;
    public GameObject HintOffObject;

    [Header("STRING_ID")]
    [SerializeField]
    private string strID_Level;

	public InGameOptionPopup (){}

    /// <summary>
    /// Needs at least five entries in each of the three arrays. Slots before the current level get
    /// a check and a clear ball, the current slot gets a clear ball only, and later slots get the
    /// none-clear ball. For level 3, slots 0 and 1 are checked, slot 2 is a clear ball, and slots 3
    /// and 4 are none-clear.
    /// </summary>
    private void SetCheckUI(int level)
    {
        for (int i = 0; i < 5; ++i)
        {
            ClearBallObject[i].SetActive(false);
            NoneClearBallObject[i].SetActive(false);
            ClearCheckObject[i].SetActive(false);
        }

        for (int i = 0; i < 5; ++i)
        {
            if (i <= level - 2)
            {
                ClearCheckObject[i].SetActive(true);
                ClearBallObject[i].SetActive(true);
            }

            if (i == level - 1)
            {
                ClearBallObject[i].SetActive(true);
            }

            if (i > level - 1)
            {
                NoneClearBallObject[i].SetActive(true);
            }
        }
    }

    private void InitPopup()
    {
        // The localized string for strID_Level is used as a format string, with NowPlayLevel
        // replacing its {0} placeholder.
        levelText.text = string.Format(Singleton<LocaleManager>.Instance.GetStr(strID_Level), GameGlobalData.NowPlayLevel.ToString());
    }

    public void ShowPopup()
	{		
        if (isTween)
            return;

        isTween = true;

        // Input stays locked until TweenCompClose finds no other popups pending.
        Singleton<GameManager>.Instance.getController<InputController>().ChangeState(INPUT_STATE.LOCK);
        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);

        if (GameGlobalData.isHint == false)
        {
            Singleton<FacebookManager>.Instance.SendAppEventOptionPopup ("KEEP-OFF");
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventOptionPopup ("KEEP-ON");
        }

        InitPopup();

        POPUP_DEFINE.POPUP_STATE = 17;

        Switch.SetActive(true);
        GetComponent<PopupTween> ().ShowPopup (TweenComp);
    }

    /// <summary>
    /// Unlike ShowPopup, this does not lock input or send the hint event. It freezes the game only
    /// after the show finishes, by setting timeScale to 0.
    /// </summary>
    public void ShowPopupImmediate()
    {
        if (isTween)
            return;

        isTween = true;

        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);

        InitPopup();

        POPUP_DEFINE.POPUP_STATE = 17;

        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopupimmediate(() =>
        {
            isTween = false;
            Time.timeScale = 0;
        });
    }

    public void TweenComp()
    {
        isTween = false;
    }

	public void Close() {
        if (isTween)
			return;
		
		isTween = true;
        // timeScale is restored before the close tween starts, so a popup opened by
        // ShowPopupImmediate does not leave the game frozen.
        Time.timeScale = 1;
        GetComponent<PopupTween> ().ClosePopup (TweenCompClose);
	}

	public void TweenCompClose()
    {
        isTween = false;
		Switch.SetActive (false);
		POPUP_DEFINE.POPUP_STATE = 0;

		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
			Singleton<GameManager>.Instance.getController<InputController>().ChangeState(INPUT_STATE.DEFAULT);
		}
	}

	public void GameQuit() {
        if (isTween)
            return;
        Time.timeScale = 1;
        GameGlobalData.QuitIdx = 1;
		AudioManager.PlayEffect (SoundCommon.BUTTON_CLICK);

        // Quit 버튼 클릭 시 해당 레벨 실패 횟수 클리어
        if (GameGlobalData.lastFailedLevel == GameGlobalData.NowPlayLevel)
        {
            GameGlobalData.lastFailedCount = 0;
            GameGlobalData.lastFailedLevel = -1;
        }

        #region Interstitial Quit 광고 처리

        CheckInterstitialOnQuit();

        #endregion

        // The result is sent and the level finished before Close runs.
        SendGameResult();
        Close();
    }

    /// <summary>
    /// Sets ShowQuitInterstitial to false at the first failing check and to true only when every
    /// check passes. The checks are: feature switch not 0, registration age at least
    /// ad_interstitial_quit_since, game level at least ad_interstitial_quit_unlock, and a country
    /// code that is present and not excluded.
    /// </summary>
    private void CheckInterstitialOnQuit() {
        if(GameGlobalData.ad_interstitial_quit_use == 0) {
            Debug.Log("[TP_AD] Interstitial at quit is off");
            GameGlobalData.ShowQuitInterstitial = false;
            return;
        }

        if(Singleton<NetworkManager>.Instance.userInfo.reg_since_ago < GameGlobalData.ad_interstitial_quit_since) {
            Debug.Log("[TP_AD] Interstitial not reg day");
            GameGlobalData.ShowQuitInterstitial = false;
            return;
        }

        if(Singleton<NetworkManager>.Instance.userInfo != null && Singleton<NetworkManager>.Instance.userInfo.game_level < GameGlobalData.ad_interstitial_quit_unlock)
        {
            Debug.Log("[TP_AD] Interstitial not enough level");
            GameGlobalData.ShowQuitInterstitial = false;
            return;
        }

        // The country code is lowercased before the lookup, so only lowercase entries in
        // listInterstitialExcludeCountryQuit can match.
        string szCountry = Singleton<LocalDataManager>.Instance.GetCountryCode().ToLower();

        if (string.IsNullOrEmpty(szCountry) || GameGlobalData.listInterstitialExcludeCountryQuit.Contains(szCountry))
        {
            Debug.Log(string.Format("[TP_AD] Interstitial at quit is exclude : {0}", szCountry));
            GameGlobalData.ShowQuitInterstitial = false;
            return;
        }

        GameGlobalData.ShowQuitInterstitial = true;
    }

	public void ReStart()
    {
        if (isTween)
            return;
        GameGlobalData.QuitIdx = 2;
        Time.timeScale = 1;
        AudioManager.PlayEffect (SoundCommon.BUTTON_CLICK);

        Close();

        // The level info popup is added after Close has started, so it is pending when
        // TweenCompClose checks POPUP_DEFINE.
        POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
    }


    private void SendGameResult()
    {
        var result = Singleton<IngameDataStorage>.Instance.GetResultData(false);
        // GetResultData(false) provides the data, and isQuit marks the result as a quit rather
        // than a normal finish.
        LevelResultChecker.SendResult(result, isQuit: true);
        Singleton<GameManager>.Instance.levelFinish();

        PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(false);
    }
}
