// Stand-in for Google Mobile Ads (AdMob, GoogleMobileAds.Api): an ad loads at once, shows nothing and reports it was watched to the end (a test's own RewardBasedVideoAd.NoFillForTest() makes the next load find none); events run on the main loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public class AdFailedToLoadEventArgs : EventArgs { public string Message { get; set; } }
    public class AdErrorEventArgs : EventArgs { public string Message { get; set; } }
    public class Reward : EventArgs { public string Type { get; set; } public double Amount { get; set; } }
    public class InitializationStatus { }

    public static class MobileAds
    {
        /// <summary>
        /// Does nothing in this stub, unlike the Google Mobile Ads SDK, which starts the SDK here.
        /// </summary>
        public static void Initialize(string appId) { }
        public static void Initialize(Action<InitializationStatus> initCompleteAction)
        {
            if (initCompleteAction != null) EngineLoop.Post(() => initCompleteAction(new InitializationStatus()));
        }
    }

    public class AdRequest
    {
        public const string TestDeviceSimulator = "SIMULATOR";
        public List<string> TestDevices { get; } = new List<string>();
        public List<string> Keywords { get; } = new List<string>();
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();
        public bool? TagForChildDirectedTreatment { get; private set; }

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder AddTestDevice(string deviceId) { request.TestDevices.Add(deviceId); return this; }
            public Builder AddKeyword(string keyword) { request.Keywords.Add(keyword); return this; }
            public Builder AddExtra(string key, string value) { request.Extras[key] = value; return this; }
            public Builder TagForChildDirectedTreatment(bool tag) { request.TagForChildDirectedTreatment = tag; return this; }
            public AdRequest Build() { return request; }
        }
    }

    static class AdLog
    {
        public static void Shown(string kind, string unit) { ServiceLog.Write("ad", kind + " " + unit + " shown (watched to the end)"); }
    }

    /// <summary>The older rewarded video API: one shared instance.</summary>
    public class RewardBasedVideoAd
    {
        static RewardBasedVideoAd instance;
        bool loaded;
        string unit;

        public static RewardBasedVideoAd Instance => instance ?? (instance = new RewardBasedVideoAd());
        internal static void ResetState() { instance = null; noFillForTest = false; }
        static bool noFillForTest;

        /// <summary>TEST ONLY: the next load finds no ad (OnAdFailedToLoad). No game or host code calls this.</summary>
        public static void NoFillForTest() { noFillForTest = true; }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdStarted, OnAdClosed, OnAdLeavingApplication, OnAdCompleted;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<Reward> OnAdRewarded;

        /// <summary>
        /// The request is ignored. Unless NoFillForTest was called, the load succeeds on the next
        /// main-loop turn. The real SDK fetches an ad over the network and can fail to fill.
        /// </summary>
        public void LoadAd(AdRequest request, string adUnitId)
        {
            unit = adUnitId;
            if (noFillForTest)
            {
                noFillForTest = false;
                EngineLoop.Post(() => OnAdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" }));
                return;
            }
            EngineLoop.Post(() => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public bool IsLoaded() { return loaded; }
        public void SetUserId(string userId) { }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            // Nothing is shown here. Every event from opening to closing fires in one main-loop
            // turn, with a fixed reward of type "Reward" and amount 1. The SDK instead shows a
            // full-screen ad and takes the reward from the ad unit's settings.
            EngineLoop.Post(() =>
            {
                AdLog.Shown("rewarded video", unit);
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdStarted?.Invoke(this, EventArgs.Empty);
                OnAdCompleted?.Invoke(this, EventArgs.Empty);
                OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class RewardedAd
    {
        readonly string unit;
        bool loaded;

        public RewardedAd(string adUnitId) { unit = adUnitId; }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed;
        public event EventHandler<AdErrorEventArgs> OnAdFailedToLoad, OnAdFailedToShow;
        public event EventHandler<Reward> OnUserEarnedReward;

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            bool wasLoaded = loaded;
            loaded = false;
            EngineLoop.Post(() =>
            {
                if (!wasLoaded) { OnAdFailedToShow?.Invoke(this, new AdErrorEventArgs { Message = "The ad has not loaded." }); return; }
                AdLog.Shown("rewarded", unit);
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnUserEarnedReward?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public class InterstitialAd
    {
        readonly string unit;
        bool loaded;

        public InterstitialAd(string adUnitId) { unit = adUnitId; }

        public event EventHandler<EventArgs> OnAdLoaded, OnAdOpening, OnAdClosed, OnAdLeavingApplication;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        public void LoadAd(AdRequest request)
        {
            EngineLoop.Post(() => { loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        }

        public bool IsLoaded() { return loaded; }

        public void Show()
        {
            if (!loaded) return;
            loaded = false;
            EngineLoop.Post(() =>
            {
                AdLog.Shown("interstitial", unit);
                OnAdOpening?.Invoke(this, EventArgs.Empty);
                OnAdClosed?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Destroy() { loaded = false; }
    }
}
