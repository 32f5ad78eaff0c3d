/*
 * Runs the lobby life shop. ShowPopup raises the blocker, sets POPUP_STATE and calls InitPopup,
 * which picks a coin-buy layout or one of two rewarded-ad layouts from server config, user state
 * and ad readiness; Update then keeps the life count, timer and buy button current every frame. A
 * coin purchase goes out through SendLifeBuy and comes back through OnPurchaseSuccessed or
 * OnPurchaseFailed, while a rewarded ad hooks RewardVideoResult to OnAdResult for a single result.
 * Many exits call Close and queue LIFE_SHOP ahead of another popup in POPUP_DEFINE, and isTween
 * turns away show, close and button handlers while a tween runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class LifeShopPopup : PopupSingleton<LifeShopPopup> {
	public GameObject Switch, Main;
	[HideInInspector]
	public bool isTween;

	public Text AskText;
	public Text messageCountText;
	public GameObject presentObj;


	/// <summary>
	/// Coin price of the lifeList entry with iid 1, filled by InitPopup and compared with the
	/// user's coins in BuyLife; it stays at its previous value if no entry matches.
	/// </summary>
	private int lifePrice;

	[Header("Frame Default")]
	public GameObject goButtonBuy;
	public Text lifeText;
	public Text lifeTimeText;
	public Text lifePriceText;
	public GameObject infiniteLifeObj;
	public Text timeDescritionText;

	[Header("Frame 1")]
	public GameObject goShopFrame1;
	public Text lifePriceText1;
	public Text lifeCountFrame1;
	
	[Header("Frame 2")]
	public GameObject goShopFrame2;
	public Text lifeCountFrame2;

	
	[Header("EarnEffect")]
	public Transform EarnPos_0;
	public Transform EarnPos_1;
	public Transform EarnPos_1_AD;
	public Transform EarnPos_2_AD;
	/// <summary>
	/// Each OnClick handler sets this before buying or showing an ad, so the heart earn effect in
	/// RewardVideoResult starts at the pressed button.
	/// </summary>
	private Transform effectStartPos;

	/// <summary>
	/// Level captured in InitPopup and sent with every ad statistics call from this popup.
	/// </summary>
	private int level;

	#region STRIUNG_ID

	[Header("STRING_ID")]
	[SerializeField] string strID_ASK;
	[SerializeField] string strID_FBLogin;
	[SerializeField] string strID_NextLife;

	#endregion // STRIUNG_ID

	protected LifeShopPopup () {}

	/// <summary>
	/// Blocks a second ShowAD for two seconds after an ad starts; TweenComple clears it.
	/// </summary>
	bool isShowAd;

	/// <summary>
	/// Polls the managers every frame while the popup is on. The message badge reads 0 when not
	/// logged in, and free life hides the count and buy button and shows the infinite-life object
	/// instead.
	/// </summary>
	void Update(){
		if(Switch.activeSelf){
			if(Singleton<NetworkManager>.Instance.messageList != null){
				messageCountText.text = Singleton<NetworkManager>.Instance.messageList.Count.ToString();

				if(!Singleton<FacebookManager>.Instance.isFBLogin)
					messageCountText.text = 0.ToString();
			}

			if(Singleton<LifeManager>.Instance.isFreeLife == 1){
				if(lifeText.gameObject.activeSelf)
					lifeText.gameObject.SetActive(false);

				if(!infiniteLifeObj.activeSelf)
					infiniteLifeObj.SetActive(true);

				if(goButtonBuy.activeSelf)
					goButtonBuy.SetActive(false);
			}else{
				if(!lifeText.gameObject.activeSelf)
					lifeText.gameObject.SetActive(true);

				if(infiniteLifeObj.activeSelf)
					infiniteLifeObj.SetActive(false);

				lifeText.text = Singleton<LifeManager>.Instance.life.ToString();

				// Here the buy button is only ever hidden, once lives rise above zero; showing it
				// is left to InitShopFrame0.
				if(Singleton<LifeManager>.Instance.life > 0)
					if(goButtonBuy.activeSelf)
						goButtonBuy.SetActive(false);
			}

			lifeTimeText.text = Singleton<LifeManager>.Instance.RefreshLifeTime();
		}

	}

	/// <summary>
	/// Picks the ad layouts only when the user has never paid, has reached the unlock level, has no
	/// free life, has ad lives left, is not ad-blocked, has zero lives and has an ad loaded; any
	/// failed check falls back to frame 0, the coin buy.
	/// </summary>
	void InitPopup(){
		Singleton<LocaleManager>.Instance.UpdateFont(lifeTimeText);

		RegisterAdEvent();

		level = GameGlobalData.NowPlayLevel;
		
		int regSinceAgo = Singleton<LocalDataManager>.Instance.GetRegSinceAgo();
		// Defaults used when adList is missing or has no LIFE_ADD entry; a matching entry
		// overrides both.
		int regSinceAgo_max = 28;
		int unlockLevel_min = 1;

		if(Singleton<NetworkManager>.Instance.adList != null) {
			ADList_Json ad = Singleton<NetworkManager>.Instance.adList.Find(x => x.ad_type == (int)GameConstant.ConfigType.LIFE_ADD);

			if (ad != null) {
				regSinceAgo_max = ad.reg_since_ago;
				unlockLevel_min = ad.unlock_level;
			}
		}

		if (Singleton<NetworkManager>.Instance.userInfo != null &&
		    Singleton<NetworkManager>.Instance.userInfo.pay_count <= 0 &&
		    Singleton<NetworkManager>.Instance.userInfo.game_level >= unlockLevel_min &&
		    Singleton<LifeManager>.Instance.isFreeLife != 1 && 
		    Singleton<NetworkManager>.Instance.ad_life_available_cnt > 0 &&
		    !Singleton<AdManager>.Instance.IsAdBlocked() &&
		    Singleton<LifeManager>.Instance.life <= 0 &&
		    Singleton<AdManager>.Instance.IsAdLoaded()) {

			// With the frame-2 option on, regSinceAgo below the limit gives frame 1 and anything
			// at or above it gives frame 2; with the default of 28, a value of 10 picks frame 1
			// and 28 picks frame 2.
			if(GameGlobalData.useLifeShopFrame2) {

				if(regSinceAgo < regSinceAgo_max) {
					InitShopFrame1();	// init frame1
				} else {
					InitShopFrame2();	// init frame2
				}

			} else {
				InitShopFrame1();

			}
		} else {
			InitShopFrame0();
		}

		// A one-shot flag in dev builds forces frame 2 over the choice above, and is cleared so
		// the next open follows the normal rules.
		if(Singleton<Version_TP>.Instance.isDevVersion && GameGlobalData.isShowLifeRV) {
			GameGlobalData.isShowLifeRV = false;
			InitShopFrame2();
		}

		// Every entry with iid 1 overwrites the price, so the last match wins; the frame 0 and
		// frame 1 labels both show it.
		for(int i = 0; i < Singleton<NetworkManager>.Instance.lifeList.Count; i++){
			if(Singleton<NetworkManager>.Instance.lifeList[i].iid == 1){
				lifePrice = Singleton<NetworkManager>.Instance.lifeList[i].price;
				lifePriceText.text = lifePrice.ToString();
				lifePriceText1.text = lifePrice.ToString();
			}
		}

		// Without login the body asks the user to log in, a login event with value 0 is logged and
		// the present object appears; AskLifeButton logs value 1 when a login is actually started.
		if(!Singleton<FacebookManager>.Instance.isFBLogin){
			Singleton<LocaleManager>.Instance.SetString(AskText, strID_FBLogin); //본문
			
			Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Life_Store", 0);
			presentObj.SetActive(true);
		}else{
			Singleton<LocaleManager>.Instance.SetString(AskText, strID_ASK);
			presentObj.SetActive(false);
		}
	}

	/// <summary>
	/// Subscribed on each InitPopup and removed in Close, so a failed ad load can still react while
	/// the popup is open.
	/// </summary>
	void RegisterAdEvent() {
		Singleton<AdManager>.Instance.OnAdFailedToLoad += AdLoadFailed;
	}

	void UnregisterAdEvent() {
		Singleton<AdManager>.Instance.OnAdFailedToLoad -= AdLoadFailed;
	}

	/// <summary>
	/// A load failure matters here only when ads are blocked; then the shop closes and requeues
	/// itself behind the ad-blocked popup.
	/// </summary>
	void AdLoadFailed(AdFailedToLoadEventArgs args) {
		if (Singleton<AdManager>.Instance.IsAdBlocked()) {
			OnAdBlocked();
		}

	}

	/// <summary>
	/// Coin-buy layout: the buy button shows only at zero lives, the description switches to the
	/// expiry string while free life is on, and both ad frames are hidden.
	/// </summary>
	void InitShopFrame0() {
		if(Singleton<LifeManager>.Instance.life <= 0 )
			goButtonBuy.SetActive(true);
		else
			goButtonBuy.SetActive(false);

		if (Singleton<LifeManager>.Instance.isFreeLife == 1) {
			Singleton<LocaleManager>.Instance.SetString(timeDescritionText, "Popup_Description_Expire_Life_Shop"); //본문
		} else {
			Singleton<LocaleManager>.Instance.SetString(timeDescritionText, strID_NextLife); //본문
		}

		goShopFrame1.SetActive(false);
		goShopFrame2.SetActive(false);
	}

	/// <summary>
	/// Both ad frames log an IMPRESSION for R_LIFE_ADD_1 with the captured level; frame 2 also
	/// shows the current life count.
	/// </summary>
	void InitShopFrame1() {
		goButtonBuy.SetActive(false);
		goShopFrame1.SetActive(true);
		goShopFrame2.SetActive(false);

		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.IMPRESSION, level);
	}

	void InitShopFrame2() {
		goButtonBuy.SetActive(false);
		goShopFrame1.SetActive(false);
		goShopFrame2.SetActive(true);

		lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();

		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.IMPRESSION, level);
	}


	public void ShowPopup() {
		if(isTween)
			return;

		// Lowered while the shop is open and set back to 1 in TweenCompClose.
		Lobby.Instance.SetTopUIDepth(0);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP.LIFE_SHOP;
		Lobby.Instance.PopupBlocker.SetActive(true);
		
		isTween = true;

		Switch.SetActive(true);

		// Layout is chosen after Switch turns on and before the show tween starts, so the popup
		// animates in with its final frame.
		InitPopup();
		
		GetComponent<PopupTween>().ShowPopup(TweenComp);
	}

	public void TweenComp() {
		isTween = false;
	}

	public void Close() {
		if(isTween) {
			return;
		}

		// Queues the push-permission popup when there is no free life, no heart left and the push
		// manager still allows asking.
		AskLocalPushWhenNoLife();

		isTween = true;

		UnregisterAdEvent();

		GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	void AskLocalPushWhenNoLife() {
		if(Singleton<LifeManager>.Instance.isFreeLife == 0 && Singleton<LifeManager>.Instance.GetCurrentHeartCount() <= 0 && Singleton<IosPushManager>.Instance.CheckNoMoreHeartPushAsking()) {
			PopupSingleton<AskPushPopup>.Instance.popupType = AskPushPopup.Type.NO_MORE_LIFE;
			POPUP_DEFINE.Add((int)POPUP.IOS_ASK_PUSH);
		}
	}

	/// <summary>
	/// POPUP_STATE is cleared before the queue check, and the blocker goes down only when nothing
	/// else is queued.
	/// </summary>
	public void TweenCompClose(){
		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
		isTween = false;

		Switch.SetActive(false);

		Lobby.Instance.SetTopUIDepth(1);

		if(POPUP_DEFINE.IsEmpty())
			Lobby.Instance.PopupBlocker.SetActive(false);
	}

	/// <summary>
	/// Both buy buttons share BuyLife and both ad buttons share ShowAD; they differ only in where
	/// the earn effect starts.
	/// </summary>
	public void OnClickBuyLife_0() {

		effectStartPos = EarnPos_0;

		BuyLife();
	}

	public void OnClickBuyLife_1() {

		effectStartPos = EarnPos_1;
		
		BuyLife();
	}

	public void OnClickAdForLife_1() {
		effectStartPos = EarnPos_1_AD;

		ShowAD();
	}

	public void OnClickAdForLife_2() {
		effectStartPos = EarnPos_2_AD;
		
		ShowAD();
	}
	
	/// <summary>
	/// If ads are blocked, the shop closes with the blocked popup queued. If no ad is loaded,
	/// nothing happens. Otherwise it logs the start, subscribes the result handler and shows the
	/// ad.
	/// </summary>
	void ShowAD() {
		if(isTween) {
			return;
		}

		if(isShowAd) {
			return;
		}

		// 광고 차단 여부 체크
		if(Singleton<AdManager>.Instance.IsAdBlocked() == true) {	// 광고 차단 됨
			OnAdBlocked();

		} else if(Singleton<AdManager>.Instance.IsAdLoaded() == false) {	// 광고 못 불러옴

			
		} else {

			// app event
			Dictionary<string, string> evtParam = new Dictionary<string, string>();
			evtParam.Add("ca_scene", "Life Popup");
			Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", evtParam, true, true);

			// Subscribed just before ShowAd; RewardVideoResult removes itself first, so a later ad
			// result does not reach this popup again.
			Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
			Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.START, level);
			
			isShowAd = true;
			// 광고 리워드 실행
			Singleton<AdManager>.Instance.ShowAd();

			// StartCoroutine with a string looks the method up by name, so renaming TweenComple
			// breaks this call.
			StartCoroutine("TweenComple");
		}
	}

	/// <summary>
	/// Releases the isShowAd lock two seconds after the ad call, whether or not a result has
	/// arrived.
	/// </summary>
	IEnumerator TweenComple() {
		yield return new WaitForSeconds(2f);

		isShowAd = false;
	}

	/// <summary>
	/// On success it adds one life, queues LEVELINFO (only when a level is set) and GAMESTART,
	/// plays the heart effect from effectStartPos to the lobby heart, closes the shop and then
	/// reports to the server. On failure or cancel it only logs FAILED.
	/// </summary>
	void RewardVideoResult(bool result) {
		Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;

		if(result) {	// 광고 시청 성공
			// app event
			Dictionary<string, string> evtParam = new Dictionary<string, string>();
			evtParam.Add("ca_scene", "Life Popup");
			Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_completed", evtParam, true, true);

			PopupSingleton<AdRewardPopup>.Instance.reward = AdRewardPopup.RewardType.HEART;

			Singleton<LifeManager>.Instance.AddLife1();
			lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();

			// NowPlayLevel 0 skips LEVELINFO, so only GAMESTART is queued.
			if (GameGlobalData.NowPlayLevel != 0) {
				POPUP_DEFINE.Add((int)POPUP.LEVELINFO);
			}

			POPUP_DEFINE.Add((int)POPUP.GAMESTART);
			Debug.Log("cdlec" + isTween);

			// 하트증정 애니
			Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(
					Singleton<Lobby>.Instance.HeartPos, Goods.Type.HEART, 1,
					Singleton<LocalDataManager>.Instance.var.EarnHeartScaleLobby,
					effectStartPos.position, Singleton<Lobby>.Instance.HeartPos.position,
					Singleton<LocalDataManager>.Instance.var.EarnHeartShop.time, Singleton<LocalDataManager>.Instance.var.EarnAroundTime, Singleton<LocalDataManager>.Instance.var.EarnMoveToTime);

			Close();
			
			// The life is already granted locally before this call; only a failed report reacts,
			// queueing LIFE_SHOP and MESSAGE through OnReportToServerFail.
			Singleton<NetworkManager>.Instance.WatchingAdForLife(null, OnReportToServerFail);

		} else {		// 광고 시청 실패 or 중단
			Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.FAILED, level);

		}
	}

	/// <summary>
	/// Queues the shop first and the ad-blocked popup second, then closes.
	/// </summary>
	void OnAdBlocked() {
		POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
		POPUP_DEFINE.Add((int)POPUP.POPUP_AD_BLOCKED);

		Close();
	}

	void OnReportToServerSuccess() {
		if(GameGlobalData.NowPlayLevel != 0){
			POPUP_DEFINE.Add((int)POPUP.LEVELINFO);
		}

		POPUP_DEFINE.Add((int)POPUP.GAMESTART);
		Close();
	}

	void OnReportToServerFail() {
		POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
		POPUP_DEFINE.Add((int)POPUP.MESSAGE);
		Close();
	}

	/// <summary>
	/// Coins are checked before connectivity. With 50 coins against a price of 100, the shop
	/// closes, queues LIFE_SHOP then COIN_SHOP with the shop location set, and runs the
	/// starter-pack check. With no network, a message popup is queued. Otherwise the purchase
	/// request goes out and the popup stays open.
	/// </summary>
	void BuyLife(){
		if(isTween) {
			return;
		}

		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		
		if(Singleton<NetworkManager>.Instance.userInfo.coin < lifePrice){
			Close();
			POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
			GameGlobalData.CoinShopLocation = (int)STATISTICS.SHOP.LOCATION.LIFE_SHOP;
			POPUP_DEFINE.Add((int)POPUP.COIN_SHOP);

			// The starter-pack scene is INGAME_LIFE when LEVELINFO is already queued, and
			// MAIN_LIFE otherwise.
			if(!POPUP_DEFINE.IsContain((int)POPUP.LEVELINFO))
				Singleton<NetworkManager>.Instance.CheckStarterPack((int)STATISTICS.SHOP.SCENE.MAIN_LIFE);
			else
				Singleton<NetworkManager>.Instance.CheckStarterPack((int)STATISTICS.SHOP.SCENE.INGAME_LIFE);


		}else if(Application.internetReachability == NetworkReachability.NotReachable){
			Close();
			POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
			POPUP_DEFINE.Add((int)POPUP.MESSAGE);
		}else{
			Singleton<NetworkManager>.Instance.SendLifeBuy();
		}
	}
	
	/// <summary>
	/// Refreshes both life labels and returns to frame 0. It closes only when POPUP_DEFINE holds
	/// queued popups; otherwise the shop stays open showing the new count.
	/// </summary>
	public void OnPurchaseSuccessed(){
		lifeText.text = Singleton<LifeManager>.Instance.life.ToString();

		lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();

		InitShopFrame0();

		if(!POPUP_DEFINE.IsEmpty())
			Close();
	}

	/// <summary>
	/// Only a lost connection is handled; any other failure leaves the popup as it is.
	/// </summary>
	public void OnPurchaseFailed(){
		if(Application.internetReachability == NetworkReachability.NotReachable){
			Close();
			POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
			POPUP_DEFINE.Add((int)POPUP.MESSAGE);
		}
	}
	
	public void MessageButton(){
		if(isTween) {
			return;
		}

		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		
		// Close comes before the queue additions, so LIFE_SHOP sits ahead of MESSAGE_SHOP in
		// POPUP_DEFINE.
		Close();
		POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
		POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
	}
	
	/// <summary>
	/// When not logged in, it starts the login and keeps the shop open. When logged in, it closes
	/// and queues REQUEST_HEART after LIFE_SHOP. With no network, it queues a message instead.
	/// </summary>
	public void AskLifeButton(){
		if(isTween) {
			return;
		}

		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

		if(Application.internetReachability == NetworkReachability.NotReachable){
			Close();
			POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
			POPUP_DEFINE.Add((int)POPUP.MESSAGE);
		}else{
			if(!Singleton<FacebookManager>.Instance.isFBLogin){
				Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Life_Store", 1);
				Singleton<FacebookManager>.Instance.CallFBLogin(null);
			}else{	// 요청하기
				Close();
				POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
				POPUP_DEFINE.Add((int)POPUP.REQUEST_HEART);
			}
		}
	}
}
