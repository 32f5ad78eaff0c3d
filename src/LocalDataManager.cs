/*
 * Settings and counters are read and written through four small PlayerPrefs helpers: an int and a
 * string read with defaults, a double parsed from stored text, and an increment. Most accessors
 * just build a key and call one helper. Per-level histories build keys from a prefix, the level
 * and an index, and are deleted per level by prefix.
 */
using System;
using UnityEngine;

/// <summary>
/// Values kept on the device between sessions (PlayerPrefs), plus the tuning values of the earn
/// effects in <see cref="var"/>.
/// </summary>
public class LocalDataManager : Singleton<LocalDataManager>
{
    /// <summary>
    /// Pairs a count with a time; the constructor lets the TuningVar defaults be written inline.
    /// </summary>
    [Serializable]
    public class EarnSetting
    {
        public int count;
        public float time;
        public EarnSetting(int count, float time) { this.count = count; this.time = time; }
    }

    /// <summary>Tuning of the goods earn effects (scales, times, speeds).</summary>
    [Serializable]
    public class TuningVar
    {
        /// <summary>
        /// The time grows by 0.3 per entry: count 1 gets 0.3, count 5 gets 0.6 and count 10 gets
        /// 0.9.
        /// </summary>
        public EarnSetting[] ItemShop = { new EarnSetting(1, 0.3f), new EarnSetting(5, 0.6f), new EarnSetting(10, 0.9f) };
        public EarnSetting EarnHeartShop = new EarnSetting(1, 0.3f);
        public int[] EarnMedalLimitsClear = { 10, 30, 60, 100 };
        public float EarnMoveToTime = 0.6f;
        public float EarnAroundTime = 0.3f;
        public float EarnAroundRadius = 80f;
        public float EarnCoinScaleLobby = 1f;
        public float EarnCoinScaleInGame = 1f;
        public float EarnHeartScaleLobby = 1f;
        public float ItemShopScaleLobby = 1f;
        public float ItemShopScaleInGame = 1f;
        public float ItemShopMoveSpeed = 1f;
        public float EarnCoinAlpha = 0.5f;
        public float EarnHeartAlpha = 0.5f;
        public float EarnMedalAlpha = 0.5f;
    }

    /// <summary>
    /// Being a public serializable field on a Unity component, values set on the scene object
    /// replace these field initializers.
    /// </summary>
    public TuningVar var = new TuningVar();

    protected LocalDataManager() { }

    /// <summary>
    /// PlayerPrefs.GetInt returns def only when the key is missing, so a stored 0 still reads as 0.
    /// </summary>
    static int I(string key, int def = 0) { return PlayerPrefs.GetInt(key, def); }
    static void SetI(string key, int value) { PlayerPrefs.SetInt(key, value); }
    static string S(string key, string def = "")
    {
        // An empty stored string counts as missing, so writing "" through SetS puts the key back
        // to its default.
        string value = PlayerPrefs.GetString(key);
        return string.IsNullOrEmpty(value) ? def : value;
    }
    static void SetS(string key, string value) { PlayerPrefs.SetString(key, value); }
    static double D(string key, double def)
    {
        double value;
        // The value is kept as text; a missing key or text that does not parse as a number gives
        // def, e.g. "abc" yields the GameConstant timeout.
        return double.TryParse(S(key), out value) ? value : def;
    }
    /// <summary>
    /// A missing key counts from 0, so the first call stores 1.
    /// </summary>
    static void Inc(string key) { SetI(key, I(key) + 1); }

    public string GetCAUID() { return S("CAUID", "none"); }
    public void SetCAUID(string caUID) { SetS("CAUID", caUID); }
    public string GetCountryCode() { return S("CountryCode"); }
    public void SetCountryCode(string code) { SetS("CountryCode", code); }

