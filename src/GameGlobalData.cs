/*
 * Static fields hold the mutable state that scenes, popups and network replies read and overwrite,
 * living as long as the app domain. Item use is counted by AddItemUseHistory, read back by
 * GetItemUseCount, and turned into a coin total by CalcItemHistoryPrice, which also empties the
 * record. The nested classes keep grouped state: the popups queued ahead of the coin shop, a
 * weighted pick of the ad booster, the one-clear streak, and reactive copies of challenge values
 * that their UpdateValue methods fill from server replies.
 */
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

/// <summary>
/// Game-wide state shared by every scene: the scene in use, the level being played, option flags,
/// and the tuning values the server sends with game init (applied by GameDataManager by name).
/// </summary>
public static class GameGlobalData
{
    // Scene ids: 0 is the start scene (GameStart), then Login, Lobby and Ingame.
    public const int MAIN_SCENE = 1;
    public const int LOBBY_SCENE = 2;
    public const int INGAME_SCENE = 3;
    /// <summary>
    /// GameUtils.ShowPopupBlocker compares this with LOBBY_SCENE and INGAME_SCENE only; with the
    /// starting 0, MAIN_SCENE or any other value it touches neither blocker.
    /// </summary>
    public static int CURRENT_SCENE = 0;

    public const int GAME_PLAY = 1;
    /// <summary>
    /// Starts at 0, which is not GAME_PLAY; GAME_MODE likewise starts at 0, matching neither
    /// GAME_TILE nor GAME_COLLECT.
    /// </summary>
    public static int INGAME_STATE = 0;

    public const int GAME_TILE = 1;
    public const int GAME_COLLECT = 2;
    public static int GAME_MODE = 0;

    /// <summary>
    /// Seconds in a minute and an hour; e.g. 3700 seconds splits into 3700 / 3600 = 1 hour, (3700 %
    /// 3600) / 60 = 1 minute, and 40 seconds.
    /// </summary>
    public const int ONE_MIN_SECOND = 60;
    public const int ONE_HOUR_SECOND = 3600;

    public enum CrystalAccess { NONE, LOBBY, CHALLENGE, CONTEST, RETRY_FROM_FAIL, QUEST, ETC, RETRY_OPTION }
    public enum eProductType { NONE, COIN_PACK, COIN_PACK_SALE }
    public enum eSpecialPkgWhere { NONE, COIN_STORE }

    /// <summary>
    /// Holds "none" until SetCAUID stores the value passed in; SetCAUID does no checking, so null
    /// or empty is stored as given.
    /// </summary>
    public static string CAUID = "none";

    // Level play
    public static int NowPlayLevel = 0;
    public static int NowPlayTreasureLevel = 0;
    public static bool NowPlayLevelSuccess = false;
    public static bool isChallenge = false;
    public static bool isTreauseLevel = false;
    public static bool isTreasureMap = false;
    public static bool isClearLevel = false;
    public static bool isClearLevelTbox = false;
    public static bool isLastStageLevelClear = false;
    public static bool isLastStageLevelTboxClear = false;
    public static bool InGameLevelFail = false;
    public static bool isFinale = false;
    public static bool autoLevelStartPopup = false;
    public static int lastFailedLevel = -1;
    public static int lastFailedCount = 0;
    public static int lastPlayedStage = -1;
    public static int gameLevelMoveHandle = 0;
    public static int GameMaxLevel = 0;
    public static int GameMaxStage = 0;
    public static int VisibleMaxStage = 0;
    public static int showCrystalLevel = -1;
    public static int crystalMiniMapStage = -1;
    public static bool showCrystalEarn = false;
    public static CrystalAccess crystalAccess = CrystalAccess.NONE;
    public static List<CollectObject> collectList = new List<CollectObject>();
    /// <summary>
    /// Both take local DateTime.Now when the class's static fields are initialised, so they start
    /// out equal and only differ once some code reassigns one.
    /// </summary>
    public static DateTime GameStartTime = DateTime.Now;
    public static DateTime AppLaunchTime = DateTime.Now;
    public static HardLevelLoaderType hardLevelLoaderType = HardLevelLoaderType.NONE;
    public static int sessionClearCount = 0;
    public static int sessionFailCount = 0;
    public static int QuitIdx = 0;
    public static int teddyLeagueClearPoint = 0;

