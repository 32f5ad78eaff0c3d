using System;
using UnityEngine;

/// <summary>
/// Offered after the coin shop closes: watch a rewarded ad for free coins. A watched ad is reported
/// (coin_view_ad) and queues the ad reward popup; OnCloseHandler (the coin shop's caller) runs on close.
/// </summary>
public class CoinShopADPopup : PopupBase<CoinShopADPopup>
{
	public Action OnCloseHandler;

	private bool isShowAd;

	protected CoinShopADPopup() { }

	public override void ShowPopup()
	{
		isShowAd = false;
		Open(POPUP_DEFINE.COIN_SHOP_AD_POPUP, () =>
		{
			Action handler = OnCloseHandler;
			OnCloseHandler = null;
			if (handler != null)
				handler();
		});
		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.IMPRESSION, GameGlobalData.NowPlayLevel);
	}

	public void OnShowAdButtonClick()
	{
		if (isShowAd || isTween)
			return;
		if (Singleton<AdManager>.Instance.IsAdBlocked())
		{
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.AD_EXHAUSTED_POPUP);
			return;
		}
		isShowAd = true;
		Singleton<AdManager>.Instance.OnAdResult += RewardVideoResult;
		Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.START, GameGlobalData.NowPlayLevel);
		Singleton<AdManager>.Instance.ShowAd();
	}

	private void RewardVideoResult(bool result)
	{
		Singleton<AdManager>.Instance.OnAdResult -= RewardVideoResult;
		isShowAd = false;
		if (!result)
		{
			Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_COIN_ADD_1, GameConstant.ADActionType.FAILED, GameGlobalData.NowPlayLevel);
			return;
		}
		Singleton<LifeManager>.Instance.isCoinADWaiting = true;
		Singleton<LifeManager>.Instance.AdCoinLifeTick = GameUtils.ConvertToTimestamp(DateTime.UtcNow);
		PopupSingleton<AdRewardPopup>.Instance.reward = AdRewardPopup.RewardType.COIN;
		PopupSingleton<AdRewardPopup>.Instance.coinADLocation = AdRewardPopup.ADLocation.Popup;
		// As AdRewardPopup's own re-watch: the server's balance already holds the reward, which the reward
		// popup adds again as its coins land, so it is taken off until then.
		Singleton<NetworkManager>.Instance.WatchingAdForCOIN(() =>
		{
			Singleton<NetworkManager>.Instance.userInfo.coin -= GameGlobalData.ad_coin_reward;
			POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
		}, () => POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP));
		Close();
	}
}