    /// <summary>
    /// The -1 default tells a missing key apart from a stored 0; GetFirstTitleShow reads missing or
    /// negative values as 0.
    /// </summary>
    public bool HasFirstTitleShow() { return I("FirstTitleShow", -1) != -1; }
    public int GetFirstTitleShow() { return Math.Max(0, I("FirstTitleShow")); }
    public void SetFirstTitleShow(int value) { SetI("FirstTitleShow", value); }
    public int GetFirstPlayData() { return I("FirstPlay"); }
    public void SetFirstPlayData() { SetI("FirstPlay", 1); }
    public void SetFirstInstallTime(string time) { SetS("FirstInstallTime", time); }
    /// <summary>
    /// Stored as the decimal text of DateTime.ToBinary, not as a readable date, so a reader needs
    /// DateTime.FromBinary on the parsed long.
    /// </summary>
    public void SetLastSessionTime() { SetS("LastSessionTime", DateTime.Now.ToBinary().ToString()); }

    /// <summary>Whole days since the first install, 0 when unknown.</summary>
    public int GetRegSinceAgo()
    {
        DateTime installed;
        // Unparsable or missing install text gives 0.
        if (!DateTime.TryParse(S("FirstInstallTime"), out installed)) return 0;
        // Days are truncated: an install 2.9 days ago gives 2, and an install time in the future
        // is clamped to 0.
        return Math.Max(0, (int)(DateTime.Now - installed).TotalDays);
    }

    // 0 means on for sound, effect and hint.
    public int GetBgmData() { return I("Bgm"); }
    public void SetBgmData(int value) { SetI("Bgm", value); }
    public int GetEffectData() { return I("Effect"); }
    public void SetEffectData(int value) { SetI("Effect", value); }
    public int GetHintData() { return I("Hint"); }
    public void SetHintData(int value) { SetI("Hint", value); }

    public double GetConnectionTimeout() { return D("ConnectionTimeout", GameConstant.NETWORK_DEFAULT_CONNECTION_TIMEOUT); }
    public double GetTimeout() { return D("Timeout", GameConstant.NETWORK_DEFAULT_TIMEOUT); }

    public void SetFirstZeroLifeEarned() { SetI("FirstZeroLifeEarned", 1); }
    public void SetFirstFreeMoveEarned() { SetI("FirstFreeMoveEarned", 1); }
    public void SetDailyTutorial() { SetI("DailyTutorial", 1); }
    public int GetWriteReviewState() { return I("WriteReviewState"); }
    public void SetWriteReviewState(int state) { SetI("WriteReviewState", state); }
    public void SetFreeLifeUp(int value) { SetI("FreeLifeUp", value); }
    public void SetFreeGachaCount() { Inc("FreeGachaCount"); }
    public void SetGachaCount() { Inc("GachaCount"); }
    public void SetFirstCostumeMax() { SetI("FirstCostumeMax", 1); }
    public int GetIosPushAsked() { return I("IosPushAsked"); }
    public int GetPurchaseReportCoin() { return I("PurchaseReportCoin"); }
    public void SetPurchaseReportCoin(int cid) { SetI("PurchaseReportCoin", cid); }
    public void SetGameLevel(int level) { SetI("GameLevel", level); }
    public int GetBeginnerEndLevel() { return I("BeginnerLeagueEndLevel"); }
    public int GetFirstSessionLogin() { return I("FirstSessionLogin"); }
    public void SetFirstSessionLogin(int value) { SetI("FirstSessionLogin", value); }

    public int GetFirst4Hours() { return I("First4Hours"); }
    public void SetFirst4Hours() { SetI("First4Hours", 1); }
    public string GetDT4HourAfterInstall() { return S("DT4HourAfterInstall"); }
    public void SetDT4HourAfterInstall(string value) { SetS("DT4HourAfterInstall", value); }

    /// <summary>0 until the league was checked today.</summary>
    public int GetOneDayLeagueData() { return S("OneDayLeague") == DateTime.Now.ToString("yyyyMMdd") ? 1 : 0; }
    public void SetOneDayLeagueData() { SetS("OneDayLeague", DateTime.Now.ToString("yyyyMMdd")); }

