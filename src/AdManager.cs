/*
 * Wraps the AdMob rewarded video and the interstitial ad. InitAdMobMediation runs only once: it
 * hooks the handlers onto the rewarded singleton and requests the first ad of each kind. For a
 * rewarded ad, ShowAd clears the reward flag, HandleRewarded sets it, and on close the flag is
 * passed to OnAdResult and the next ad is requested. Each interstitial close rebuilds and reloads
 * the interstitial, then runs the callback stored by ShowInterstitial once. A failed rewarded load
 * sets isAdBlocked until a later load succeeds.
 */
using System;
using GoogleMobileAds.Api;
using UnityEngine;

/// <summary>
/// 보상형 동영상과 전면 광고 (AdMob). 보상형은 다 보면 OnAdResult(true), 실패하거나 중간에 닫으면 false.
/// </summary>
public class AdManager : Singleton<AdManager>
{
	private const string REWARDED_AD_UNIT = "rewarded_video";
	private const string INTERSTITIAL_AD_UNIT = "interstitial";

	public Action<bool> OnAdResult;
	public Action<EventArgs> OnAdLoaded;
	public Action<AdFailedToLoadEventArgs> OnAdFailedToLoad;

	private RewardBasedVideoAd rewardBasedVideo;
	private InterstitialAd interstitial;
	private bool isInitialized = false;
	private bool isRewarded = false;
	// 마지막 로드가 실패했으면 (광고 소진) 막힌 상태
	private bool isAdBlocked = false;
	private Action onInterstitialClosed;

	public void InitAdMobMediation()
	{
		if (isInitialized)
			return;
		// The flag is set before any SDK call, so even a call that throws is never repeated.
		isInitialized = true;

		MobileAds.Initialize(status => { });

		// The handlers are added only here, behind the guard, so each event is subscribed once.
		rewardBasedVideo = RewardBasedVideoAd.Instance;
		rewardBasedVideo.OnAdLoaded += HandleRewardedLoaded;
		rewardBasedVideo.OnAdFailedToLoad += HandleRewardedFailedToLoad;
		rewardBasedVideo.OnAdRewarded += HandleRewarded;
		rewardBasedVideo.OnAdClosed += HandleRewardedClosed;
		RequestRewardBasedVideo();

		RequestInterstitial();
	}

	public void RequestRewardBasedVideo()
	{
		// Before initialization there is no ad object, so the request is silently dropped.
		if (rewardBasedVideo == null)
			return;
		rewardBasedVideo.LoadAd(new AdRequest.Builder().Build(), REWARDED_AD_UNIT);
	}

	private void RequestInterstitial()
	{
		// Each load uses a new InterstitialAd, and the previous one is destroyed first.
		if (interstitial != null)
			interstitial.Destroy();
		interstitial = new InterstitialAd(INTERSTITIAL_AD_UNIT);
		interstitial.OnAdClosed += HandleInterstitialClosed;
		interstitial.LoadAd(new AdRequest.Builder().Build());
	}

	public bool IsAdBlocked()
	{
		return isAdBlocked;
	}

	public bool IsAdLoaded()
	{
		return rewardBasedVideo != null && rewardBasedVideo.IsLoaded();
	}

	public bool IsRewardedAdsAvailable()
	{
		// isAdBlocked reflects the last rewarded load result and is cleared by
		// HandleRewardedLoaded.
		return !isAdBlocked && IsAdLoaded();
	}

	/// <summary>준비된 보상형 광고가 없으면 바로 실패를 알린다</summary>
	public void ShowAd()
	{
		if (!IsAdLoaded())
		{
			// Subscribers get false right away, with no ad shown.
			if (OnAdResult != null) OnAdResult(false);
			return;
		}
		// This reset keeps a reward from an earlier ad from counting for this one.
		isRewarded = false;
		rewardBasedVideo.Show();
	}

	public bool IsInterstitialReady()
	{
		return interstitial != null && interstitial.IsLoaded();
	}

	/// <summary>광고가 닫히면(또는 준비가 안 됐으면 바로) onClosed</summary>
	public void ShowInterstitial(string sceneDesc, Action onClosed)
	{
		Debug.Log("[TP_AD] interstitial " + sceneDesc);
		if (!IsInterstitialReady())
		{
			if (onClosed != null) onClosed();
			return;
		}
		// Only one callback is held, so a second call before the close replaces the first.
		onInterstitialClosed = onClosed;
		interstitial.Show();
	}

	private void HandleRewardedLoaded(object sender, EventArgs args)
	{
		isAdBlocked = false;
		if (OnAdLoaded != null) OnAdLoaded(args);
	}

	private void HandleRewardedFailedToLoad(object sender, AdFailedToLoadEventArgs args)
	{
		isAdBlocked = true;
		if (OnAdFailedToLoad != null) OnAdFailedToLoad(args);
	}

	private void HandleRewarded(object sender, Reward reward)
	{
		isRewarded = true;
	}

	private void HandleRewardedClosed(object sender, EventArgs args)
	{
		// The result is read and cleared before OnAdResult runs, so a subscriber that shows
		// another ad starts from false.
		bool result = isRewarded;
		isRewarded = false;
		// 다음 광고를 미리 받아 둔다
		RequestRewardBasedVideo();
		if (OnAdResult != null) OnAdResult(result);
	}

	private void HandleInterstitialClosed(object sender, EventArgs args)
	{
		// The callback is cleared before it runs, so one close fires it at most once.
		Action callback = onInterstitialClosed;
		onInterstitialClosed = null;
		RequestInterstitial();
		if (callback != null) callback();
	}
}