    // Start boosters and items
    public static bool UseStartItemRocket = false;
    public static bool UseStartItemUFO = false;
    public static bool UseStartItemTNT = false;
    public static bool is_use_item_buy = false;
    public static bool is_use_move_item = false;
    public static bool is_use_ufo_item = false;
    public static bool is_use_turtle_item = false;
    public static bool isUseInGameItem = false;
    public static int recommed_retry_count = 0;
    public static int startBoosterCount = 0;
    public static int startItemUseCount = 0;
    public static int move5ItemCount = 0;
    public static Dictionary<int, int> dicFailedBoosterID = new Dictionary<int, int>();
    public static AdRewardPopup.RewardType adRewardBooster = AdRewardPopup.RewardType.NONE;
    public static AdRewardTable adRewardTableForContinueFail = new AdRewardTable();
    /// <summary>
    /// Counts per key for the current level; AddItemUseHistory writes it, GetItemUseCount reads it
    /// and CalcItemHistoryPrice empties it. An ITEM_USE_HISTORY_TYPE value's ToString is its member
    /// name, so those names are exactly the keys historyItemIID can price.
    /// </summary>
    static Dictionary<string, int> itemUseHistory = new Dictionary<string, int>();

    // Options
    public static bool isBGM = true;
    public static bool isEffect = true;
    public static bool isHint = true;
    public static int lobbyBGMIDX = 0;

    // Shop and purchase
    public static FacebookManager.CoinPurchaseEventInfo coinPurchaseInfo;
    public static eProductType productType = eProductType.NONE;
    public static string productSpecific = string.Empty;
    public static string productID = string.Empty;
    public static int CoinShopLocation = 0;
    public static eSpecialPkgWhere specialPkgWhere = eSpecialPkgWhere.NONE;
    public static ShowBeforeCoinshop showBeforeCoinshop = new ShowBeforeCoinshop();
    public static bool isShowAllPackageItem = false;
    public static bool didClickMoreButton = false;
    public static bool isShowCoinSaleInfo = false;
    public static bool useLifeShopFrame2 = false;
    public static bool isShowLifeRV = false;

    // Network state
    public static bool updateExist = false;
    public static bool updateUserCanceled = false;
    public static bool isCompleteGachaNetwork = false;
    public static bool isSuccessGachaNetwork = false;
    public static bool isFirstSessionShowGachaPopup = true;
    public static bool isShowCostumeTutorial = false;
    public static bool isShowMessage = false;
    public static bool isRealServerCheat = false;
    public static bool UploadGDPR = false;
    public static Dorteria.GDPR.GDPR_STATUS uploadGDPR_Status;
    public static string gdprLocale = "en";
    public static string FBLoginAppEventString = "Share";
    public static NoticeInfo noticeInfo = new NoticeInfo();
    public static OneClearInfo oneClearInfo = new OneClearInfo();
    public static AwsChallengeInfo awsChallengeInfo = new AwsChallengeInfo();
    public static AwsChallengeRemain awsChallengeReamin = new AwsChallengeRemain();
    public static bool isAlreadyShowAwsChallengeInfo = false;
    public static bool NeedToRewardPopup = false;
    public static bool localpush4HourFlag = false;

    // Ads
    public static bool ShowQuitInterstitial = false;
    public static bool ShowCloseInterstitial = false;
    public static bool isShowInterStitial = false;
    public static int currentInterstitialPlayCount = 0;

    // Tuning values, overwritten by the server's game init
    public static int ad_coin_reward = 10;
    public static int AD_For_Coin_SinceAgo = 0;
    public static int AD_For_Coin_UnlockLV = 10;
    public static bool ad_failBoost_unlimit = false;
    public static int ad_interstitial_play_use = 0;
    public static int ad_interstitial_play_unlock = 10;
    public static int ad_interstitial_play_since = 7;
    public static int ad_interstitial_play_count_before = 3;
    public static int ad_interstitial_play_count_after = 2;
    public static int ad_interstitial_quit_use = 0;
    public static int ad_interstitial_quit_since = 7;
    public static int ad_interstitial_quit_unlock = 10;
    public static double ad_interstitial_country_sec = 60;
    public static List<string> listInterstitialExcludeCountryPlay = new List<string>();
    public static List<string> listInterstitialExcludeCountryQuit = new List<string>();
    public static int leagueStartLevel = 16;
    public static int challengeLevel = 30;
    public static int trophy_fx_skip_limit_level = 30;
    public static int start_item_use_level = 10;
    public static int start_item_use_buy_count = 3;
    public static int skip_lobby_level = 0;
    public static int share_function_coin_reward = 10;
    public static int useDefaultProfile = 0;
    public static int firstSessionLoginLevel = 0;
    public static int localpush_life = 1;
    public static int localpush_exit = 1;
    public static int localpush_league = 1;