    // Play and fail counts of the level being played (reset when another level starts).
    public int GetLocalNowLevel() { return I("NowLevel"); }
    public void SetLocalNowLevel(int level) { SetI("NowLevel", level); }
    public int GetLocalNowLevelPlayCount() { return I("NowLevelPlayCount"); }
    public void SetLocalNowLevelPlayCount() { Inc("NowLevelPlayCount"); }
    public void InitLocalNowLevelPlayCount() { SetI("NowLevelPlayCount", 0); }
    public int GetLocalNowLevelFailCount() { return I("NowLevelFailCount"); }
    public void SetLocalNowLevelFailCount() { Inc("NowLevelFailCount"); }
    public void InitLocalNowLevelFailCount() { SetI("NowLevelFailCount", 0); }

    /// <summary>
    /// Treasure levels keep their own counters under separate keys, so playing one does not touch
    /// the normal level's counts.
    /// </summary>
    public int GetLocalNowLevelTrasure() { return I("NowLevelTreasure"); }
    public void SetLocalNowLevelTrasure(int level) { SetI("NowLevelTreasure", level); }
    public int GetLocalNowLevelPlayCountTrasure() { return I("NowLevelPlayCountTreasure"); }
    public void SetLocalNowLevelPlayCountTrasure() { Inc("NowLevelPlayCountTreasure"); }
    public void InitLocalNowLevelPlayCountTrasure() { SetI("NowLevelPlayCountTreasure", 0); }
    public int GetLocalNowLevelFailCountTrasure() { return I("NowLevelFailCountTreasure"); }
    public void SetLocalNowLevelFailCountTrasure() { Inc("NowLevelFailCountTreasure"); }
    public void InitLocalNowLevelFailCountTrasure() { SetI("NowLevelFailCountTreasure", 0); }
    /// <summary>
    /// Each treasure level has its own fail counter, keyed by level number.
    /// </summary>
    public void SetTreasureLevelFailCount(int level) { Inc("TreasureLevelFailCount_" + level); }

    // Move+5 purchases per level.
    static string Move5Key(int level, bool isTreasure) { return (isTreasure ? "BuyMove5T_" : "BuyMove5_") + level; }
    /// <summary>
    /// Level 12 counts under "BuyMove5_12" and, for a treasure level, "BuyMove5T_12", so the two
    /// never share a counter.
    /// </summary>
    public int GetBuyingMove5History(int level, bool isTreasure = false) { return I(Move5Key(level, isTreasure)); }
    public void UpdateBuyingMove5History(int level, bool isTreasure = false) { Inc(Move5Key(level, isTreasure)); }
    /// <summary>
    /// Deleting the key makes the next read return 0.
    /// </summary>
    public void ClearBuyingMove5History(int level, bool isTreasure = false) { PlayerPrefs.DeleteKey(Move5Key(level, isTreasure)); }

    public void UpdateInGameItemPurchaseHistory(int level, int index, int count)
    {
        // Counts add up: buying 3 of index 2 twice on level 7 leaves 6 under
        // "InGameItemPurchase_7_2".
        string key = "InGameItemPurchase_" + level + "_" + index;
        SetI(key, I(key) + count);
    }

    public void ClearStartItemUseHistory(int level) { DeleteLevelKeys("StartItemUse_", level); }
    public void ClearInGameItemUseHistory(int level) { DeleteLevelKeys("InGameItemUse_", level); }
    public void ClearInGameItemPurchaseHistory(int level) { DeleteLevelKeys("InGameItemPurchase_", level); }

    static void DeleteLevelKeys(string prefix, int level)
    {
        PlayerPrefs.DeleteKey(prefix + level);
        // Removes the bare level key plus the indexed keys 0 through 16, which is 18 deletions per
        // call.
        for (int i = 0; i <= 16; i++)
        {
            PlayerPrefs.DeleteKey(prefix + level + "_" + i);
        }
    }
}
