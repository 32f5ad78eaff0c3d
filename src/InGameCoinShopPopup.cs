/*
 * Shows the coin shop popup, with a regular or time-limited sale list of five coin packs and an
 * optional rewarded-ad offer for free coins. ShowPopup registers the ad-failure listener, starts
 * store setup if needed and calls InitPopup, which picks the sale or default list from
 * NetworkManager data before the open tween plays. A buy button runs BuyCoin, which starts the
 * store purchase; the success callback sends the receipt to the game server, and that server's
 * reply either plays the coin earn effect or shows a failure popup. coinProductID and coinID carry
 * the chosen pack from BuyCoin into these later callbacks, while isTween and isShowAd block
 * re-entry during tweens and ad starts. Close, and the ad paths that call it, add follow-up popups
 * to POPUP_DEFINE before the close tween ends in TweenCompClose.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using UnityEngine.Purchasing;
using GoogleMobileAds.Api;

/// <summary>
/// Holds the five pack rows for the regular list and the sale list as separately wired UI fields,
/// addressed by cid 1 to 5.
/// </summary>
public class InGameCoinShopPopup : PopupSingleton<InGameCoinShopPopup>
{
	/// <summary>
	/// Root object, activated in ShowPopup and deactivated in TweenCompClose after the close tween.
	/// </summary>
	public GameObject Switch;
	public GameObject Main;

	// Real
	public GameObject[] includeHeartObject = new GameObject[4];
	/// <summary>
	/// Index 0 to 3 matches cid 2 to 5; the default list turns the standard variant on and the
	/// include-heart variant off for each listed pack.
	/// </summary>
	public GameObject[] standardObject = new GameObject[4];

	/// <summary>
	/// Coin counts for cid 1 to 5 in the regular list, filled from coinList entries.
	/// </summary>
	public Text coinText1;
	public Text coinText2;
	public Text coinText3;
	public Text coinText4;
	public Text coinText5;

	public Text coinText2_IncludeHeart;
	public Text coinText3_IncludeHeart;
	public Text coinText4_IncludeHeart;
	public Text coinText5_IncludeHeart;

	/// <summary>
	/// Localized store prices, taken from InAppManager by product id rather than from the server
	/// list.
	/// </summary>
	public Text coinPriceText1;
	public Text coinPriceText2;
	public Text coinPriceText3;
	public Text coinPriceText4;
	public Text coinPriceText5;

	/// <summary>
	/// Bonus percentage labels for cid 2 to 5; cid 1 has none, so its row gets no bonus text.
	/// </summary>
	public Text saleRateText2;
	public Text saleRateText3;
	public Text saleRateText4;
	public Text saleRateText5;

	/// <summary>
	/// Badges moved onto the row whose tag is 1 (popular) or 2 (vest); x stays at -300 and the y
	/// value picks the row.
	/// </summary>
	public RectTransform popularObject;
	public RectTransform vestObject;

	/// <summary>
	/// Shows GameGlobalData.ad_coin_reward when the free-coin ad row is offered.
	/// </summary>
	public Text adCoinNumText;

	/// <summary>
	/// True while an open or close tween runs; ShowPopup, Close and BuyCoin return early while it
	/// is set, and TweenComp, TweenCompClose and testpool clear it.
	/// </summary>
	private bool isTween = false;
	/// <summary>
	/// Kept from BuyCoin because the store and server callbacks are called later and report or look
	/// up the pack through these fields.
	/// </summary>
	private string coinProductID;
	private int coinID;

	// Free Ad
	public GameObject FreeCoinAdObj;
	public Text FreeCoinTime;
	/// <summary>
	/// Exactly one of these two is active, chosen by LifeManager.isCoinADWaiting in InitPopup.
	/// </summary>
	public GameObject GetAdBtnObj;
	public GameObject NoAdBtnObj;


	// Sale
	public GameObject DefaultObj;
	public GameObject SaleObj;

	// EarnEffectPos
	[Header("EarnEffect")]
	public Transform[] effectStartPos;


	/// <summary>
	/// Pre-sale coin counts (ori_coin) shown next to the sale amount in the sale list.
	/// </summary>
	public Text coinText1_Origin;
	public Text coinText2_Origin;
	public Text coinText3_Origin;
	public Text coinText4_Origin;
	public Text coinText5_Origin;

	public Text coinText1_Sale;
	public Text coinText2_Sale;
	public Text coinText3_Sale;
	public Text coinText4_Sale;
	public Text coinText5_Sale;

	/// <summary>
	/// Despite the name, these show the absolute bonus coin - ori_coin, not a percentage.
	/// </summary>
	public Text saleRateText1_Sale;
	public Text saleRateText2_Sale;
	public Text saleRateText3_Sale;
	public Text saleRateText4_Sale;
	public Text saleRateText5_Sale;

	public Text coinPriceText1_Sale;
	public Text coinPriceText2_Sale;
	public Text coinPriceText3_Sale;
	public Text coinPriceText4_Sale;
	public Text coinPriceText5_Sale;

	/// <summary>
	/// Sale-list badges, placed like the regular ones but at x -310.
	/// </summary>
	public RectTransform popularObject_Sale;
	public RectTransform vestObject_Sale;

	/// <summary>
	/// Filled in ShowPopup from coinSaleInfo.content_value with a trailing "%".
	/// </summary>
	public Text SaleRateText;

	/// <summary>
	/// Passed to the open and close analytics events, and cleared in Close so a later open does not
	/// reuse it.
	/// </summary>
	private Dictionary<string, object> appEventPayload;
	/// <summary>
	/// Set when an ad starts and cleared by testpool three seconds later; it blocks repeat ad
	/// clicks and purchases in that window.
	/// </summary>
	private bool isShowAd = false;

	/// <summary>
	/// A null argument is ignored, so any earlier payload stays until Close clears it.
	/// </summary>
	public void setAppEventPayload(Dictionary<string, object> p)
	{
		if (p != null)
		{
			appEventPayload = p;
		}
	}

	protected InGameCoinShopPopup() { }

	// Ad Event
	private void AdLoadFailed(AdFailedToLoadEventArgs args)
	{
		if (Singleton<AdManager>.Instance.IsAdBlocked())
		{
			OnAdBlocked();
		}
	}

	private void OnReportToServerSuccess()
	{
		POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_POPUP);
		POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
		Close();
	}

	/// <summary>
	/// Failure callback of WatchingAdForCOIN; adds the coin shop and the network error popup to
	/// POPUP_DEFINE, in that order, and then closes.
	/// </summary>
	private void OnReportToServerFail()
	{
		POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_POPUP);
		POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
		Close();
	}

	/// <summary>
	/// Adds the coin shop and the ad-exhausted popup to POPUP_DEFINE, in that order, before
	/// closing.
	/// </summary>
	private void OnAdBlocked()
	{
		POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_POPUP);
		POPUP_DEFINE.Add(POPUP_DEFINE.AD_EXHAUSTED_POPUP);
		Close();
	}

	/// <summary>
	/// Called from ShowPopup and paired with UnregisterAdEvent in Close, so load failures are
	/// handled only while the shop is open.
	/// </summary>
	private void RegisterAdEvent()
	{
		Singleton<AdManager>.Instance.OnAdFailedToLoad += AdLoadFailed;
	}

	private void UnregisterAdEvent()
	{
		Singleton<AdManager>.Instance.OnAdFailedToLoad -= AdLoadFailed;
	}

	/// <summary>
	/// A blocked ad shows the exhausted path; a loaded ad is played; if the ad is neither blocked
	/// nor loaded, the click does nothing.
	/// </summary>
	public void OnShowAdButtonClick()
	{
		if (isShowAd)
			return;

		if (Singleton<AdManager>.Instance.IsAdBlocked())
		{
			OnAdBlocked();
		}
		else if (Singleton<AdManager>.Instance.IsAdLoaded())
		{
			// Subscribes before ShowAd so the result cannot arrive unheard; RewardVideoResult
			// removes itself on its first call.
			Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
			Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.START, GameGlobalData.NowPlayLevel);
			Singleton<AdManager>.Instance.ShowAd();

			var adeventData = new Dictionary<string, string>();
			adeventData.Add("ca_scene", "Coin Shop");
			Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", adeventData, true, true);

			// Guards against double taps until testpool clears the flag.
			isShowAd = true;
			StartCoroutine("testpool");
		}
	}

	/// <summary>
	/// Three seconds after an ad starts, clears both isShowAd and isTween, whatever the ad result
	/// is.
	/// </summary>
	IEnumerator testpool()
	{
		yield return new WaitForSeconds(3f);
		isShowAd = false;
		isTween = false;
	}

	/// <summary>
	/// Handles the rewarded ad outcome; only a completed view grants coins and closes the shop.
	/// </summary>
	private void RewardVideoResult(bool result)
	{
		Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;

		Debug.Log("[TP_AD] RewardVideoResult ingame " + result);

		if (result)
		{
			// Marks the coin ad as used and stamps the time; InitPopup and TweenCompClose read
			// isCoinADWaiting to hide the ad button and skip the ad offer popup.
			Singleton<LifeManager>.Instance.isCoinADWaiting = true;
			Singleton<LifeManager>.Instance.AdCoinLifeTick = GameUtils.ConvertToTimestamp(DateTime.UtcNow);
			PopupSingleton<AdRewardPopup>.Instance.reward = AdRewardPopup.RewardType.COIN;
			PopupSingleton<AdRewardPopup>.Instance.coinADLocation = AdRewardPopup.ADLocation.Store;
			// Only a failure callback is passed, so the reward popup is added right away without
			// waiting for the server to confirm.
			Singleton<NetworkManager>.Instance.WatchingAdForCOIN(null, OnReportToServerFail);

			var adeventData = new Dictionary<string, string>();
			adeventData.Add("ca_scene", "Coin Shop");
			Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_completed", adeventData, true, true);

			POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_POPUP);
			POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
			Close();
		}
		else
		    Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.FAILED, GameGlobalData.NowPlayLevel);
	}

	/// <summary>
	/// Every check must pass: ads not blocked, no past payment, remaining ad count above zero,
	/// registration older than the threshold, and level above the unlock level. With an unlock
	/// level of 10, level 10 fails and level 11 passes.
	/// </summary>
	private bool IsADAvailable()
	{
		if (Singleton<AdManager>.Instance.IsAdBlocked()) return false;

		if (Singleton<NetworkManager>.Instance.userInfo.pay_count != 0) return false;

		if (Singleton<NetworkManager>.Instance.ad_coin_available_cnt <= 0) return false;

		if (Singleton<NetworkManager>.Instance.userInfo.reg_since_ago <= GameGlobalData.AD_For_Coin_SinceAgo) return false;

		if (Singleton<NetworkManager>.Instance.userInfo.game_level <= GameGlobalData.AD_For_Coin_UnlockLV) return false;

		return true;
	}

	/// <summary>
	/// Sets up the ad row, then fills the rows from the server lists; it runs on every open, so the
	/// content reflects the latest NetworkManager data.
	/// </summary>
	public void InitPopup()
	{
		if (IsADAvailable())
		{
			FreeCoinAdObj.SetActive(true);

			adCoinNumText.text = GameGlobalData.ad_coin_reward.ToString();

			GetAdBtnObj.SetActive(!Singleton<LifeManager>.Instance.isCoinADWaiting);
			NoAdBtnObj.SetActive(Singleton<LifeManager>.Instance.isCoinADWaiting);

			// The impression is logged only when the watch button is actually offered.
			if (!Singleton<LifeManager>.Instance.isCoinADWaiting)
				Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.IMPRESSION, GameGlobalData.NowPlayLevel);
		}
		else
		{
			FreeCoinAdObj.SetActive(false);
		}

		// The sale list is used only if sale info exists and remain_time is above zero; a
		// remain_time of 0 or less falls back to the default list.
		if (Singleton<NetworkManager>.Instance.coinSaleInfo != null)
		{
            if (Singleton<NetworkManager>.Instance.coinSaleInfo.remain_time > 0)
            {
				SetSaleList();
			}
			else
            {
				SetDefaultList();
			}
		}
		else
        {
			SetDefaultList();
		}
	}

	/// <summary>
	/// Walks coinList and fills the row whose cid matches; cids outside 1 to 5 are ignored, and a
	/// row with no entry keeps whatever it showed before. If several entries share a tag, the last
	/// one sets the badge position.
	/// </summary>
	private void SetDefaultList()
	{
		DefaultObj.SetActive(true);
		SaleObj.SetActive(false);

		for (int i = 0; i < Singleton<NetworkManager>.Instance.coinList.Count; i++)
		{
			// The cid 1 row has no standard or include-heart variant and no bonus label.
			if (Singleton<NetworkManager>.Instance.coinList[i].cid == 1)
			{
				coinText1.text = Singleton<NetworkManager>.Instance.coinList[i].coin.ToString();
				coinPriceText1.text = Singleton<InAppManager>.Instance.GetProductMoneyString("hs_coin_60");

				if (Singleton<NetworkManager>.Instance.coinList[i].tag == 1)
				{
					popularObject.anchoredPosition = new Vector2(-300, 267);
				}
				else if (Singleton<NetworkManager>.Instance.coinList[i].tag == 2)
				{
					vestObject.anchoredPosition = new Vector2(-300, 267);
				}

			}
			else if (Singleton<NetworkManager>.Instance.coinList[i].cid == 2)
			{
				// standardObject and includeHeartObject are indexed as cid - 2, so cid 2 uses
				// index 0.
				standardObject[0].SetActive(true);
				includeHeartObject[0].SetActive(false);
				coinText2.text = Singleton<NetworkManager>.Instance.coinList[i].coin.ToString();
				coinPriceText2.text = Singleton<InAppManager>.Instance.GetProductMoneyString("hs_coin_110");

				if (Singleton<NetworkManager>.Instance.coinList[i].tag == 1)
				{
					popularObject.anchoredPosition = new Vector2(-300, 169);
				}
				else if (Singleton<NetworkManager>.Instance.coinList[i].tag == 2)
				{
					vestObject.anchoredPosition = new Vector2(-300, 169);
				}

				// For example, a sale_rate of 20 gives "+20%".
				saleRateText2.text = "+" + Singleton<NetworkManager>.Instance.coinList[i].sale_rate.ToString() + "%";

			}
			else if (Singleton<NetworkManager>.Instance.coinList[i].cid == 3)
			{
				standardObject[1].SetActive(true);
				includeHeartObject[1].SetActive(false);
				coinText3.text = Singleton<NetworkManager>.Instance.coinList[i].coin.ToString();
				coinPriceText3.text = Singleton<InAppManager>.Instance.GetProductMoneyString("hs_coin_230");
				if (Singleton<NetworkManager>.Instance.coinList[i].tag == 1)
				{
					popularObject.anchoredPosition = new Vector2(-300, 73);
				}
				else if (Singleton<NetworkManager>.Instance.coinList[i].tag == 2)
				{
					vestObject.anchoredPosition = new Vector2(-300, 73);
				}

				saleRateText3.text = "+" + Singleton<NetworkManager>.Instance.coinList[i].sale_rate.ToString() + "%";

			}
			else if (Singleton<NetworkManager>.Instance.coinList[i].cid == 4)
			{
				standardObject[2].SetActive(true);
				includeHeartObject[2].SetActive(false);
				coinText4.text = Singleton<NetworkManager>.Instance.coinList[i].coin.ToString();
				coinPriceText4.text = Singleton<InAppManager>.Instance.GetProductMoneyString("hs_coin_500");
				if (Singleton<NetworkManager>.Instance.coinList[i].tag == 1)
				{
					popularObject.anchoredPosition = new Vector2(-300, -54);
				}
				else if (Singleton<NetworkManager>.Instance.coinList[i].tag == 2)
				{
					vestObject.anchoredPosition = new Vector2(-300, -54);
				}

				saleRateText4.text = "+" + Singleton<NetworkManager>.Instance.coinList[i].sale_rate.ToString() + "%";

			}
			else if (Singleton<NetworkManager>.Instance.coinList[i].cid == 5)
			{
				standardObject[3].SetActive(true);
				includeHeartObject[3].SetActive(false);
				coinText5.text = Singleton<NetworkManager>.Instance.coinList[i].coin.ToString();
				coinPriceText5.text = Singleton<InAppManager>.Instance.GetProductMoneyString("hs_coin_1100");

				if (Singleton<NetworkManager>.Instance.coinList[i].tag == 1)
				{
					popularObject.anchoredPosition = new Vector2(-300, -230);
				}
				else if (Singleton<NetworkManager>.Instance.coinList[i].tag == 2)
				{
					vestObject.anchoredPosition = new Vector2(-300, -230);
				}

				saleRateText5.text = "+" + Singleton<NetworkManager>.Instance.coinList[i].sale_rate.ToString() + "%";
			}
		}
	}


	/// <summary>
	/// Indexed by the position i in coinSaleList, not by cid, so each array needs as many elements
	/// as the list and element i belongs to the i-th entry.
	/// </summary>
	public GameObject[] SaleLineObj;
	public GameObject[] Origin;
	public GameObject[] SaleLabelObj;

	int prevCoin = 0;
	/// <summary>
	/// Fills the sale rows from coinSaleList, falling back to the default list when that list is
	/// null.
	/// </summary>
	private void SetSaleList()
	{
		if (Singleton<NetworkManager>.Instance.coinSaleList == null)
		{
			SetDefaultList();
			return;
		}

		DefaultObj.SetActive(false);
		SaleObj.SetActive(true);

		for (int i = 0; i < Singleton<NetworkManager>.Instance.coinSaleList.Count; i++)
		{
			if (Singleton<NetworkManager>.Instance.coinSaleList[i].cid == 1)
			{
				coinText1_Sale.text = Singleton<NetworkManager>.Instance.coinSaleList[i].coin.ToString();
				coinText1_Origin.text = Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin.ToString();
				coinPriceText1_Sale.text = Singleton<InAppManager>.Instance.GetProductMoneyString("tp_coin_60_sale");

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 1)
				{
					popularObject_Sale.anchoredPosition = new Vector2(-310, 232);
				}
				else if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 2)
				{
					vestObject_Sale.anchoredPosition = new Vector2(-310, 232);
				}

				// Shows the extra coins from the sale; for example, coin 70 and ori_coin 60 give
				// "+10".
				saleRateText1_Sale.text = "+" + (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin).ToString();

				// With no bonus, the original amount, strike line and sale label are hidden, and
				// the coin text moves from x -21 to x -99 into the freed space; otherwise they are
				// shown again, since the popup is reused.
				if(Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin == 0)
                {
					Origin[i].SetActive(false);
					SaleLineObj[i].SetActive(false);
					SaleLabelObj[i].SetActive(false);
					coinText1_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-99, 286);
                }
                else
                {
					Origin[i].SetActive(true);
					SaleLineObj[i].SetActive(true);
					SaleLabelObj[i].SetActive(true);
					coinText1_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-21, 286);
				}

			}
			else if (Singleton<NetworkManager>.Instance.coinSaleList[i].cid == 2)
			{
				coinText2_Sale.text = Singleton<NetworkManager>.Instance.coinSaleList[i].coin.ToString();
				coinText2_Origin.text = Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin.ToString();
				coinPriceText2_Sale.text = Singleton<InAppManager>.Instance.GetProductMoneyString("tp_coin_110_sale");

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 1)
				{
					popularObject_Sale.anchoredPosition = new Vector2(-310, 158);
				}
				else if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 2)
				{
					vestObject_Sale.anchoredPosition = new Vector2(-310, 158);
				}

				saleRateText2_Sale.text = "+" + (Singleton<NetworkManager>.Instance.coinSaleList[i].coin- Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin).ToString();

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin == 0)
				{
					Origin[i].SetActive(false);
					SaleLineObj[i].SetActive(false);
					SaleLabelObj[i].SetActive(false);
					coinText2_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-99, 189);
				}
				else
				{
					Origin[i].SetActive(true);
					SaleLineObj[i].SetActive(true);
					SaleLabelObj[i].SetActive(true);
					coinText2_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-21, 189);
				}
			}
			else if (Singleton<NetworkManager>.Instance.coinSaleList[i].cid == 3)
			{
				coinText3_Sale.text = Singleton<NetworkManager>.Instance.coinSaleList[i].coin.ToString();
				coinText3_Origin.text = Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin.ToString();
				coinPriceText3_Sale.text = Singleton<InAppManager>.Instance.GetProductMoneyString("tp_coin_230_sale");
				if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 1)
				{
					popularObject_Sale.anchoredPosition = new Vector2(-310, 55);
				}
				else if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 2)
				{
					vestObject_Sale.anchoredPosition = new Vector2(-310, 55);
				}

				saleRateText3_Sale.text = "+" + (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin).ToString();

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin == 0)
				{
					Origin[i].SetActive(false);
					SaleLineObj[i].SetActive(false);
					SaleLabelObj[i].SetActive(false);
					coinText3_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-99, 90);
				}
				else
				{
					Origin[i].SetActive(true);
					SaleLineObj[i].SetActive(true);
					SaleLabelObj[i].SetActive(true);
					coinText3_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-21, 90);
				}
			}
			else if (Singleton<NetworkManager>.Instance.coinSaleList[i].cid == 4)
			{
				coinText4_Sale.text = Singleton<NetworkManager>.Instance.coinSaleList[i].coin.ToString();
				coinText4_Origin.text = Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin.ToString();
				coinPriceText4_Sale.text = Singleton<InAppManager>.Instance.GetProductMoneyString("tp_coin_500_sale");
				if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 1)
				{
					popularObject_Sale.anchoredPosition = new Vector2(-310, -65);
				}
				else if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 2)
				{
					vestObject_Sale.anchoredPosition = new Vector2(-310, -65);
				}

				saleRateText4_Sale.text = "+" + (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin).ToString();

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin == 0)
				{
					Origin[i].SetActive(false);
					SaleLineObj[i].SetActive(false);
					SaleLabelObj[i].SetActive(false);
					coinText4_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-99, -41);
				}
				else
				{
					Origin[i].SetActive(true);
					SaleLineObj[i].SetActive(true);
					SaleLabelObj[i].SetActive(true);
					coinText4_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-21, -41);
				}
			}
			else if (Singleton<NetworkManager>.Instance.coinSaleList[i].cid == 5)
			{
				coinText5_Sale.text = Singleton<NetworkManager>.Instance.coinSaleList[i].coin.ToString();
				coinText5_Origin.text = Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin.ToString();
				coinPriceText5_Sale.text = Singleton<InAppManager>.Instance.GetProductMoneyString("tp_coin_1100_sale");

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 1)
				{
					popularObject_Sale.anchoredPosition = new Vector2(-310, -230);
				}
				else if (Singleton<NetworkManager>.Instance.coinSaleList[i].tag == 2)
				{
					vestObject_Sale.anchoredPosition = new Vector2(-310, -230);
				}

				saleRateText5_Sale.text = "+" + (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin).ToString();

				if (Singleton<NetworkManager>.Instance.coinSaleList[i].coin - Singleton<NetworkManager>.Instance.coinSaleList[i].ori_coin == 0)
				{
					Origin[i].SetActive(false);
					SaleLineObj[i].SetActive(false);
					SaleLabelObj[i].SetActive(false);
					coinText5_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-99, -205);
				}
				else
				{
					Origin[i].SetActive(true);
					SaleLineObj[i].SetActive(true);
					SaleLabelObj[i].SetActive(true);
					coinText5_Sale.GetComponent<RectTransform>().anchoredPosition = new Vector2(-21, -205);
				}
			}
		}
	}

	/// <summary>
	/// Opens the shop unless a tween is already running; the scene decides which blocker, top UI
	/// and event name are used.
	/// </summary>
	public void ShowPopup()
	{
		if (isTween)
			return;

		if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
		{
			Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
			Singleton<Lobby>.Instance.SetTopUIDepth(0);
			Singleton<AppEventManager>.Instance.LogFirebaseEvent("OPEN_COIN_SHOP", appEventPayload, true);
		}
		else
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
			Singleton<GameManager>.Instance.CoinUI.SetActive(true);
			Singleton<AppEventManager>.Instance.LogFirebaseEvent("OPEN_COIN_SHOP_INGAME", appEventPayload, true);
		}

		// Marks the coin shop as the current popup until TweenCompClose resets it to POPUP_NONE.
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.COIN_SHOP_POPUP;

		if (Singleton<NetworkManager>.Instance.coinSaleInfo != null)
			SaleRateText.text = Singleton<NetworkManager>.Instance.coinSaleInfo.content_value + "%";

		RegisterAdEvent();

		// Tries store setup again only while online, because InitPopup right after reads product
		// prices from InAppManager.
		if (!Singleton<InAppManager>.Instance.IsReady)
		{
			if (Application.internetReachability != NetworkReachability.NotReachable)
			{
				Singleton<InAppManager>.Instance.InitIAP();
			}
		}

		InitPopup();

		// Set before the tween starts; TweenComp clears it when the open animation finishes.
		isTween = true;

		Switch.SetActive(true);
		this.GetComponent<PopupTween>().ShowPopup(TweenComp);
	}
	public void TweenComp()
	{
		isTween = false;
	}

	/// <summary>
	/// Ignored while a tween runs. In both scenes it logs the in-game close event name, and it
	/// clears the payload only after logging it.
	/// </summary>
	public void Close()
	{
		if (isTween)
			return;

		UnregisterAdEvent();

		isTween = true;

		this.GetComponent<PopupTween>().ClosePopup(TweenCompClose);
		Singleton<AppEventManager>.Instance.LogFirebaseEvent("CLOSE_COIN_SHOP_INGAME", appEventPayload, true);
		this.appEventPayload = null;
	}

	/// <summary>
	/// Runs after the close tween; it resets the popup state, may add the ad offer, and hides the
	/// blocker only when POPUP_DEFINE has nothing queued.
	/// </summary>
	public void TweenCompClose()
	{
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

		isTween = false;
		Switch.SetActive(false);

		// A shop closed while the free-coin ad is still available and unused gets the separate ad
		// offer popup added.
		if (IsADAvailable() && !Singleton<LifeManager>.Instance.isCoinADWaiting)
		{
			POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_AD_POPUP);
		}

		if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
		{
			// Popups added before Close (reward, error, exhausted or the ad offer) keep
			// POPUP_DEFINE non-empty, so the blocker stays up for them.
			if (POPUP_DEFINE.IsEmpty())
			{
				Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
			}
			Singleton<Lobby>.Instance.SetTopUIDepth(1);
		}
		else
		{
			Singleton<GameManager>.Instance.CoinUI.SetActive(false);
			if (POPUP_DEFINE.IsEmpty())
			{
				Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Each button maps a cid to its store product id; the _Sale variants use the sale product ids
	/// and the sale success path.
	/// </summary>
	public void Buy1Button()
	{
		BuyCoin(1, "hs_coin_60");
	}

	public void Buy2Button()
	{
		BuyCoin(2, "hs_coin_110");
	}

	public void Buy3Button()
	{
		BuyCoin(3, "hs_coin_230");
	}

	public void Buy4Button()
	{
		BuyCoin(4, "hs_coin_500");
	}

	public void Buy5Button()
	{
		BuyCoin(5, "hs_coin_1100");
	}

	public void Buy1Button_Sale()
	{
		BuyCoin(1, "tp_coin_60_sale", true);
	}

	public void Buy2Button_Sale()
	{
		BuyCoin(2, "tp_coin_110_sale", true);
	}

	public void Buy3Button_Sale()
	{
		BuyCoin(3, "tp_coin_230_sale", true);
	}

	public void Buy4Button_Sale()
	{
		BuyCoin(4, "tp_coin_500_sale", true);
	}

	public void Buy5Button_Sale()
	{
		BuyCoin(5, "tp_coin_1100_sale", true);
	}

	/// <summary>
	/// Clears the previous info first, so a cid missing from coinList leaves it null and the later
	/// step updates skip it. It always looks the pack up in coinList, even for a sale purchase.
	/// </summary>
	private void SetPurchaseCoinInfo(int cid, bool isSale)
    {
		GameGlobalData.coinPurchaseInfo = null;

		CoinList_Json info = Singleton<NetworkManager>.Instance.coinList.Find(item => item.cid == cid);

		if (info == null)
			return;

		// price is read in hundredths; 1050 gives 10.5 and "#.##" prints "10.5", while 500 prints
		// "5".
		string coinPrice = ((float)info.price * 0.01).ToString("#.##");
		GameGlobalData.coinPurchaseInfo = new FacebookManager.CoinPurchaseEventInfo(info.coin, coinPrice, cid, GameConstant.PURCHASE_COIN_USER_CLICK, isSale);

	}

	/// <summary>
	/// Ignored during a tween or an ad start. It stores the pack for the callbacks, records the
	/// analytics info, shows the loading overlay and starts the store purchase with the success
	/// callback that matches isSale.
	/// </summary>
	private void BuyCoin(int _coinID, string _productID, bool isSale = false)
	{
		if (isTween || isShowAd)
			return;

		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

		coinProductID = _productID;
		coinID = _coinID;

		GameGlobalData.productID = coinProductID;

		SetPurchaseCoinInfo(coinID, isSale);

		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);

		if(!isSale)
			Singleton<InAppManager>.Instance.PurchaseItem(_productID, OnCoinIAPSuccessed, OnCoinIAPFailed);
		else
			Singleton<InAppManager>.Instance.PurchaseItem(_productID, OnSaleCoinIAPSuccessed, OnCoinIAPFailed);
	}

	/// <summary>
	/// A store success for a sale pack sends the receipt with SendBuyCoinSale; unlike the regular
	/// path, it updates neither the purchase report nor purchaseStep.
	/// </summary>
	private void OnSaleCoinIAPSuccessed(PurchaseEventArgs e)
	{
		GameGlobalData.productType = GameGlobalData.eProductType.COIN_PACK_SALE;
		GameGlobalData.productSpecific = coinProductID;
		Singleton<NetworkManager>.Instance.SendBuyCoinSale(e, coinProductID, coinID, OnSendBuyCoinSuccess, OnSendBuyCoinFail);
	}

	private void OnCoinIAPSuccessed(PurchaseEventArgs e)
	{
		GameGlobalData.productType = GameGlobalData.eProductType.COIN_PACK;
		GameGlobalData.productSpecific = coinProductID;

		// Keeps only the highest cid bought: if 2 is stored, buying 4 stores 4, and buying 1 later
		// leaves 4.
		if (coinID > Singleton<LocalDataManager>.Instance.GetPurchaseReportCoin())
		{
			Singleton<LocalDataManager>.Instance.SetPurchaseReportCoin(coinID);
		}

		if (GameGlobalData.coinPurchaseInfo != null)
			GameGlobalData.coinPurchaseInfo.purchaseStep = GameConstant.PURCHASE_COIN_STORE_SUCCESS;

		Singleton<NetworkManager>.Instance.SendBuyCoin(e, coinProductID, coinID, OnSendBuyCoinSuccess, OnSendBuyCoinFail);
	}

	/// <summary>
	/// Store-side failure: hides the loading overlay, reports the reason, marks the analytics step
	/// as failed and shows the IAP failure popup.
	/// </summary>
	private void OnCoinIAPFailed(Product item, PurchaseFailureReason r)
	{
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

		Singleton<FacebookManager>.Instance.SendAppEventIAPFail(r.ToString());

		SendCoinPurchaseFailEvent();

		PopupSingleton<IAPFailPopup>.Instance.ShowPopup(IAPFailPopup.FailType.IAP);
	}

	/// <summary>
	/// Called after the game server accepts the receipt; it closes the analytics record and plays a
	/// coin flight sized to the pack.
	/// </summary>
	private void OnSendBuyCoinSuccess()
	{
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

		if (GameGlobalData.coinPurchaseInfo != null)
		{
			GameGlobalData.coinPurchaseInfo.purchaseStep = GameConstant.PURCHASE_COIN_PURCHASE_SUCCESS;
			GameGlobalData.productType = GameGlobalData.eProductType.COIN_PACK;
			GameGlobalData.productSpecific = coinProductID;
			GameGlobalData.coinPurchaseInfo = null;
		}

		// The effect count scales with the coins: 10 or fewer coins give 1 item, fewer than 500
		// give coin / 10 (230 gives 23), and 500 or more give coin / 15 (600 gives 40).
		if (1 <= coinID && coinID <= 5)
		{
			CoinList_Json info = Singleton<NetworkManager>.Instance.coinList.Find(item => item.cid == coinID);
			if (info == null)
				return;

			int itemCount = 1;

			if (info.coin <= 10)
				itemCount = 1;
			else if (info.coin < 500)
				itemCount = info.coin / 10;
			else
				itemCount = info.coin / 15;

			float totalEmissionTime = Singleton<GoodsEarnManager>.Instance.GetTotalEmissionTime(itemCount);

			if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
			{
				// Coins fly from the bought row's start point to the scene's coin counter, with
				// scale and timing taken from LocalDataManager settings.
				Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(Singleton<Lobby>.Instance.CoinPos, Goods.Type.COIN, itemCount, Singleton<LocalDataManager>.Instance.var.EarnCoinScaleLobby, effectStartPos[(coinID - 1)].position,
				Singleton<Lobby>.Instance.CoinPos.position, totalEmissionTime,
				Singleton<LocalDataManager>.Instance.var.EarnAroundTime, Singleton<LocalDataManager>.Instance.var.EarnMoveToTime);
			}
			else
			{
				Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(Singleton<GameManager>.Instance.CoinPos, Goods.Type.COIN, itemCount, Singleton<LocalDataManager>.Instance.var.EarnCoinScaleInGame, effectStartPos[(coinID - 1)].position,
				Singleton<GameManager>.Instance.CoinPos.position, totalEmissionTime,
				Singleton<LocalDataManager>.Instance.var.EarnAroundTime, Singleton<LocalDataManager>.Instance.var.EarnMoveToTime);

			}
		}
	}

	/// <summary>
	/// Server-side failure after a store success; it shows the IAP failure popup with the
	/// GameServer type instead of IAP.
	/// </summary>
	private void OnSendBuyCoinFail()
	{
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

		SendCoinPurchaseFailEvent();

		PopupSingleton<IAPFailPopup>.Instance.ShowPopup(IAPFailPopup.FailType.GameServer);
	}

	/// <summary>
	/// Marks the record as failed and clears it, so a repeated call finds null and does nothing.
	/// </summary>
	private void SendCoinPurchaseFailEvent()
	{
		if (GameGlobalData.coinPurchaseInfo != null)
		{
			GameGlobalData.coinPurchaseInfo.purchaseStep = GameConstant.PURCHASE_COIN_PURCHASE_FAIL;
			GameGlobalData.productType = GameGlobalData.eProductType.COIN_PACK;
			GameGlobalData.productSpecific = coinProductID;

			GameGlobalData.coinPurchaseInfo = null;
		}
	}
}
