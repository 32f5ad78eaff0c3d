/*
 * Holds the game data NetworkManager keeps after game init, and the helpers that build and send
 * its smaller server calls. ApplyGameInitData copies each section of the init result that is
 * present into the public lists and fields, keeps the old value of most absent sections, and
 * replaces nulls with empty lists at the end. Requests are built by Command, which wraps a cmd, an
 * id and a params object into one JSON command, and most replies are read as a JSON array whose
 * entries carry a success flag. The observable requests go through RequestSuccess, which reduces
 * the reply to one bool and hides the loading animation on every outcome.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BestHTTP;
using UniRx;
using UnityEngine;

/// <summary>
/// The game data NetworkManager keeps from game init (shop lists, levels, quests, ad counters),
/// its parsers, and the smaller requests (logs, notices, messages, life buy, sale and league checks).
/// </summary>
public partial class NetworkManager : Singleton<NetworkManager>
{
    public List<LevelData> levelInfoList = new List<LevelData>();
    public List<ItemList_Json> itemList = new List<ItemList_Json>();
    public List<LifeList_Json> lifeList = new List<LifeList_Json>();
    public List<ADList_Json> adList = new List<ADList_Json>();
    public List<CoinList_Json> coinList = new List<CoinList_Json>();
    public List<CoinSaleList_Json> coinSaleList = new List<CoinSaleList_Json>();
    /// <summary>
    /// Set to null whenever a sale reply has no coin_sale_info object, while coinSaleList keeps its
    /// old value in that case.
    /// </summary>
    public CoinSaleInfo_Json coinSaleInfo;
    public List<PackageList_Json> packageList = new List<PackageList_Json>();
    public ShopListInfo_Json shopListInfo = new ShopListInfo_Json();
    public List<ToolTip_Json> toolTipList = new List<ToolTip_Json>();
    public List<TutorialInfo_Json> tutorialList = new List<TutorialInfo_Json>();
    public List<MessageInfo> messageList = new List<MessageInfo>();
    public List<LeagueHonorInfo_Json> leagueHonorPointInfo = new List<LeagueHonorInfo_Json>();
    /// <summary>
    /// Replaced by the init data and by a quest game result; an extra-quest reward only updates its
    /// extraGoalProcess.
    /// </summary>
    public QuestExtraInfo_Json questExtraInfo;
    public Dictionary<GameConstant.FlagType, int> dicFlag = new Dictionary<GameConstant.FlagType, int>();
    public int receiveHWShareReward = 0;
    /// <summary>
    /// Stored by CheckStarterPack even when no starter pack gets queued.
    /// </summary>
    public int starterPackLocation = 0;

    // Rewarded and interstitial ads left today, as the server counts them.
    public int ad_life_available_cnt = 0;
    /// <summary>
    /// These int counters, like the one above, are filled by field name from ad_available through
    /// reflection, so a rename or a type other than int makes the server's value be skipped without
    /// any error.
    /// </summary>
    public int ad_booster_available_cnt = 0;
    public int ad_game_fail_tbox_available_cnt = 0;
    public int ad_coin_available_cnt = 0;
    public int ad_game_play_available_cnt = 0;
    public int ad_game_quit_available_cnt = 0;
    public int ad_honor_double_available_cnt = 0;

    /// <summary>The country lookup ({status, countryCode}) is asked of the game's own server.</summary>
    public string URL_IP_API
    {
        get { return serverURL; }
    }

    /// <summary>
    /// Only the literal values "none" and "off" count as having no CAUID; in that case Command
    /// leaves the device, version and CAUID fields out.
    /// </summary>
    static bool HasCAUID()
    {
        string caUID = Singleton<LocalDataManager>.Instance.GetCAUID();
        return caUID != "none" && caUID != "off";
    }

    static bool IsSuccess(JSONObject entry)
    {
        // Missing entry, missing success field or a false flag all give false.
        return entry != null && entry["success"] != null && entry["success"].b;
    }

    static int ToInt(JSONObject value)
    {
        if (value == null) return 0;
        int result;
        // String values are parsed from their text and others from their JSON text: "12" and 12
        // give 12, while 12.5 and null give 0, since int.TryParse rejects decimals.
        return int.TryParse(value.IsString ? value.str : value.ToString(), out result) ? result : 0;
    }

    JSONObject Command(string cmd, int id, JSONObject param = null)
    {
        JSONObject json = new JSONObject();
        json.AddField("cmd", cmd);
        json.AddField("id", id);
        // An empty params object is created when none is given, so every command carries a params
        // field.
        if (param == null) param = new JSONObject();
        // param is passed by ref to AddDeviceAndVersionAndCAUID only when HasCAUID holds, and
        // before it is attached to the command.
        if (HasCAUID()) AddDeviceAndVersionAndCAUID(ref param);
        json.AddField("params", param);
        return json;
    }

    /// <summary>Takes over the game init result (see GameDataManager.SetAllGameData).</summary>
    internal void ApplyGameInitData(JSONObject result)
    {
        // Making userInfo first lets every later line write into it, even on the first init.
        if (userInfo == null) userInfo = new UserInfo_Jons();
        if (string.IsNullOrEmpty(userInfo.ca_uid)) userInfo.ca_uid = Singleton<LocalDataManager>.Instance.GetCAUID();
        JSONObject user = result["user_info"];
        if (user != null && user.IsObject)
        {
            SetUserInfo(user);
            ParseUserInfo(user, true);
            // Clamped to at least 1: a missing or 0 value gives 1, while 4 stays 4.
            userInfo.game_level_tbox = Math.Max(1, ToInt(user["game_level_tbox"]));
            // These go through ToInt, so a field absent from user_info resets to 0 instead of
            // keeping its old value.
            userInfo.life = ToInt(user["life"]);
            userInfo.league_type = ToInt(user["league_type"]);
            userInfo.life_once_received = ToInt(user["life_once_received"]);
            userInfo.move_once_received = ToInt(user["move_once_received"]);
        }
        if (result["user_item"] != null) UpdateMyItems(result["user_item"]);
        // Runs whether or not user_item came with the result, on whatever item list userInfo holds
        // at that point.
        CheckInGameItem(userInfo.myItemList);
        if (result["friends"] != null) userInfo.friends = GameDataManager.ParseList<UserInfo_Jons>(result["friends"]);

        // Each list is replaced only when its key is present, so a partial result keeps the lists
        // it leaves out.
        if (result["item_list"] != null) itemList = GameDataManager.ParseList<ItemList_Json>(result["item_list"]);
        if (result["life_list"] != null) lifeList = GameDataManager.ParseList<LifeList_Json>(result["life_list"]);
        if (result["ad_list"] != null) adList = GameDataManager.ParseList<ADList_Json>(result["ad_list"]);
        if (result["coin_list"] != null) coinList = GameDataManager.ParseList<CoinList_Json>(result["coin_list"]);
        SetCoinSale(result);
        if (result["package_list"] != null) packageList = GameDataManager.ParseList<PackageList_Json>(result["package_list"]);
        // JsonUtility maps by field name, so ShopListInfo_Json's fields must match the server's
        // keys; the same holds for quest_extra_info below.
        if (result["shop_list"] != null) shopListInfo = JsonUtility.FromJson<ShopListInfo_Json>(result["shop_list"].ToString());
        if (result["tooltip_list"] != null) toolTipList = GameDataManager.ParseList<ToolTip_Json>(result["tooltip_list"]);
        if (result["tutorial_list"] != null) tutorialList = GameDataManager.ParseList<TutorialInfo_Json>(result["tutorial_list"]);
        if (result["message_list"] != null) messageList = GameDataManager.ParseList<MessageInfo>(result["message_list"]);
        if (result["league_honor_point_info"] != null) leagueHonorPointInfo = GameDataManager.ParseList<LeagueHonorInfo_Json>(result["league_honor_point_info"]);
        if (result["quest_list"] != null) questInfoList = GameDataManager.ParseList<QuestInfo_Json>(result["quest_list"]);
        if (result["quest_extra_info"] != null) questExtraInfo = JsonUtility.FromJson<QuestExtraInfo_Json>(result["quest_extra_info"].ToString());
        if (result["notice_list"] != null) GameGlobalData.noticeInfo.listNoticeInfos = GameDataManager.ParseList<NoticeInfo_Json>(result["notice_list"]);
        JSONObject welcome = result["welcomeback"];
        // Unlike the lists, welcomeback is cleared when the key is missing or not an object, so an
        // earlier welcome-back offer does not linger.
        welcomeback = (welcome != null && welcome.IsObject) ? JsonUtility.FromJson<Network.contents.Respnse_Welcomeback>(welcome.ToString()) : null;
        if (result["tbox_id"] != null) tboxID = ToInt(result["tbox_id"]);
        if (result["tbox_level_list"] != null) tBoxlevelInfoList = GameDataManager.ParseList<tBoxGameInfo_Json>(result["tbox_level_list"]);
        if (result["tbox_reward_list"] != null) tBoxRewardList = GameDataManager.ParseList<TreasureRewardsInfo>(result["tbox_reward_list"]);
        // HardLevelManager is initialized only when hard levels are sent.
        if (result["hard_level_list"] != null) Singleton<HardLevelManager>.Instance.Initialize(GameDataManager.ParseList<HardLevelInfo>(result["hard_level_list"]));

        JSONObject flags = result["tutorial_flags"];
        if (flags != null && flags.IsArray)
        {
            foreach (JSONObject flag in flags.list)
            {
                // Each flag entry is read as {type, flag}; a missing field reads as 0, so an entry
                // with no type sets the flag whose value is 0.
                SetTutorialFlag((GameConstant.FlagType)ToInt(flag["type"]), ToInt(flag["flag"]));
            }
        }
        // ad_available holds the counters by their field names.
        JSONObject ads = result["ad_available"];
        if (ads != null && ads.IsObject)
        {
            // keys[i] is the name of list[i], so the two are walked together by index.
            for (int i = 0; i < ads.list.Count; i++)
            {
                // Only public instance fields are found: with "ad_coin_available_cnt": 3 that
                // counter becomes 3, and an unknown key or a non-int field is ignored.
                FieldInfo field = typeof(NetworkManager).GetField(ads.keys[i], BindingFlags.Public | BindingFlags.Instance);
                if (field != null && field.FieldType == typeof(int)) field.SetValue(this, ToInt(ads.list[i]));
            }
        }
        JSONObject options = result["options"];
        if (options != null && options.IsObject)
        {
            for (int i = 0; i < options.list.Count; i++)
            {
                // Options are kept as strings: a string value is unwrapped and a number keeps its
                // JSON text, so 50 becomes "50". Keys not in the result keep their earlier values.
                OptionList[options.keys[i]] = options.list[i].IsString ? options.list[i].str : options.list[i].ToString();
            }
        }
        // The coin ad's tuning: its reward from the options, its unlock level and registration age from the ad list.
        if (OptionList.ContainsKey("ad_coin_reward")) GameGlobalData.ad_coin_reward = int.Parse(OptionList["ad_coin_reward"]);
        // The coin ad is the first ad list entry whose ad_type is COIN_ADD; without one, the
        // unlock level and registration age keep their previous values.
        ADList_Json coinAd = adList == null ? null : adList.Find(x => x.ad_type == (int)GameConstant.ConfigType.COIN_ADD);
        if (coinAd != null)
        {
            GameGlobalData.AD_For_Coin_UnlockLV = coinAd.unlock_level;
            GameGlobalData.AD_For_Coin_SinceAgo = coinAd.reg_since_ago;
        }
        // These come last so that lists whose sections were absent, or parsed to null, are still
        // empty lists and never null for callers.
        if (userInfo.myItemList == null) userInfo.myItemList = new List<MyItem_Json>();
        if (questInfoList == null) questInfoList = new List<QuestInfo_Json>();
        if (tBoxlevelInfoList == null) tBoxlevelInfoList = new List<tBoxGameInfo_Json>();
        if (tBoxRewardList == null) tBoxRewardList = new List<TreasureRewardsInfo>();
    }

    void SetCoinSale(JSONObject result)
    {
        // Shared by game init and CheckSaleData.
        if (result["coin_sale_list"] != null) coinSaleList = GameDataManager.ParseList<CoinSaleList_Json>(result["coin_sale_list"]);
        JSONObject info = result["coin_sale_info"];
        coinSaleInfo = (info != null && info.IsObject) ? JsonUtility.FromJson<CoinSaleInfo_Json>(info.ToString()) : null;
        // A fresh result object is built on every call, pointing at the same list and info objects
        // held in the two fields above.
        coinSaleResult = new CoinSaleResult_Json();
        coinSaleResult.coin_sale_info = coinSaleInfo;
        coinSaleResult.coin_sale_list = coinSaleList;
    }

    #region Parsers
    void DataParseForUnity_GameResultForQuest(string entry)
    {
        // The parsed object is stored even when null; the quest list and extra info change only
        // for the parts the result carries.
        gameResultQuest = JsonUtility.FromJson<QuestResult_Json>(entry);
        if (gameResultQuest == null) return;
        if (gameResultQuest.result != null) questInfoList = gameResultQuest.result;
        if (gameResultQuest.extra != null) questExtraInfo = gameResultQuest.extra;
    }

    void DataParseForUnity_ExtraQuestReward(string result)
    {
        // Only extraGoalProcess is copied, and only when quest extra info already exists;
        // otherwise the reward is just stored.
        extraQuestreward = JsonUtility.FromJson<ExtraQuestResult_Json>(result);
        if (extraQuestreward != null && questExtraInfo != null)
        {
            questExtraInfo.extraGoalProcess = extraQuestreward.extraGoalProcess;
        }
    }

    void DataParseForUnity_treasureCheck(string entry)
    {
        treasureCheckInfo = JsonUtility.FromJson<TreasureCheckInfo>(entry);
        if (treasureCheckInfo == null) return;
        // Unlike game init, absent lists here become empty lists rather than keeping the old ones,
        // and the treasure level is clamped to at least 1.
        tboxID = treasureCheckInfo.tboxID;
        tBoxlevelInfoList = treasureCheckInfo.tbox_level_list ?? new List<tBoxGameInfo_Json>();
        tBoxRewardList = treasureCheckInfo.tbox_reward_list ?? new List<TreasureRewardsInfo>();
        if (userInfo != null) userInfo.game_level_tbox = Math.Max(1, treasureCheckInfo.game_level_tbox);
    }

    void DataParseForUnity_treasureResult(string result)
    {
        treasureResult = JsonUtility.FromJson<TreasureResult_Json>(result);
    }

    void DataParseForUnity_GachaRewardItem(string entry)
    {
        gachaRewardItemList = JsonUtility.FromJson<GachaList>(entry);
    }

    void DataParseForUnity_MyGachaReward(string entry)
    {
        myAllRewardList = JsonUtility.FromJson<GachRewardAllList>(entry);
    }
    #endregion

    #region Requests
    /// <summary>Reports a network problem to the server; the reply is ignored.</summary>
    public void SendNetworkLog(string log, string value = "0")
    {
        JSONObject param = new JSONObject();
        param.AddField("log", log);
        param.AddField("value", value);
        // id 0 with the log and value as params; sent through SendAndForget, so nothing reads the
        // reply.
        SendAndForget(Command("set_network_log", 0, param));
    }

    /// <summary>Counts a funnel step on the game's own server; the reply is ignored.</summary>
    public void SendOurServerCount(string step, string value)
    {
        JSONObject param = new JSONObject();
        param.AddField("step", step);
        param.AddField("value", value);
        SendAndForget(Command("set_server_count", 0, param));
    }

    void SendAndForget(JSONObject command)
    {
        // Without a server URL nothing is sent and no error is raised.
        if (string.IsNullOrEmpty(serverURL)) return;
        Dictionary<string, string> formData = new Dictionary<string, string>();
        // The single command goes out as the JSON text of the form field "commands".
        formData.Add("commands", command.ToString());
        RequestSend(formData);
    }

    /// <summary>
    /// Called as the coin shop is queued: a player who never paid gets the starter pack (pid 12)
    /// shown before the coin shop. location says where the shop was opened from.
    /// </summary>
    public void CheckStarterPack(int location = 0)
    {
        starterPackLocation = location;
        // Needs userInfo, a pay_count of 0 and a package with pid 12 in the list; if any is
        // missing nothing is queued and the coin shop opens alone.
        if (userInfo != null && userInfo.pay_count == 0 && packageList != null && packageList.Exists(x => x.pid == 12))
        {
            GameGlobalData.showBeforeCoinshop.SetBeforePopup(POPUP_DEFINE.INGAME_STARTERPACK_POPUP);
        }
    }

    /// <summary>Fetches the friends' messages (lives and moves sent); caller gets called back either way.</summary>
    public void GetMessageList(GameObject caller, Action<GameObject> callback)
    {
        new ServerProxy().SendMessage(serverURL, Command("get_message", 0).ToString(), retry, connectionTimeout, timeout, (response, cmd, retryCount) =>
        {
            JSONObject json = new JSONObject(response.DataAsText);
            // A reply that is not an array, or an empty array, gives a null entry, which IsSuccess
            // rejects.
            JSONObject entry = json.IsArray && json.list.Count > 0 ? json.list[0] : null;
            if (IsSuccess(entry) && entry["result"] != null && entry["result"].IsArray)
            {
                // The inbox is replaced only on success with an array result; otherwise the
                // earlier list stays.
                messageList = GameDataManager.ParseList<MessageInfo>(entry["result"]);
            }
            if (callback != null) callback(caller);
        }, errorCode =>
        {
            if (callback != null) callback(caller);
        }, "8888_GET_MESSAGE");
    }

    /// <summary>Tells the server whom the player asked through Facebook (ask_life); the friends' answers come to the inbox.</summary>
    public void SendAskFriends(string cmd, string[] fbUids)
    {
        JSONObject param = new JSONObject();
        // The ids travel as one comma-joined string, so {"1","2"} becomes "1,2"; the reply is not
        // read and no error handler is given.
        param.AddField("fb_uids", string.Join(",", fbUids));
        new ServerProxy().SendMessage(serverURL, Command(cmd, 0, param).ToString(), retry, connectionTimeout, timeout, (response, c, n) => { }, null, "8888_ASK_FRIENDS");
    }

    /// <summary>Takes a friend's gift out of the inbox on the server (claim_message) and keeps the user info it answers.</summary>
    public void ClaimMessage(int mid)
    {
        JSONObject param = new JSONObject();
        param.AddField("mid", mid);
        // The call does not block the caller, so MessageItem adds a gift's life locally before
        // this reply arrives; the user info is applied only when the server reports success.
        new ServerProxy().SendMessage(serverURL, Command("claim_message", 0, param).ToString(), retry, connectionTimeout, timeout, (response, c, n) =>
        {
            JSONObject json = new JSONObject(response.DataAsText);
            JSONObject entry = json.IsArray && json.list.Count > 0 ? json.list[0] : null;
            if (IsSuccess(entry) && entry["result"] != null) SetUserInfo(entry["result"]);
        }, null, "8888_CLAIM_MESSAGE");
    }

    /// <summary>Claims a notice's rewards; true when the server accepted it. The player's items (user_item) come with it.</summary>
    public IObservable<bool> ReqNotice(int nid)
    {
        JSONObject param = new JSONObject();
        param.AddField("nid", nid);
        JSONObject commands = new JSONObject();
        // Both commands go in one JSON array, so the reply holds set_notice's entry first and
        // user_item's second, as RequestSuccess reads them.
        commands.Add(Command("set_notice", 0, param));
        commands.Add(Command("user_item", 1));
        return RequestSuccess(commands, true);
    }

    /// <summary>Claims the welcome-back reward (the popup adds the coins itself).</summary>
    public IObservable<bool> ReqSetWelcomebackReward()
    {
        return RequestSuccess(Command("set_welcomeback_reward", 0));
    }

    // withUserInfo: the reply's result is the player's user_info after the rewards (set_notice), then its items.
    IObservable<bool> RequestSuccess(JSONObject command, bool withUserInfo = false)
    {
        // Emits exactly one value and then completes, on success, failure and error alike, so
        // subscribers never see OnError. A reply [{success:true, result:{...}}, {success:false}]
        // applies the user info, skips the items and emits true.
        return Observable.Create<bool>(observer =>
        {
            Request(command).Subscribe(json =>
            {
                // The bool depends on the first entry alone; the second entry only decides whether
                // items are applied.
                bool success = json != null && json.IsArray && json.list.Count > 0 && IsSuccess(json.list[0]);
                if (success && withUserInfo && json.list[0]["result"] != null) SetUserInfo(json.list[0]["result"]);
                if (success && withUserInfo && json.list.Count > 1 && IsSuccess(json.list[1]))
                {
                    UpdateMyItems(json.list[1]["result"]);
                    CheckInGameItem(userInfo.myItemList);
                }
                ShowLoadingAnimation(false);
                observer.OnNext(success);
                observer.OnCompleted();
            }, e =>
            {
                ShowLoadingAnimation(false);
                observer.OnNext(false);
                observer.OnCompleted();
            });
            // Disposing the returned subscription cancels nothing, so the reply is still applied
            // when it arrives.
            return Disposable.Create(() => { });
        });
    }

    public void RequestSetEarnFreeLifeForFirstZeroLife()
    {
        new ServerProxy().SendMessage(serverURL, Command("set_life_once", 0).ToString(), retry, connectionTimeout, timeout, (response, cmd, retryCount) => { }, null, string.Empty);
    }

    public void RequestSetEarnFreeMoveForFirstFail(Action OnFinished)
    {
        // OnFinished runs on both a reply and an error, so the caller continues whatever the
        // server answers.
        new ServerProxy().SendMessage(serverURL, Command("set_move_once", 0).ToString(), retry, connectionTimeout, timeout, (response, cmd, retryCount) =>
        {
            if (OnFinished != null) OnFinished();
        }, errorCode =>
        {
            if (OnFinished != null) OnFinished();
        }, string.Empty);
    }

    /// <summary>
    /// life_buy (0) + user_info (1): on success the coins come from the server and the lives are
    /// filled; the open life shop is told either way.
    /// </summary>
    void CallforLifeBuyByBestHTTP(string message)
    {
        new ServerProxy().SendMessage(serverURL, message, retry, connectionTimeout, timeout, (response, cmd, retryCount) =>
        {
            ShowLoadingAnimation(false);
            JSONObject json = new JSONObject(response.DataAsText);
            // Success needs at least two entries with the first one successful, while the user
            // info from the second entry is applied on its own check.
            bool success = json.IsArray && json.list.Count > 1 && IsSuccess(json.list[0]);
            if (json.IsArray && json.list.Count > 1 && IsSuccess(json.list[1]))
            {
                SetUserInfo(json.list[1]["result"]);
            }
            // The purchase hash is cleared on both the reply and the error path.
            heartBuyHash = string.Empty;
            if (success)
            {
                // Adds one life at a time through AddLife1, MAX_LIFE times in all.
                for (int i = 0; i < LifeManager.MAX_LIFE; i++)
                {
                    Singleton<LifeManager>.Instance.AddLife1();
                }
            }
            OnLifeBuyFinished(success);
        }, errorCode =>
        {
            ShowLoadingAnimation(false);
            heartBuyHash = string.Empty;
            OnLifeBuyFinished(false);
        }, "8888_LIFE_BUY");
    }

    void OnLifeBuyFinished(bool success)
    {
        // In a scene other than the lobby or in-game, no shop popup is told of the result.
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            if (success) PopupSingleton<LifeShopPopup>.Instance.OnPurchaseSuccessed();
            else PopupSingleton<LifeShopPopup>.Instance.OnPurchaseFailed();
        }
        else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
        {
            if (success) PopupSingleton<InGameLifeShopPopup>.Instance.OnPurchaseSuccessed();
            else PopupSingleton<InGameLifeShopPopup>.Instance.OnPurchaseFailed();
        }
    }

    /// <summary>Refreshes the coin sale (list and time left).</summary>
    public void CheckSaleData()
    {
        new ServerProxy().SendMessage(serverURL, Command("get_coin_sale", 0).ToString(), retry, connectionTimeout, timeout, (response, cmd, retryCount) =>
        {
            JSONObject json = new JSONObject(response.DataAsText);
            if (json.IsArray && json.list.Count > 0 && IsSuccess(json.list[0]) && json.list[0]["result"] != null)
            {
                // The result object itself goes to SetCoinSale, so a reply without coin_sale_info
                // clears coinSaleInfo.
                SetCoinSale(json.list[0]["result"]);
            }
        }, null, string.Empty);
    }

    // The weekly league runs from Monday 00:00 UTC to the next Monday.
    static int NextLeagueEnd()
    {
        DateTime now = DateTime.UtcNow;
        // On a Wednesday (3) this gives (1 - 3 + 7) % 7 = 5 days, and on a Sunday (0) it gives 1.
        int days = ((int)DayOfWeek.Monday - (int)now.DayOfWeek + 7) % 7;
        // On a Monday days is 0 and a full week is used, so the end always lies in the future;
        // Date makes it fall at 00:00 UTC.
        DateTime end = now.Date.AddDays(days == 0 ? 7 : days);
        return (int)new DateTimeOffset(end, TimeSpan.Zero).ToUnixTimeSeconds();
    }

    public void LeagueAvailableCheck()
    {
        // The level tested is the next one, against at least 16: with a start level of 10,
        // game_level 15 gives 16 and shows the icon, while 14 does not.
        showLeagueIcon = includeLeague && !noLeague && userInfo != null && userInfo.game_level + 1 >= Mathf.Max(16, GameGlobalData.leagueStartLevel);
    }

    public void CheckLeagueJoinableLogin()
    {
        LeagueAvailableCheck();
        // An end time already set is kept, so a repeated login check does not move the deadline.
        if (showLeagueIcon && leagueEndTime == 0)
        {
            leagueEndTime = NextLeagueEnd();
        }
    }

    /// <summary>The league ended: its members are dropped and the next league starts.</summary>
    public void CheckLeagueReward()
    {
        // Zeroing the end time first lets CheckLeagueJoinableLogin compute a fresh deadline for
        // the next league.
        leagueEndTime = 0;
        if (leagueMemberList != null) leagueMemberList.Clear();
        CheckLeagueJoinableLogin();
    }

    public IObservable<JSONObject> Request(JSONObject request)
    {
        return Post(request);
    }

    /// <summary>The reply text as JSON; a failed request or an unreadable reply is an error.</summary>
    IObservable<JSONObject> WithErrorHandling(IObservable<WWW> source, float reqTimeOut)
    {
        return Observable.Create<JSONObject>(observer =>
        {
            return source.Subscribe(www =>
            {
                // An error text or an empty body becomes OnError, carrying the error text or
                // "empty response"; otherwise the text is parsed as one JSON value and the stream
                // completes.
                if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text))
                {
                    observer.OnError(new Exception(string.IsNullOrEmpty(www.error) ? "empty response" : www.error));
                    return;
                }
                observer.OnNext(new JSONObject(www.text));
                observer.OnCompleted();
            }, e => observer.OnError(e));
        });
    }
    #endregion
}

/// <summary>Helpers for building commands and reading replies.</summary>
public static class NetworkJsonExtensions
{
    public static void SetCAUID(this JSONObject json)
    {
        // Adds the CAUID with no check, unlike Command, which skips it for "none" and "off".
        json.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
    }

    public static void SetAWSChallengeGroupID(this JSONObject json)
    {
        json.AddField("group_id", AWSChallenge.GroupID);
    }

    public static void SetCMD(this JSONObject json, string cmd)
    {
        // Always uses id 0, like the single-command requests above.
        json.AddField("cmd", cmd);
        json.AddField("id", 0);
    }

    static bool FirstSuccess(JSONObject json)
    {
        // An array is judged by its first element and an object by itself: [{"success":true}]
        // gives true, and {"success":false} gives false.
        JSONObject entry = json == null ? null : (json.IsArray ? json[0] : json);
        return entry != null && entry["success"] != null && entry["success"].b;
    }

    public static IObservable<JSONObject> WhereSuccess(this IObservable<JSONObject> source)
    {
        return source.Where(json => FirstSuccess(json));
    }

    public static IObservable<JSONObject> WhereFailed(this IObservable<JSONObject> source)
    {
        // A null reply fails FirstSuccess, so it passes this filter rather than WhereSuccess.
        return source.Where(json => !FirstSuccess(json));
    }
}
