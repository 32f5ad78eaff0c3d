/*
 * Shows the reward earned from a rewarded video. It picks the icon and text for the reward, sends
 * a completion event and, for coins, plays an earn effect and adds ad_coin_reward to the balance
 * after a delay. ShowPopup raises the scene blocker and calls InitPopup; Close or Close1 runs the
 * closing tween, and OnCloseCompleted releases the blocker. From the coin view the player can
 * watch another ad through ShowAdRe, whose result flows through RewardVideoResult and a server
 * report. A blocked ad or a failed report queues this popup again with isRequeued set, so its next
 * showing skips the grant.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class AdRewardPopup : PopupSingleton<AdRewardPopup>
{
    /// <summary>
    /// Values from HEART up equal positions in rewardIcons, so InitPopup shows the icon whose index
    /// matches. NONE is -1, matches no index and leaves every icon hidden.
    /// </summary>
    public enum RewardType
    {
        NONE = -1,
        HEART,
        BOOMERANG,
        ROCKET,
        TNT,
        COIN,
    }

    public enum ADLocation
    {
        NONE = -1,
        Store = 0,
        Popup = 1
    }

    private bool isTween;
    /// <summary>
    /// Set just before this popup is put back in the POPUP_DEFINE queue, and consumed by the next
    /// InitPopup.
    /// </summary>
    private bool isRequeued;
    /// <summary>
    /// True when the reward came from the extra coin ad. Close resets it and Close1 does not, so a
    /// requeued popup keeps the second-ad view.
    /// </summary>
    public bool isAdditionalAdForCoin;

    public GameObject Switch;
    public GameObject Main;

    public Image icon;
    public Text desc;
    public Text txtRewardName;

    public GameObject ReShowObj;
    public GameObject OneObj;
    public Text AdCoinRewardText;

    [Header("STRING_ID"), SerializeField]
    private string strID_Reward_Item;
    [SerializeField]
    private string strID_Reward_Heart;
    [SerializeField]
    private string strID_Reward_Coin;

    [SerializeField]
    private GameObject[] rewardIcons;

    public Transform effectStartPos;

    public RewardType reward;

    public ADLocation coinADLocation = ADLocation.NONE;

    /// <summary>
    /// Invoked at the end of OnCloseCompleted on every close, and left in place afterwards.
    /// </summary>
    public System.Action OnCloseHandler = null;

    protected AdRewardPopup() { }

    // Use this for initialization
    void InitPopup()
    {
        AudioManager.PlayEffect(SoundCommon.NEW_ITEM, false);

        // A popup brought back from the queue shows the same reward without granting it again.
        bool grant = !isRequeued;
        isRequeued = false;

        // With reward COIN (4), only rewardIcons[4] is turned on; if the array has fewer entries
        // than that, no icon shows.
        for (int i = 0; i < rewardIcons.Length; i++)
        {
            if (i == (int)reward)
                rewardIcons[i].SetActive(true);
            else
                rewardIcons[i].SetActive(false);
        }

        if (reward == RewardType.HEART)
        {
            Singleton<LocaleManager>.Instance.SetString(desc, strID_Reward_Heart);
            txtRewardName.text = string.Empty;
            this.OneObj.SetActive(true);
            this.ReShowObj.SetActive(false);

            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Life Store from Lobby", "Life", 1, string.Empty);
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Life Store from InGame", "Life", 1, string.Empty);
        }
        else if (reward == RewardType.COIN)
        {
            Singleton<LocaleManager>.Instance.SetString(desc, strID_Reward_Coin);
            txtRewardName.text = string.Empty;
            this.AdCoinRewardText.text = "+" + GameGlobalData.ad_coin_reward.ToString();

            // The first coin ad sends a store event tagged with coinADLocation and may offer
            // another ad. The extra ad sends an Again Coin event and always shows the
            // single-button view.
            if (isAdditionalAdForCoin == false)
            {
                if (grant && GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Coin Store from Lobby", "Coin", GameGlobalData.ad_coin_reward, this.coinADLocation.ToString());
                else if (grant && GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Coin Store from InGame", "Coin", GameGlobalData.ad_coin_reward, this.coinADLocation.ToString());

                // The re-watch button appears only when the account is older than
                // AD_For_Coin_SinceAgo, the level is above AD_For_Coin_UnlockLV (both strict
                // comparisons) and the server still allows more coin ads. Showing the button logs
                // an impression.
                if (Singleton<NetworkManager>.Instance.userInfo.reg_since_ago > GameGlobalData.AD_For_Coin_SinceAgo &&
                    Singleton<NetworkManager>.Instance.userInfo.game_level > GameGlobalData.AD_For_Coin_UnlockLV)
                {
                    if (Singleton<NetworkManager>.Instance.ad_coin_available_cnt > 0)
                    {
                        OneObj.SetActive(false);
                        ReShowObj.SetActive(true);
                        Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.IMPRESSION, GameGlobalData.NowPlayLevel);
                    }
                    else
                    {
                        OneObj.SetActive(true);
                        ReShowObj.SetActive(false);
                    }
                }
                else
                {
                    OneObj.SetActive(true);
                    ReShowObj.SetActive(false);
                }
            }
            else
            {
                if (grant && GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Coin Store from Lobby", "Again Coin", GameGlobalData.ad_coin_reward, string.Empty);
                else if (grant && GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Coin Store from InGame", "Again Coin", GameGlobalData.ad_coin_reward, string.Empty);

                OneObj.SetActive(true);
                ReShowObj.SetActive(false);
            }

            //코인그리기.
            float effectLength = Singleton<GoodsEarnManager>.Instance.GetTotalEmissionTime(1);
            
            // In the lobby the top UI drops to depth 0 for the effect, and OnCloseCompleted
            // restores it to 1. In game the coin counter is turned on and is hidden again on
            // close. Both effects fly from effectStartPos to the scene's coin position.
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.SetTopUIDepth(0);
                Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(Singleton<Lobby>.Instance.CoinPos, Goods.Type.COIN, 1, Singleton<LocalDataManager>.Instance.var.EarnCoinScaleLobby, effectStartPos.position, Singleton<Lobby>.Instance.CoinPos.position,
                            effectLength, Singleton<LocalDataManager>.Instance.var.EarnAroundTime, Singleton<LocalDataManager>.Instance.var.EarnMoveToTime);
            }
            else
            {
                Singleton<GameManager>.Instance.CoinUI.SetActive(true);

                Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(Singleton<GameManager>.Instance.CoinPos, Goods.Type.COIN, 1, Singleton<LocalDataManager>.Instance.var.EarnCoinScaleInGame, effectStartPos.position, Singleton<GameManager>.Instance.CoinPos.position,
                            effectLength, Singleton<LocalDataManager>.Instance.var.EarnAroundTime, Singleton<LocalDataManager>.Instance.var.EarnMoveToTime);
            }

            // Observable.Timer fires once, so the balance rises a single time, EarnMoveToTime plus
            // 0.8 s after showing. With EarnMoveToTime at 1.2, that is 2.0 s.
            if (grant)
            Observable.Timer(TimeSpan.FromSeconds(Singleton<LocalDataManager>.Instance.var.EarnMoveToTime + 0.8f)).Subscribe(_ =>
            {
                Singleton<NetworkManager>.Instance.userInfo.coin += GameGlobalData.ad_coin_reward;
            });
        }
        else
        {
            // The remaining rewards, the three items or NONE, use the single-button view. NONE
            // leaves item empty and sends no event.
            this.OneObj.SetActive(true);
            this.ReShowObj.SetActive(false);
            string item = string.Empty;
            if (reward == RewardType.BOOMERANG)
            {
                item = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_CM_Reward_Boomerang");
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from Lobby", "Boomerang", 1, string.Empty);
                else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from InGame", "Boomerang", 1, string.Empty);
            }
            else if (reward == RewardType.ROCKET)
            {
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from Lobby", "rocket", 1, string.Empty);
                else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from InGame", "rocket", 1, string.Empty);

                item = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_CM_Reward_Rocket");
            }
            else if (reward == RewardType.TNT)
            {
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from Lobby", "TNT", 1, string.Empty);
                else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                    Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Level Start from InGame", "TNT", 1, string.Empty);

                item = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_CM_Reward_TNT");
            }

            Singleton<LocaleManager>.Instance.UpdateFont(desc);
            // strID_Reward_Item names a format string whose {0} receives the localized item name;
            // the same name also fills txtRewardName.
            desc.text = string.Format(Singleton<LocaleManager>.Instance.GetStr(strID_Reward_Item), item);
            Singleton<LocaleManager>.Instance.UpdateFont(txtRewardName);
            txtRewardName.text = item;
        }
    }

    public void ShowPopup()
    {
        if (this.isTween)
        {
            return;
        }

        this.isTween = true;

        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);

        InitPopup();
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.AD_REWARD_POPUP;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(OnShowCompleted);
    }

    public void OnShowCompleted()
    {
        isTween = false;
    }

    /// <summary>
    /// Used for a normal dismissal. It clears the extra-ad flag and the reward, so a later
    /// ShowPopup needs reward to be set again.
    /// </summary>
    public void Close()
    {
        if (isTween) return;

        isTween = true;
        isAdditionalAdForCoin = false;

        reward = RewardType.NONE;

        GetComponent<PopupTween>().ClosePopup(OnCloseCompleted);
    }

    /// <summary>
    /// Closes without clearing reward or isAdditionalAdForCoin, so a requeued showing rebuilds the
    /// same view.
    /// </summary>
    public void Close1()
    {
        if (isTween) return;

        isTween = true;

        GetComponent<PopupTween>().ClosePopup(OnCloseCompleted);
    }

    public void OnCloseCompleted()
    {
        isTween = false;

        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

        // The depth and the coin counter are restored only when no other popup is queued, matching
        // the blocker.
        if (POPUP_DEFINE.IsEmpty() == true)
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
                Singleton<Lobby>.Instance.SetTopUIDepth(1);
            }
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                Singleton<GameManager>.Instance.CoinUI.SetActive(false);
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
            }
        }

        if (OnCloseHandler != null)
            OnCloseHandler();
    }

    #region 코인 추가 재시청
    /// <summary>
    /// Marks the coming result as the extra coin ad before starting it, so InitPopup takes the
    /// Again Coin path.
    /// </summary>
    public void ShowAdRe()
    {
        isAdditionalAdForCoin = true;

        OnShowAdButtonClick();
    }

    void OnReportToServerSuccess()
    {
    }

    /// <summary>
    /// Queues this popup, then the network error popup, and closes. Because reward is kept, the
    /// queue brings back the same coin view without adding coins again.
    /// </summary>
    void OnReportToServerFail()
    {
        isRequeued = true;
        POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
        POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
        Close1();
    }

    /// <summary>
    /// Same requeue as a failed report, but followed by the ad exhausted popup.
    /// </summary>
    void OnAdBlocked()
    {
        isRequeued = true;
        POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
        POPUP_DEFINE.Add(POPUP_DEFINE.AD_EXHAUSTED_POPUP);
        Close1();
    }

    /// <summary>
    /// If the ad is neither blocked nor loaded, the click does nothing.
    /// </summary>
    public void OnShowAdButtonClick()
    {
        if (Singleton<AdManager>.Instance.IsAdBlocked())
            OnAdBlocked();
        else if (Singleton<AdManager>.Instance.IsAdLoaded())
        {
            Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.START, GameGlobalData.NowPlayLevel);
            // isTween stays true while the video plays, so Close and Close1 ignore input until
            // RewardVideoResult clears it.
            isTween = true;
            Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
			Singleton<AdManager>.Instance.ShowAd();
        }
    }

    /// <summary>
    /// Runs after the server accepts the report. Subtracting here while InitPopup's timer adds the
    /// same amount back (when grant is true) makes the balance dip and then return: with a reward
    /// of 50, 1000 becomes 950 and returns to 1000 when the timer fires.
    /// </summary>
    void CompleteCoinReward()
    {
        Singleton<NetworkManager>.Instance.userInfo.coin -= GameGlobalData.ad_coin_reward;
        InitPopup();      
    }

    void RewardVideoResult(bool result)
    {
        // The handler unsubscribes itself first, so each subscription handles exactly one ad
        // result.
        Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;
        isTween = false;
        Debug.Log("[TP_AD] RewardVideoResult ingame " + result);
        if (result)
        {
            // A successful video always sets a coin reward; a failed one only logs FAILED and
            // leaves the popup as it was.
            PopupSingleton<AdRewardPopup>.Instance.reward = RewardType.COIN;
            Singleton<NetworkManager>.Instance.WatchingAdForCOIN(CompleteCoinReward, OnReportToServerFail);
        }
        else
        {
            Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.FAILED, GameGlobalData.NowPlayLevel);
        }
    }
    #endregion
}
