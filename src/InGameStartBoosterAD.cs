/*
 * Offers a random in-game booster before a level, paid either with coins or by watching a rewarded
 * ad. Initialize resets the manager's booster and play count and shows the price and remaining ad
 * count. If no rewarded ad is ready, it requests one while a loading icon spins, using AdManager
 * load events. Both payment paths end in SendEarnBoosterToServer, and its OnSendResult applies or
 * clears the booster, deducts coins locally on a coin purchase, and then moves on through
 * OnClickSkip. isNetworking blocks new clicks during a request, and otherPopupShow stops skipping
 * while another popup is on top.
 */
using GoogleMobileAds.Api;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InGameStartBoosterAD : MonoBehaviour {
    /// <summary>
    /// AD and COIN are cast to int and sent to the server; NONE is only the value before any
    /// choice.
    /// </summary>
    public enum EarnBoosterBy {
        NONE = -1,
        AD,
        COIN,
    }

    [SerializeField] GameObject goADButton;
    [SerializeField] GameObject goViewFrame;
    [SerializeField] GameObject goLoadingFrame;
    [SerializeField] Transform trLoadingIcon;
    [SerializeField] float rotateSpeed;
    [SerializeField] Text txtCoinPrice;
    [SerializeField] Text txtRemainCount;

    private InGameBoosterAdManager manager;
    private Coroutine coroutineLoadingAnim;
    private bool isNetworking;
    private bool otherPopupShow;
    /// <summary>
    /// Remembered so that OnSendResult knows whether to deduct the coin price after a successful
    /// request.
    /// </summary>
    private EarnBoosterBy earnBoosterBy = EarnBoosterBy.NONE;

    public void Initialize() {
        this.manager = Singleton<MetaContentsManager>.Instance.ingameAdBoosterManager;

        manager.ClearBooster();
        otherPopupShow = false;

        manager.ResetPlayCount();

        txtCoinPrice.text = manager.coinPrice.ToString();

        trLoadingIcon.localRotation = Quaternion.identity;

        UIUpdateRemainAdCount();

        // If an ad is already loaded, the frame is shown at once and no load events are
        // subscribed.
        if (Singleton<AdManager>.Instance.IsRewardedAdsAvailable() == false) {
            LoadAD();
        }
        else {
            ShowAdFrame(true);
        }
    }

    private void UIUpdateRemainAdCount() {
        txtRemainCount.text = string.Format("Available today : {0}", manager.RemainAdCount);
    }

    public void Terminate() {
        // Removes both load handlers and stops the spinner coroutine.
        Singleton<AdManager>.Instance.OnAdLoaded -= OnAdLoaded;
        Singleton<AdManager>.Instance.OnAdFailedToLoad -= OnAdFailedToLoad;

        ShowCoinUI(false);

        if (coroutineLoadingAnim != null)
            StopCoroutine(coroutineLoadingAnim);
    }

    private void LoadAD() {
        this.ShowAdButton(true);
        this.ShowAdFrame(false);
        coroutineLoadingAnim = StartCoroutine(LoadingAnim());
        Singleton<AdManager>.Instance.OnAdLoaded += OnAdLoaded;
        Singleton<AdManager>.Instance.OnAdFailedToLoad += OnAdFailedToLoad;
        Singleton<AdManager>.Instance.RequestRewardBasedVideo();
    }

    private void ShowAdButton(bool bShow) {
        goADButton.SetActive(bShow);
    }

    /// <summary>
    /// Rotates by rotateSpeed degrees per second, once per frame, until stopped. For example, 180
    /// at 60 fps turns about 3 degrees per frame.
    /// </summary>
    IEnumerator LoadingAnim() {
        while(true) {
            yield return null;
            trLoadingIcon.Rotate(0, 0, rotateSpeed * Time.deltaTime);
        }
    }

    private void OnAdLoaded(System.EventArgs args) {
        Singleton<AdManager>.Instance.OnAdLoaded -= OnAdLoaded;

        this.ShowAdFrame(true);
    }

    /// <summary>
    /// A failed load hides the ad button. When offline it goes to the connection-lost flow;
    /// otherwise it shows the exhausted popup, whose callback clears otherPopupShow and re-raises
    /// the blocker.
    /// </summary>
    private void OnAdFailedToLoad(AdFailedToLoadEventArgs args) {
        Singleton<AdManager>.Instance.OnAdFailedToLoad -= OnAdFailedToLoad;
        this.ShowAdButton(false);

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            OnConnectionLost();
        }
        else {
            otherPopupShow = true;
            PopupSingleton<AdExhaustedPopup>.Instance.ShowPopup(() => {
                otherPopupShow = false;
                GameUtils.ShowPopupBlocker(true);
            });
        }
    }

    private void ShowAdFrame(bool bShow) {
        ShowCoinUI(true);
        goViewFrame.SetActive(bShow);
        txtRemainCount.gameObject.SetActive(bShow);
        // The loading frame is visible exactly when the ad frame is hidden.
        goLoadingFrame.SetActive(!bShow);
    }

    private void ShowCoinUI(bool bShow) {
        
    }

    public void OnClickCoin() {
        if (isNetworking)
            return;

        Singleton<SlideManager>.Instance.StopSlideWaiting();

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            OnConnectionLost();
            return;
        }
        else if (Singleton<NetworkManager>.Instance.userInfo.coin < manager.coinPrice) {
            otherPopupShow = true;
            PopupSingleton<PackageCoinShop>.Instance.ShowPopup(() => {
                GameUtils.ShowPopupBlocker(true);
                ShowCoinUI(true);
                otherPopupShow = false;
            });

            return;
        }

        earnBoosterBy = EarnBoosterBy.COIN;
        SendEarnBoosterToServer(earnBoosterBy);
    }

    public void OnClickWactchAD() {
        if (isNetworking)
            return;

        Singleton<SlideManager>.Instance.StopSlideWaiting();

        if (Application.internetReachability == NetworkReachability.NotReachable) {
            OnConnectionLost();
            return;
        }

        // Subscribes before ShowAd so the result reaches OnAdResult, which unsubscribes itself on
        // each call.
        Singleton<AdManager>.Instance.OnAdResult += OnAdResult;
        Singleton<AdManager>.Instance.ShowAd();
    }

    private void OnAdResult(bool result) {
        Singleton<AdManager>.Instance.OnAdResult -= OnAdResult;

        if (result) {
            // The remaining daily count drops locally as soon as a rewarded view completes, before
            // the server call.
            manager.DecreaseRemainAdCount();
            UIUpdateRemainAdCount();

            earnBoosterBy = EarnBoosterBy.AD;
            SendAppEvt();
            SendEarnBoosterToServer(earnBoosterBy);
        }
        else {
            // A failed or unrewarded view goes through the failure path, so the booster is cleared
            // and the offer is skipped.
            OnSendResult(false);
        }
    }

    private void SendAppEvt() {
        string szItem = string.Empty;

        // Booster IDs 0 to 4 map to event labels; any other ID sends an empty item name.
        switch (manager.EarnedBoosterID) {
            case 0:
                szItem = "Ingame Move3";
                break;
            case 1:
                szItem = "Ingame Boomerang";
                break;
            case 2:
                szItem = "Ingame rocket";
                break;
            case 3:
                szItem = "Ingame TNT";
                break;
            case 4:
                szItem = "Ingame Move1";
                break;
        }

        Singleton<FacebookManager>.Instance.SendAppEventADRewardComplete("Ingame slide", szItem, 1);
    }

    private void SendEarnBoosterToServer(EarnBoosterBy earnBy) {
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true);
        isNetworking = true;

        // The booster is chosen on the client, and its id is sent along with the payment method.
        var boosterID = manager.GetRandomBooster();
        Singleton<NetworkManager>.Instance.SendEarnIngameBoosterByAD(boosterID, (int)earnBy, OnSendResult);
    }

    private void OnSendResult(bool result) {
        isNetworking = false;
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false);

        if(result == false)
            manager.ClearBooster();
        else if (earnBoosterBy == EarnBoosterBy.COIN) {
            // The coin balance is reduced locally only after the server reports success.
            Singleton<NetworkManager>.Instance.userInfo.coin -= manager.coinPrice;
            Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin(manager.coinPrice, "Level AD Booster", "Level AD Booster", COIN_CONSUME_SUBCATEGORY.LEVEL_AD_BOOSTER);
        }

        if (result)
            manager.ApplyBooster();

        // Every result ends here, but the skip is ignored while otherPopupShow is set.
        OnClickSkip();
    }

    public void OnClickSkip() {
        if (otherPopupShow) {
            Debug.LogError("OnClickSkip Cancel : otherpopups show");
            return;
        }

        Singleton<SlideManager>.Instance.OnClickSkipBooster();
    }

    /// <summary>
    /// Hides this object and passes the skip action to the connection-lost popup as its callback,
    /// so play continues once that popup is dismissed.
    /// </summary>
    private void OnConnectionLost() {
        otherPopupShow = true;
        this.gameObject.SetActive(false);
        PopupSingleton<InGameConnectionLostPopup>.Instance.ShowPopup(Singleton<SlideManager>.Instance.OnClickSkipBooster);
    }
}
