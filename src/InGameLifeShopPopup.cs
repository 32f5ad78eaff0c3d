/*
 * Shows the life shop popup, where a player can buy a life with coins, watch a rewarded ad for
 * one, ask friends for lives or open messages. ShowPopup marks the popup state, turns on the
 * blocker and calls InitPopup, which picks one of three frames. While Switch is active, Update
 * redraws the life count, the timer and the infinite-life display every frame. Most actions close
 * the popup and queue the next popups through POPUP_DEFINE, and TweenCompClose clears the state
 * once the close tween ends. The isTween flag makes every handler ignore input while a tween runs.
 */
using DG.Tweening;
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InGameLifeShopPopup : PopupSingleton<InGameLifeShopPopup>
{
	/// <summary>
	/// Root object of the popup; Update refreshes the display only while it is active.
	/// </summary>
	public GameObject Switch;

	public GameObject Main;

	[HideInInspector]
	public bool isTween;

	public Text AskText;

	public Text messageCountText;

	public GameObject presentObj;

	/// <summary>
	/// Coin price taken from the lifeList entry with iid 1 in InitPopup; it stays 0 if no such
	/// entry exists, and BuyLife compares the user's coins to it.
	/// </summary>
	private int lifePrice;

	[Header("Frame Default")]
	public GameObject goButtonBuy;

	public Text lifeText;

	public Text lifeTimeText;

	public Text lifePriceText;

	public Text timeDescritionText;

	public GameObject infiniteLifeObj;

	[Header("Frame 1")]
	public GameObject goShopFrame1;

	public Text lifePriceText1;

	[Header("Frame 2")]
	public GameObject goShopFrame2;

	public Text lifeCountFrame2;

	[Header("EarnEffect")]
	public Transform EarnPos_0;

	public Transform EarnPos_1;

	public Transform EarnPos_1_AD;

	public Transform EarnPos_2_AD;

	private Transform effectStartPos;

	private int level;

	[Header("STRING_ID")]
	[SerializeField]
	private string strID_ASK;

	[SerializeField]
	private string strID_FBLogin;

	[SerializeField]
	private string strID_NextLife;

	/// <summary>
	/// Set when an ad starts and cleared two seconds later by TweenComple, so a second tap in that
	/// window does nothing.
	/// </summary>
	private bool isShowAd;

	protected InGameLifeShopPopup()
	{
	}

	/// <summary>
	/// A player who is not logged in to Facebook always sees a message count of 0. With free life
	/// (isFreeLife 1), the infinite-life object replaces the count and the buy button is hidden.
	/// Otherwise the count is shown and the buy button is hidden once life is above 0; only
	/// InitShopFrame0 shows that button again. The activeSelf checks keep SetActive from being
	/// called every frame.
	/// </summary>
	private void Update()
	{
		if (Switch.activeSelf)
		{
			if (Singleton<NetworkManager>.Instance.messageList != null)
			{
				messageCountText.text = Singleton<NetworkManager>.Instance.messageList.Count.ToString();
				if (!Singleton<FacebookManager>.Instance.isFBLogin)
				{
					messageCountText.text = "0";
				}
			}
			if (Singleton<LifeManager>.Instance.isFreeLife == 1)
			{
				if (lifeText.gameObject.activeSelf)
				{
					lifeText.gameObject.SetActive(value: false);
				}
				if (!infiniteLifeObj.activeSelf)
				{
					infiniteLifeObj.SetActive(value: true);
				}
				if (goButtonBuy.activeSelf)
				{
					goButtonBuy.SetActive(value: false);
				}
			}
			else
			{
				if (!lifeText.gameObject.activeSelf)
				{
					lifeText.gameObject.SetActive(value: true);
				}
				if (infiniteLifeObj.activeSelf)
				{
					infiniteLifeObj.SetActive(value: false);
				}
				lifeText.text = Singleton<LifeManager>.Instance.life.ToString();
				if (Singleton<LifeManager>.Instance.life > 0 && goButtonBuy.activeSelf)
				{
					goButtonBuy.SetActive(value: false);
				}
			}
			lifeTimeText.text = Singleton<LifeManager>.Instance.RefreshLifeTime();
		}
	}

	/// <summary>
	/// Ad frames are offered only when the player has never paid, has reached unlock_level, has no
	/// free life, has ads left, is not ad-blocked and has no life. For example, with
	/// useLifeShopFrame2 set and reg_since_ago 28, a regSinceAgo of 10 gives frame 1 and a value of
	/// 28 or more gives frame 2. In every other case frame 0 is used.
	/// </summary>
	private void InitPopup()
	{
		Singleton<LocaleManager>.Instance.UpdateFont(lifeTimeText);
		// Subscribed here and unsubscribed in Close, so a load failure is handled only while the
		// popup is open.
		RegisterAdEvent();
		bool hasPurchased = Singleton<NetworkManager>.Instance.userInfo.pay_count > 0;
		int regSinceAgo = Singleton<LocalDataManager>.Instance.GetRegSinceAgo();
		// These defaults apply when adList is null or holds no LIFE_ADD entry.
		int regSinceAgo_max = 28;
		int unlockLevel_min = 1;
		if (Singleton<NetworkManager>.Instance.adList != null)
		{
			ADList_Json aDList_Json = Singleton<NetworkManager>.Instance.adList.Find((ADList_Json Item) => Item.ad_type == (int)GameConstant.ConfigType.LIFE_ADD);
			if (aDList_Json != null)
			{
				regSinceAgo_max = aDList_Json.reg_since_ago;
				unlockLevel_min = aDList_Json.unlock_level;
			}
		}
		if (!hasPurchased && Singleton<NetworkManager>.Instance.userInfo != null && Singleton<NetworkManager>.Instance.userInfo.game_level >= unlockLevel_min && Singleton<LifeManager>.Instance.isFreeLife != 1 && Singleton<NetworkManager>.Instance.ad_life_available_cnt > 0 && !Singleton<AdManager>.Instance.IsAdBlocked() && Singleton<LifeManager>.Instance.life <= 0)
		{
			if (GameGlobalData.useLifeShopFrame2)
			{
				if (regSinceAgo < regSinceAgo_max)
				{
					InitShopFrame1();
				}
				else
				{
					InitShopFrame2();
				}
			}
			else
			{
				InitShopFrame1();
			}
		}
		else
		{
			InitShopFrame0();
		}
		// If several entries have iid 1, the last one sets the price.
		for (int i = 0; i < Singleton<NetworkManager>.Instance.lifeList.Count; i++)
		{
			if (Singleton<NetworkManager>.Instance.lifeList[i].iid == 1)
			{
				lifePrice = Singleton<NetworkManager>.Instance.lifeList[i].price;
				lifePriceText.text = lifePrice.ToString();
				lifePriceText1.text = lifePrice.ToString();
			}
		}
		// A player who is not logged in is asked to log in, the login event is logged with 0
		// (AskLifeButton uses 1), and the present object is shown.
		if (!Singleton<FacebookManager>.Instance.isFBLogin)
		{
			Singleton<LocaleManager>.Instance.SetString(AskText, strID_FBLogin);
			Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Life_Store", 0);
			presentObj.SetActive(value: true);
		}
		else
		{
			Singleton<LocaleManager>.Instance.SetString(AskText, strID_ASK);
			presentObj.SetActive(value: false);
		}
	}

	private void RegisterAdEvent()
	{
		Singleton<AdManager>.Instance.OnAdFailedToLoad += AdLoadFailed;
	}

	private void UnregisterAdEvent()
	{
		Singleton<AdManager>.Instance.OnAdFailedToLoad -= AdLoadFailed;
	}

	/// <summary>
	/// The buy button appears only when life is 0 or below. The description shows expiry text
	/// during free life and next-life text otherwise, and both ad frames are hidden.
	/// </summary>
	private void InitShopFrame0()
	{
		if (Singleton<LifeManager>.Instance.life <= 0)
		{
			goButtonBuy.SetActive(value: true);
		}
		else
		{
			goButtonBuy.SetActive(value: false);
		}
		if (Singleton<LifeManager>.Instance.isFreeLife == 1)
		{
			Singleton<LocaleManager>.Instance.SetString(timeDescritionText, "Popup_Description_Expire_Life_Shop");
		}
		else
		{
			Singleton<LocaleManager>.Instance.SetString(timeDescritionText, strID_NextLife);
		}
		goShopFrame1.SetActive(value: false);
		goShopFrame2.SetActive(value: false);
	}

	private void InitShopFrame1()
	{
		goShopFrame1.SetActive(value: true);
		goShopFrame2.SetActive(value: false);
		goButtonBuy.SetActive(value: false);
		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.IMPRESSION, level);
	}

	/// <summary>
	/// Frame 2 shows the current life count, which RewardVideoResult updates after a reward.
	/// </summary>
	private void InitShopFrame2()
	{
		goShopFrame1.SetActive(value: false);
		goShopFrame2.SetActive(value: true);
		goButtonBuy.SetActive(value: false);
		lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();
		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.IMPRESSION, level);
	}

	public void ShowPopup()
	{
		if (!isTween)
		{
			POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP;
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: true);
			isTween = true;
			Switch.SetActive(value: true);
			// InitPopup runs after Switch is turned on and before the show tween, so the chosen
			// frame is set before the popup appears.
			InitPopup();
			GetComponent<PopupTween>().ShowPopup(TweenComp);
		}
	}

	public void TweenComp()
	{
		isTween = false;
	}

	/// <summary>
	/// Unregisters the ad-failure handler so a closed popup no longer reacts to load failures.
	/// </summary>
	public void Close()
	{
		if (!isTween)
		{
			AskLocalPushWhenNoLife();
			isTween = true;
			UnregisterAdEvent();
			GetComponent<PopupTween>().ClosePopup(TweenCompClose);
		}
	}

	/// <summary>
	/// Queues the push-permission popup only when the player has no hearts left and the push
	/// manager still allows asking.
	/// </summary>
	private void AskLocalPushWhenNoLife()
	{
		if (Singleton<LifeManager>.Instance.GetCurrentHeartCount() <= 0 && Singleton<IosPushManager>.Instance.CheckNoMoreHeartPushAsking())
		{
			PopupSingleton<AskPushPopup>.Instance.popupType = AskPushPopup.Type.NO_MORE_LIFE;
			POPUP_DEFINE.Add(POPUP_DEFINE.ASK_PUSH_POPUP);
		}
	}

	public void TweenCompClose()
	{
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
		isTween = false;
		Switch.SetActive(value: false);
		// The blocker stays on when other popups are queued so the next one opens behind it.
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(value: false);
		}
	}

	/// <summary>
	/// Each click handler records its effect start point before starting a purchase or an ad.
	/// </summary>
	public void OnClickBuyLife_0()
	{
		effectStartPos = EarnPos_0;
		BuyLife();
	}

	public void OnClickBuyLife_1()
	{
		effectStartPos = EarnPos_1;
		BuyLife();
	}

	public void OnClickAdForLife_1()
	{
		effectStartPos = EarnPos_1_AD;
		ShowAD();
	}

	public void OnClickAdForLife_2()
	{
		effectStartPos = EarnPos_2_AD;
		ShowAD();
	}

	/// <summary>
	/// Does nothing during a tween or within two seconds of the last ad start. When ads are
	/// blocked, OnAdBlocked runs. When an ad is loaded, it is shown. When neither is true, nothing
	/// happens.
	/// </summary>
	private void ShowAD()
	{
		if (!isTween && !isShowAd)
		{
			if (Singleton<AdManager>.Instance.IsAdBlocked())
			{
				OnAdBlocked();
			}
			else if (Singleton<AdManager>.Instance.IsAdLoaded())
			{
				// Subscribed before ShowAd so the result is not missed; RewardVideoResult
				// unsubscribes itself, so each ad gives one callback.
				Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
				Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.START, level);
				isShowAd = true;
				Singleton<AdManager>.Instance.ShowAd();
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add("ca_scene", "Life Popup");
				Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", dictionary, true, true);
				StartCoroutine("TweenComple");
			}
		}
	}

	private IEnumerator TweenComple()
	{
		yield return new WaitForSeconds(2f);
		isShowAd = false;
	}

	/// <summary>
	/// On success, the life is added locally, the frame 2 count is updated and the watch is
	/// reported to the server. A successful report queues the reward popup, and a failed one
	/// reopens the shop with a network error. A failed ad only logs a FAILED statistic.
	/// </summary>
	private void RewardVideoResult(bool result)
	{
		Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;
		if (result)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add("ca_scene", "Life Popup");
			Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_completed", dictionary, true, true);
			PopupSingleton<AdRewardPopup>.Instance.reward = AdRewardPopup.RewardType.HEART;
			Singleton<LifeManager>.Instance.AddLife1();
			lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();
			Singleton<NetworkManager>.Instance.WatchingAdForLife(OnReportToServerSuccess, OnReportToServerFail);
		}
		else
		{
			Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_LIFE_ADD_1, GameConstant.ADActionType.FAILED, level);
		}
	}

	/// <summary>
	/// Reacts only when the load failure happened because ads are now blocked.
	/// </summary>
	private void AdLoadFailed(AdFailedToLoadEventArgs args)
	{
		if (Singleton<AdManager>.Instance.IsAdBlocked())
		{
			OnAdBlocked();
		}
	}

	/// <summary>
	/// Queues the shop again and then the ads-exhausted popup, and closes this one.
	/// </summary>
	private void OnAdBlocked()
	{
		POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
		POPUP_DEFINE.Add(POPUP_DEFINE.AD_EXHAUSTED_POPUP);
		Close();
	}

	private void OnReportToServerSuccess()
	{
		// The level info popup is queued ahead of the reward popup only when a level is being
		// played.
		if (GameGlobalData.NowPlayLevel != 0)
		{
			POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
		}
		POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
		Close();
	}

	private void OnReportToServerFail()
	{
		POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
		POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
		Close();
	}

	/// <summary>
	/// Offline, the popup closes and is queued again behind a connection-lost popup. With too few
	/// coins (for example 50 coins against a price of 100), it is queued behind the coin shop. The
	/// starter-pack scene is MAIN_LIFE unless level info or game start is already queued, in which
	/// case it is INGAME_LIFE. Otherwise the buy request is sent, and nothing changes locally here.
	/// </summary>
	private void BuyLife()
	{
		if (!isTween)
		{
			AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Close();
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
			}
			else if (Singleton<NetworkManager>.Instance.userInfo.coin < lifePrice)
			{
				Close();
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
				GameGlobalData.CoinShopLocation = STATISTICS.SHOP.LOCATION.LIFE_SHOP;
				POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
				if (!POPUP_DEFINE.IsContain(POPUP_DEFINE.LEVEL_INFO_POPUP) && !POPUP_DEFINE.IsContain((int)POPUP.GAMESTART))
				{
					Singleton<NetworkManager>.Instance.CheckStarterPack(STATISTICS.SHOP.SCENE.MAIN_LIFE);
				}
				else
				{
					Singleton<NetworkManager>.Instance.CheckStarterPack(STATISTICS.SHOP.SCENE.INGAME_LIFE);
				}
			}
			else
			{
				Singleton<NetworkManager>.Instance.SendLifeBuy();
			}
		}
	}

	/// <summary>
	/// InitShopFrame0 rechecks the buy button against the new life count. The popup closes only
	/// when other popups are queued, and a queued game start is swapped for level info. With an
	/// empty queue the popup stays open.
	/// </summary>
	public void OnPurchaseSuccessed()
	{
		lifeText.text = Singleton<LifeManager>.Instance.life.ToString();
		lifeCountFrame2.text = Singleton<LifeManager>.Instance.life.ToString();
		InitShopFrame0();
		if (!POPUP_DEFINE.IsEmpty())
		{
			if (POPUP_DEFINE.IsContain((int)POPUP.GAMESTART))
			{
				POPUP_DEFINE.Remove((int)POPUP.GAMESTART);
				POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
			}
			Close();
		}
	}

	/// <summary>
	/// Only the offline case is handled; other failures leave the popup open.
	/// </summary>
	public void OnPurchaseFailed()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
		}
	}

	public void MessageButton()
	{
		if (!isTween)
		{
			AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_MESSAGE_POPUP);
		}
	}

	/// <summary>
	/// Offline, a connection-lost popup is queued. When the player is not logged in, Facebook login
	/// starts and the popup stays open. Otherwise the popup closes and the ask-life popup is queued
	/// behind it.
	/// </summary>
	public void AskLifeButton()
	{
		if (!isTween)
		{
			AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				Close();
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
			}
			else if (!Singleton<FacebookManager>.Instance.isFBLogin)
			{
				Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Life_Store", 1);
				Singleton<FacebookManager>.Instance.CallFBLogin(null);
			}
			else
			{
				Close();
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
				POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_ASK_LIFE_POPUP);
			}
		}
	}
}