    public static void SetCAUID(string caUID)
    {
        CAUID = caUID;
    }

    public static void SetHardLevelLoaderType(HardLevelLoaderType type)
    {
        hardLevelLoaderType = type;
    }

    // The history is kept per level and cleared by whoever reads it; the key is the type's name.
    public static void AddItemUseHistory(object type)
    {
        string key = type.ToString();
        // Reads the old count through GetItemUseCount, so the first use stores 1 and a second use
        // of ITEM_USE_HISTORY_TYPE.DART stores "DART" = 2. A null type throws at ToString.
        itemUseHistory[key] = GetItemUseCount(type) + 1;
    }

    public static int GetItemUseCount(object type)
    {
        int count;
        // A key never used gives 0 rather than throwing.
        return itemUseHistory.TryGetValue(type.ToString(), out count) ? count : 0;
    }

    /// <summary>
    /// Maps history keys to item iids for the price lookup; a key missing here, or an iid absent
    /// from NetworkManager's itemList, adds nothing to the total.
    /// </summary>
    static readonly Dictionary<string, int> historyItemIID = new Dictionary<string, int>
    {
        { "MOVE_PACK", 1 }, { "PUNCH_GUN", 2 }, { "SHOVEL", 3 }, { "DART", 4 }, { "NET_GUN", 5 }, { "SISSORS", 15 },
    };

    /// <summary>Coins the used items are worth at their single-bundle price.</summary>
    public static float CalcItemHistoryPrice()
    {
        float total = 0f;
        // Read once; if the list is null every entry is skipped and the result is 0, yet the
        // history is still cleared below.
        List<ItemList_Json> items = Singleton<NetworkManager>.Instance.itemList;
        foreach (KeyValuePair<string, int> history in itemUseHistory)
        {
            int iid;
            if (items == null || !historyItemIID.TryGetValue(history.Key, out iid)) continue;
            ItemList_Json item = items.Find(x => x.iid == iid);
            // Price per use times use count: "DART" used 2 times with a bundle_1_price of 30 adds
            // 60.
            if (item != null) total += item.bundle_1_price * history.Value;
        }
        // Clearing here means a second call without new uses returns 0, so the total is taken once
        // per record.
        itemUseHistory.Clear();
        return total;
    }

    /// <summary>Popups (the starter pack) shown once before the coin shop opens.</summary>
    public class ShowBeforeCoinshop
    {
        /// <summary>
        /// Kept in insertion order without duplicates, since SetBeforePopup skips a popup already
        /// listed.
        /// </summary>
        List<int> beforePopups = new List<int>();
        public bool IsBeforePopupsPushed { get; private set; }

        public void SetBeforePopup(int popup)
        {
            if (!beforePopups.Contains(popup)) beforePopups.Add(popup);
        }

        public bool IsBeforePopupExist()
        {
            return beforePopups.Count > 0;
        }

        // The coin shop was taken from the queue, so it goes back behind the popups pushed before it.
        public void PushBeforePopups()
        {
            // The coin shop goes in first and the list is walked backwards, so with AddFirst
            // putting each entry at the front, a list [A, B] ends as A, B, coin shop.
            POPUP_DEFINE.AddFirst(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
            for (int i = beforePopups.Count - 1; i >= 0; i--)
            {
                POPUP_DEFINE.AddFirst(beforePopups[i]);
            }
            // Stays true until ResetPushBeforePopupFlag, which also empties the list; calling
            // PushBeforePopups again before that pushes the same popups again.
            IsBeforePopupsPushed = true;
        }

        public void ResetPushBeforePopupFlag()
        {
            IsBeforePopupsPushed = false;
            beforePopups.Clear();
        }
    }

    public class NoticeInfo
    {
        public List<NoticeInfo_Json> listNoticeInfos = new List<NoticeInfo_Json>();
    }

    /// <summary>Weighted pick of the booster given for an ad after a failed level.</summary>
    public class AdRewardTable
    {
        /// <summary>
        /// boosters and weights pair up by index: the weight at i is the share of chance of the
        /// booster at i.
        /// </summary>
        public List<int> boosters = new List<int> { (int)AdRewardPopup.RewardType.BOOMERANG, (int)AdRewardPopup.RewardType.ROCKET, (int)AdRewardPopup.RewardType.TNT };
        public List<int> weights = new List<int> { 1, 1, 1 };

        public int GetRandomBooster()
        {
            int total = 0;
            // Both loops stop at the shorter list, so unpaired entries on either side are ignored.
            for (int i = 0; i < weights.Count && i < boosters.Count; i++) total += weights[i];
            // No positive total, e.g. empty lists or all-zero weights, returns -1 and no booster.
            if (total <= 0) return -1;
            // The integer Range excludes its upper bound, so pick lies in 0..total-1.
            int pick = UnityEngine.Random.Range(0, total);
            for (int i = 0; i < weights.Count && i < boosters.Count; i++)
            {
                // Subtracts each weight until pick falls inside one: with {1, 1, 1}, pick 2 passes
                // BOOMERANG (2 to 1) and ROCKET (1 to 0) and returns TNT; a zero weight is never
                // chosen.
                if (pick < weights[i]) return boosters[i];
                pick -= weights[i];
            }
            return -1;
        }
    }

    /// <summary>
    /// One-clear streak: every first-try clear of the player's top level raises the step (the
    /// hat) up to MAX_STEP; a failure there drops it to 0 and remembers the lost step for the
    /// hat-fall effect.
    /// </summary>
    public class OneClearInfo
    {
        public const int MAX_STEP = 3;
        /// <summary>
        /// A ReactiveProperty, so subscribers are told when the step is changed.
        /// </summary>
        public ReactiveProperty<int> step = new ReactiveProperty<int>(0);
        public StepUp stepUp = new StepUp();
        public bool IsAvailable = true;
        /// <summary>
        /// The step lost on the last failure, kept after step drops to 0; showHatFX marks that the
        /// fall effect is due.
        /// </summary>
        public int boosterFailedStep = 0;
        public bool showHatFX = false;

        public class StepUp
        {
            public bool showLobbyProfileStepUp = false;
        }

        public bool IsValidLevel()
        {
            UserInfo_Jons user = Singleton<NetworkManager>.Instance.userInfo;
            // True only outside treasure levels, with user info loaded, when the level being
            // played is the player's current game_level.
            return !isTreauseLevel && user != null && NowPlayLevel == user.game_level;
        }

        public void UpdateOnGameResult(bool isSuccess, int level)
        {
            UserInfo_Jons user = Singleton<NetworkManager>.Instance.userInfo;
            // Results for any level other than the player's game_level, or with no user info,
            // change nothing.
            if (user == null || level != user.game_level) return;
            if (isSuccess)
            {
                // At MAX_STEP a further clear keeps step at 3 and sets no step-up flag.
                if (step.Value < MAX_STEP)
                {
                    step.Value++;
                    stepUp.showLobbyProfileStepUp = true;
                }
                showHatFX = false;
            }
            else if (step.Value > 0)
            {
                // Failing from step 2 stores 2 here, asks for the hat-fall effect and resets step
                // to 0; failing at step 0 changes nothing.
                boosterFailedStep = step.Value;
                showHatFX = true;
                step.Value = 0;
            }
        }

        public void UpdateOnGameEnd(ref JsonOneClearResult result)
        {
            // A null reply leaves the local streak as it is.
            if (result == null) return;
            IsAvailable = result.is_available;
            // Compared before clamping, so a server step of 5 against a local 3 still raises the
            // flag while step becomes 3; a negative step becomes 0.
            if (result.step > step.Value) stepUp.showLobbyProfileStepUp = true;
            step.Value = Mathf.Clamp(result.step, 0, MAX_STEP);
        }
    }

    public class AwsChallengeInfo
    {
        public ReactiveProperty<int> remain_time = new ReactiveProperty<int>(0);
        public bool is_reward_level30;
        public bool is_reward_level100;
        public bool is_reward_treasurehunt;

        public void UpdateValue(ref ResultAmazonChallengeInfo info)
        {
            // UniRx's ReactiveProperty notifies subscribers only when the new remain_time differs
            // from the old one.
            remain_time.Value = info.remain_time;
            is_reward_level30 = info.is_reward_level30;
            is_reward_level100 = info.is_reward_level100;
            is_reward_treasurehunt = info.is_reward_treasurehunt;
        }
    }

    public class AwsChallengeRemain
    {
        public ReactiveProperty<int> level30_remain = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> level100_remain = new ReactiveProperty<int>(0);
        public ReactiveProperty<int> treasurehunt_remain = new ReactiveProperty<int>(0);

        public void UpdateValue(ref ResultAmazonProductRemainInfo info)
        {
            // Each remaining count goes to its own ReactiveProperty, so a view can subscribe to
            // one count alone.
            level30_remain.Value = info.level30_remain;
            level100_remain.Value = info.level100_remain;
            treasurehunt_remain.Value = info.treasurehunt_remain;
        }
    }
}
