/*
 * Reports finished levels to the game server and applies what the server sends back, for both
 * normal levels and treasure-box (tBox) levels. GameResult and GameResulttBox build a JSON command
 * with cmd, id and params fields. When there is no network, or the stored CAUID is "none" or
 * "off", they queue the params with OfflineDataManager; otherwise a ServerProxy posts the command
 * and a callback parses the reply list. Reply entries are matched to requests by position: entry i
 * is used only when its "id" equals i, so the order in which commands are added to a batch
 * matters. The remaining helpers copy server JSON into userInfo, item lists and reward lists, and
 * send rating and treasure-check requests.
 */
using BestHTTP;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public partial class NetworkManager : Singleton<NetworkManager>
{
    /// <summary>
    /// Current player's profile. friendsList reads userInfo.friends, so userInfo must be set before
    /// friendsList or GetUserInfoByFBUid is used.
    /// </summary>
    public UserInfo_Jons userInfo { get; set; }
    public List<UserInfo_Jons> friendsList { get { return userInfo.friends; } }

    /// <summary>
    /// GameResult pairs indexes 0, 1 and 2 with quest_cnt_1, quest_cnt_2 and quest_cnt_3, and the
    /// quest test modes write questInfoList[0], [1] or [2] directly.
    /// </summary>
    public List<QuestInfo_Json> questInfoList { get; set; }
    /// <summary>
    /// Indexed by treasure level minus one: the game-start reply writes into the entry for
    /// NowPlayTreasureLevel, so level 3 maps to index 2.
    /// </summary>
    public List<tBoxGameInfo_Json> tBoxlevelInfoList { get; set; }
    /// <summary>
    /// Rows are looked up by gid in SetLocalReward; while this is null, no local reward is built.
    /// </summary>
    public List<TreasureRewardsInfo> tBoxRewardList { get; set; }

    /// <summary>
    /// Sent as the tboxID param of game_end_tbox, so it has to hold the current box before
    /// GameResulttBox runs.
    /// </summary>
    public int tboxID { get; set; }


    




    /// <summary>
    /// Sends the tBox game-start message with zero retries and the game-start timeouts. On success
    /// it copies block_data, moves, game_mode, drop_rate, star_point and is_drop from each reply
    /// entry holding gameInfo into tBoxlevelInfoList. Both the success and error callbacks reset
    /// gameLevelMoveHandle, invoke tBoxgameStartCallback and then null it, so one start request
    /// runs the callback once.
    /// </summary>
    private void CallfortBoxGameStartByBestHTTP(string message) //tBox 게임 시작 호출
    {
        ServerProxy serverProxy = new ServerProxy();
        // The "8888_GAME_START" argument is passed to SendMessage as given; the retry count here
        // is 0, unlike the result calls, which use Instance.retry.
        serverProxy.SendMessage(serverURL, message, 0, GameConstant.NETWORK_GAME_START_CONNECTION_TIMEOUT, GameConstant.NETWORK_GAME_START_TIMEOUT, (response, cmd, retry) =>
        {
            // Set before any parsing, so it is true even when the reply text is null or malformed.
            downloadGameInitCompleted = true;

            if (response.DataAsText != null)
            {
                JSONObject jsonObject = new JSONObject(response.DataAsText);

                // The two error branches hide the loading animation and send a network log, then
                // execution falls through to the shared tail, which still runs the callback.
                if (jsonObject == null)
                {
                    SendJsonError(cmd, retry);
                }
                else if (jsonObject.list == null)
                {
                    SendJsonListError(cmd, retry);
                }

                if (jsonObject != null && jsonObject.list != null)
                {
                    for (int i = 0; i < jsonObject.list.Count; i++)
                    {
                        // Entries without a gameInfo key are skipped; every entry that has one is
                        // parsed in turn.
                        if (!jsonObject.list[i].keys.Contains("gameInfo"))
                        {
                            continue;
                        }

                        _gameTboxInfo = JsonUtility.FromJson<GameStartTbox_Json>(jsonObject.list[i].ToString());

                        // The copy needs a successful reply, a positive treasure level (so that
                        // index NowPlayTreasureLevel - 1 is at least 0) and a pending callback;
                        // with level 0, nothing is written.
                        if (_gameTboxInfo.success && GameGlobalData.NowPlayTreasureLevel > 0 && tBoxgameStartCallback != null)
                        {
                            // Level n uses element n - 1, so NowPlayTreasureLevel 1 reads the
                            // first element of the list.
                            tBoxGameInfo_Json levelInfo = tBoxlevelInfoList[GameGlobalData.NowPlayTreasureLevel - 1];
                            levelInfo.block_data = _gameTboxInfo.gameInfo.block_data;
                            levelInfo.moves = _gameTboxInfo.gameInfo.moves;
                            levelInfo.game_mode = _gameTboxInfo.gameInfo.game_mode;
                            levelInfo.drop_rate = _gameTboxInfo.gameInfo.drop_rate;
                            levelInfo.star_point = _gameTboxInfo.gameInfo.star_point;
                            levelInfo.is_drop = _gameTboxInfo.gameInfo.is_drop;
                        }
                    }
                }
            }

            // Reset whether or not parsing succeeded, and before the callback runs.
            GameGlobalData.gameLevelMoveHandle = 0;

            if (tBoxgameStartCallback != null)
            {
                tBoxgameStartCallback();
                // Cleared right after the call, so a later reply cannot invoke the same delegate
                // again.
                tBoxgameStartCallback = null;
            }
        }, (errorCode) =>
        {
            // Mirrors the success tail so the waiting caller still continues when the request
            // fails; this path also hides the loading animation.
            GameGlobalData.gameLevelMoveHandle = 0;
            Debug.Log("error");
            ShowLoadingAnimation(false);

            if (tBoxgameStartCallback != null)
            {
                tBoxgameStartCallback();
                tBoxgameStartCallback = null;
            }
        }, "8888_GAME_START");
    }

    /// <summary>
    /// Posts the batched game_end and quest_process commands built by GameResult, using the
    /// instance's retry and timeout settings. Reply entry 0 updates the update-available flag and
    /// the one-clear info, and entry 1 goes to DataParseForUnity_GameResultForQuest.
    /// EventDispatcher.COMPLETE is dispatched only when the reply parses into a list.
    /// </summary>
    private void CallforGameResultByBestHTTP(string message) //게임 성공,실패 결과 호출
    {
        ServerProxy serverProxy = new ServerProxy();
        serverProxy.SendMessage(serverURL, message, Instance.retry, Instance.connectionTimeout, Instance.timeout, (response, cmd, retry) =>
        {
            JSONObject jsonObject = new JSONObject(response.DataAsText);

            // Logs the raw reply text before any checks.
            Debug.Log("Game End : " + response.DataAsText);

            if (jsonObject == null)
            {
                SendJsonError(cmd, retry);
            }
            else if (jsonObject.list == null)
            {
                SendJsonListError(cmd, retry);
            }

            if (jsonObject != null && jsonObject.list != null)
            {
                for (int i = 0; i < jsonObject.list.Count; i++)
                {
                    // An entry is used only when it has a result key and its id equals its
                    // position. For example, the quest_process reply must sit at index 1 with id
                    // 1; a reply in a different order is ignored.
                    if (jsonObject.list[i].keys.Contains("result") && jsonObject.list[i]["id"].i == i)
                    {                 
                        if (i == 0) //game_end 결과 처리
                        {
                            // updateExist changes only when check_update is present: the string
                            // "1" sets it true and any other string sets it false.
                            if (jsonObject.list[i].keys.Contains("check_update"))
                            {
                                if (jsonObject.list[i]["check_update"].str == "1")
                                {
                                    GameGlobalData.updateExist = true;
                                }
                                else
                                {
                                    GameGlobalData.updateExist = false;
                                }
                            }

                            if (jsonObject.list[i].keys.Contains("oneClearResult"))
                            {
                                // The oneClearResult sub-object is converted with JsonUtility and
                                // passed by ref to UpdateOnGameEnd.
                                JsonOneClearResult jsonOneClearResult = JsonUtility.FromJson<JsonOneClearResult>(jsonObject.list[i]["oneClearResult"].ToString());
                                GameGlobalData.oneClearInfo.UpdateOnGameEnd(ref jsonOneClearResult);
                            }
                        }
                        else if (i == 1) //quest_process 결과 처리
                        {
                            DataParseForUnity_GameResultForQuest(jsonObject.list[i].ToString());
                        }
                    }
                }

                // Listeners are notified once the list exists, even if no entry matched its index.
                DispatchEvent(EventDispatcher.COMPLETE);
            }
        }, (errorCode) =>
        {
            // On failure, no COMPLETE event is dispatched; only the loading animation is hidden.
            Debug.Log("error");

            ShowLoadingAnimation(false);
        });
    }


    /// <summary>
    /// Records the outcome of a normal level. It updates the success and fail streak counters in
    /// hwShareManager, sends analytics events, then builds the game_end command with score, moves,
    /// items and quest progress. The command goes to OfflineDataManager when offline or when the
    /// CAUID is "none" or "off"; otherwise it is sent together with a quest_process command.
    /// Session clear and fail counters are incremented on either path.
    /// </summary>
    public void GameResult(LevelResultData levelResultData)
    {
        if (levelResultData.isSuccess)
        {
            // Streak counters change only when the played level equals the player's current
            // game_level, so replaying an earlier level leaves them untouched.
            if(levelResultData.level == this.userInfo.game_level)
            {
                MetaContentsManager.Instance.hwShareManager.IncreaseNormalSuccessCount();

                // After a success, the fail streak is reset only when NormalFail.IsGreater()
                // returns false; otherwise it is kept.
                if (!MetaContentsManager.Instance.hwShareManager.NormalFail.IsGreater())
                {
                    MetaContentsManager.Instance.hwShareManager.NormalFail.Reset();
                }
            }

            // Passes true only for a clear with zero moves left (move == 0).
            MetaContentsManager.Instance.hwShareManager.SetNoMoreMoveClear(levelResultData.move == 0);

            FacebookManager.Instance.SendAppEventInitialLaunchFunnel("90. Level Cleared", InitialLaunchFunnelParameter.Level, levelResultData.level);
            FacebookManager.Instance.SendAppEventLevelClearedUsingMove();
            
            // Keyed by GameGlobalData.NowPlayLevel, not by levelResultData.level.
            LocalDataManager.Instance.ClearBuyingMove5History(GameGlobalData.NowPlayLevel);

            // InitialLaunchFunnelManager events are sent only while FacebookManager reports
            // isFirstAppEvent; the FacebookManager funnel events above are sent either way.
            if (FacebookManager.Instance.isFirstAppEvent)
            {
                InitialLaunchFunnelManager.SetParameter(GameGlobalData.NowPlayLevel.ToString());
                InitialLaunchFunnelManager.SendAppEvent("90. Level Cleared");
            }
        }
        else
        {
            if (levelResultData.level == this.userInfo.game_level)
            {
                MetaContentsManager.Instance.hwShareManager.NormalSuccess.Reset();
                MetaContentsManager.Instance.hwShareManager.IncreaseNormalFailCount();
            }
            FacebookManager.Instance.SendAppEventInitialLaunchFunnel("91. Level Failed", InitialLaunchFunnelParameter.Level, levelResultData.level);
            FacebookManager.Instance.SendAppEventLevelFail(GameGlobalData.collectList, levelResultData.move, levelResultData.score, levelResultData.resultReason);

            if (FacebookManager.Instance.isFirstAppEvent)
            {
                // With zero or fewer lives, a No More Lives event goes out before Level Failed,
                // each preceded by its own SetParameter call.
                if (LifeManager.Instance.life <= 0)
                {
                    InitialLaunchFunnelManager.SetParameter(GameGlobalData.NowPlayLevel.ToString());
                    InitialLaunchFunnelManager.SendAppEvent("81. No More Lives");
                }

                InitialLaunchFunnelManager.SetParameter(GameGlobalData.NowPlayLevel.ToString());
                InitialLaunchFunnelManager.SendAppEvent("91. Level Failed");
            }
        }

        // oneClearInfo sees the local result here and the server's oneClearResult later, in
        // CallforGameResultByBestHTTP.
        if (GameGlobalData.oneClearInfo.IsAvailable)
        {
            GameGlobalData.oneClearInfo.UpdateOnGameResult(levelResultData.isSuccess, levelResultData.level);
        }

        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "game_end");   //커맨드
        // Id 0 must stay paired with reply index 0 in CallforGameResultByBestHTTP.
        commandObj.AddField("id", 0);        
        JSONObject paramObj = new JSONObject();

        // Device, version and CAUID fields are added only for a real CAUID; the same test later
        // decides whether the result is queued offline.
        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        
        // gid carries the level number.
        paramObj.AddField("score", levelResultData.score);
        paramObj.AddField("gid", levelResultData.level);

        if (levelResultData.isSuccess)
        {
            paramObj.AddField("result", "success");
            // The session counters are incremented before the send-or-queue decision, so they
            // count offline results too.
            GameGlobalData.sessionClearCount++;
        }
        else
        {
            paramObj.AddField("result", "fail");
            GameGlobalData.sessionFailCount++;
        }

        paramObj.AddField("moves", levelResultData.move);
        paramObj.AddField("addmove", levelResultData.addMove);
        paramObj.AddField("ingameitem1", levelResultData.item1);
        paramObj.AddField("ingameitem2", levelResultData.item2);
        paramObj.AddField("ingameitem3", levelResultData.item3);
        paramObj.AddField("ingameitem4", levelResultData.item4);
        paramObj.AddField("ingameitem5", levelResultData.item5);
        paramObj.AddField("resultreason", levelResultData.resultReason);

        // isQuestTest selects the quest payload. 0 sends normal progress; 1, 2 and 3 force quest
        // index 0, 1 or 2 to its goal; any other value sends no quest field.
        if (levelResultData.isQuestTest == 0)
        {
            JSONObject paramObj2 = new JSONObject();
            // With a null questInfoList, the quest field is still added, but with no entries.
            if (questInfoList != null)
            {
                if (levelResultData.isSuccess)
                {
                    // CheckQuest is called only on success, and before quest_cnt_1..3 are read
                    // below.
                    Singleton<GameManager>.Instance.CheckQuest();
                }

                // Quest i is paired with quest_cnt_(i+1) for i from 0 to 2; from index 3 on,
                // entries are sent with a qid only. The count is always sent, but it is added to
                // the local process_value only on success. For example, with quest_cnt_1 = 4 and
                // process_value 10, a success leaves 14 locally and sends value 4; a failure sends
                // 4 and keeps 10.
                for (int i = 0; i < questInfoList.Count; i++)
                {
                    JSONObject paramObj3 = new JSONObject();
                    paramObj3.AddField("qid", questInfoList[i].qid);
                    if (i == 0)
                    {
                        if (levelResultData.isSuccess)
                        {
                            questInfoList[i].process_value += GameManager.Instance.quest_cnt_1;
                        }
                        paramObj3.AddField("value", GameManager.Instance.quest_cnt_1);
                    }
                    else if (i == 1)
                    {
                        if (levelResultData.isSuccess)
                        {
                            questInfoList[i].process_value += GameManager.Instance.quest_cnt_2;
                        }
                        paramObj3.AddField("value", GameManager.Instance.quest_cnt_2);
                    }
                    else if (i == 2)
                    {
                        if (levelResultData.isSuccess)
                        {
                            questInfoList[i].process_value += GameManager.Instance.quest_cnt_3;
                        }
                        paramObj3.AddField("value", GameManager.Instance.quest_cnt_3);
                    }
                    paramObj2.Add(paramObj3);
                }
            }
            paramObj.AddField("quest", paramObj2);
        }
        else if (levelResultData.isQuestTest == 1)
        {
            //max값 넣으면 보상수령 보여짐.
            JSONObject paramObj2 = new JSONObject();
            JSONObject paramObj3 = new JSONObject();

            // Test mode reports only quest 0: local progress is set to q_goal_num and that goal is
            // sent as the value. This requires questInfoList to hold at least one entry.
            questInfoList[0].process_value = questInfoList[0].q_goal_num;

            paramObj3.AddField("qid", questInfoList[0].qid);
            
            paramObj3.AddField("value", questInfoList[0].q_goal_num);
            paramObj2.Add(paramObj3);
            paramObj.AddField("quest", paramObj2);
        }
        else if (levelResultData.isQuestTest == 2)
        {
            //max값 넣으면 보상수령 보여짐.
            JSONObject paramObj2 = new JSONObject();
            JSONObject paramObj3 = new JSONObject();

            // Same as the previous branch for quest index 1; requires at least two entries.
            questInfoList[1].process_value = questInfoList[1].q_goal_num;

            paramObj3.AddField("qid", questInfoList[1].qid);

            paramObj3.AddField("value", questInfoList[1].q_goal_num);
            paramObj2.Add(paramObj3);
            paramObj.AddField("quest", paramObj2);
        }
        else if (levelResultData.isQuestTest == 3)
        {
            //max값 넣으면 보상수령 보여짐.
            JSONObject paramObj2 = new JSONObject();
            JSONObject paramObj3 = new JSONObject();

            // Same as the previous branches for quest index 2; requires at least three entries.
            questInfoList[2].process_value = questInfoList[2].q_goal_num;

            paramObj3.AddField("qid", questInfoList[2].qid);

            paramObj3.AddField("value", questInfoList[2].q_goal_num);
            paramObj2.Add(paramObj3);
            paramObj.AddField("quest", paramObj2);
        }

        // crystal is 1 for a challenge game, otherwise 0.
        paramObj.AddField("crystal", GameGlobalData.isChallenge ? 1 : 0);

        commandObj.AddField("params", paramObj); //command에 담을 오브젝트


        // quest_process carries only identity params; its reply at index 1 holds the quest
        // results.
        JSONObject commandObj1 = new JSONObject();
        commandObj1.AddField("cmd", "quest_process");   //커맨드
        commandObj1.AddField("id", 1);
        JSONObject paramObj1 = new JSONObject();
        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj1);
        }
        commandObj1.AddField("params", paramObj1);


        // The offline path stores only the game_end params; the quest_process command is not
        // queued.
        if (Application.internetReachability == NetworkReachability.NotReachable || LocalDataManager.Instance.GetCAUID() == "none" || LocalDataManager.Instance.GetCAUID() == "off")
        {
            OfflineDataManager.Instance.AddOfflineData(EnumOfflineDataType.game_end, paramObj);
        }
        else
        {
            // The order of the Add calls fixes the reply positions: game_end at 0, quest_process
            // at 1.
            JSONObject commandAllList = new JSONObject();
            commandAllList.Add(commandObj);
            commandAllList.Add(commandObj1);
            CallforGameResultByBestHTTP(commandAllList.ToString());            
        }
    }


    /// <summary>
    /// Treasure-box counterpart of GameResult that takes its values as separate arguments and sends
    /// one game_end_tbox command tagged with tboxID. isSuceesTreasureResult is set true on success
    /// and cleared again by the reply handler or the offline path. A failure also resets
    /// userInfo.game_level_tbox to 1. isQuit is passed only to the treasure-fail analytics event.
    /// </summary>
    public void GameResulttBox(bool isSuccess, int score, int level, int moves, int addMove, int item1, int item2, int item3, int item4, int item5, int resultReason, bool isQuit = false)
    {
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "game_end_tbox");   //커맨드
        commandObj.AddField("id", 0);
        JSONObject paramObj = new JSONObject();
        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        paramObj.AddField("score", score);
        paramObj.AddField("gid", level);
        paramObj.AddField("tboxID", tboxID);

        if (isSuccess)
        {
            MetaContentsManager.Instance.hwShareManager.IncreaseTreasureSuccessCount();

            // After a success, the treasure fail streak is reset only when
            // TreasureFail.IsGreater() returns false.
            if (!MetaContentsManager.Instance.hwShareManager.TreasureFail.IsGreater())
            {
                MetaContentsManager.Instance.hwShareManager.TreasureFail.Reset();
            }
            MetaContentsManager.Instance.hwShareManager.SetNoMoreMoveClear(moves == 0);

            FacebookManager.Instance.SendAppEventTreasureLevelClear(GameGlobalData.NowPlayTreasureLevel, moves);
            FacebookManager.Instance.SendAppEventLevelClearedUsingMove();
            LocalDataManager.Instance.ClearBuyingMove5History(GameGlobalData.NowPlayTreasureLevel, isTreasure: true);
            // Levels 5 and 10 show the loading animation on success; the reply handler or the
            // offline branch hides it again.
            if (level == 5 || level == 10)
            {
                ShowLoadingAnimation(true, true);
            }

            paramObj.AddField("result", "success");
            isSuceesTreasureResult = true;
            GameGlobalData.sessionClearCount++;
        }
        else
        {
            MetaContentsManager.Instance.hwShareManager.TreasureSuccess.Reset();
            MetaContentsManager.Instance.hwShareManager.IncreaseTreasureFailCount();
            // The per-level fail count is keyed by NowPlayTreasureLevel, not by the level
            // argument.
            LocalDataManager.Instance.SetTreasureLevelFailCount(GameGlobalData.NowPlayTreasureLevel);
            FacebookManager.Instance.SendAppEventTreasureLevelFail(GameGlobalData.NowPlayTreasureLevel, moves, resultReason, isQuit);
            FacebookManager.Instance.SendAppEventLevelFail(GameGlobalData.collectList, moves, score, resultReason);

            paramObj.AddField("result", "fail");
            isSuceesTreasureResult = false;
            GameGlobalData.sessionFailCount++;
            // A failure sets the local treasure progress back to level 1.
            userInfo.game_level_tbox = 1;
        }
        paramObj.AddField("moves", moves);
        paramObj.AddField("addmove", addMove);
        paramObj.AddField("ingameitem1", item1);
        paramObj.AddField("ingameitem2", item2);
        paramObj.AddField("ingameitem3", item3);
        paramObj.AddField("ingameitem4", item4);
        paramObj.AddField("ingameitem5", item5);
        paramObj.AddField("resultreason", resultReason);

        // Unlike GameResult, no quest or crystal fields are added to the tBox command.
        commandObj.AddField("params", paramObj); //command에 담을 오브젝트

        if (Application.internetReachability == NetworkReachability.NotReachable || LocalDataManager.Instance.GetCAUID() == "none" || LocalDataManager.Instance.GetCAUID() == "off")
        {
            // Offline results for level 5 are not queued; other levels are stored for later.
            if (level != 5)
            {
                OfflineDataManager.Instance.AddOfflineData(EnumOfflineDataType.game_end_tbox, paramObj);
            }
            ShowLoadingAnimation(false);
            // No reply will arrive on this path, so the animation and the success flag are cleared
            // here.
            isSuceesTreasureResult = false;
        }
        else
        {
            // Sent as a single command object rather than a batch array.
            CallforGameResultTboxByBestHTTP(commandObj.ToString());
        }
    }

    /// <summary>
    /// Sends an action_rate command holding the given rate. It goes out as a single form field
    /// named commands through RequestSend with no completion delegate, so the reply is not read.
    /// </summary>
    public void SendReviewEvent(int rate)
    {
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "action_rate");   //커맨드
        commandObj.AddField("id", 0);
        JSONObject paramObj = new JSONObject();

        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj);
        }

        paramObj.AddField("rate", rate);

        commandObj.AddField("params", paramObj); //command에 담을 오브젝트
        Dictionary<string, string> sendData = new Dictionary<string, string>();
        
        sendData.Add("commands", commandObj.ToString());
        RequestSend(sendData, null);
    }


    //특정 레벨 보상받기
    private void SetLocalReward(int level)
    {
        // Builds treasureResult.rewardInfo from the tBoxRewardList row whose gid equals level,
        // without a server call. It returns early when the list is null and does nothing when no
        // row matches.
        TreasureRewardsInfo rewardInfo = null;

        if (Singleton<NetworkManager>.Instance.tBoxRewardList == null)
        {
            return;
        }

        rewardInfo = Singleton<NetworkManager>.Instance.tBoxRewardList.Find(Item => { return Item.gid == level; });

        if (rewardInfo != null)
        {
            // treasureResult is created if missing, and its rewardInfo list is created or emptied,
            // so rewards from an earlier level are not kept.
            if (Singleton<NetworkManager>.Instance.treasureResult == null)
            {
                Singleton<NetworkManager>.Instance.treasureResult = new TreasureResult_Json();

                if (Singleton<NetworkManager>.Instance.treasureResult.rewardInfo == null)
                {
                    Singleton<NetworkManager>.Instance.treasureResult.rewardInfo = new List<TreasureRewardInfo>();
                }
                else
                {
                    Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Clear();
                }
            }
            else
            {
                if (Singleton<NetworkManager>.Instance.treasureResult.rewardInfo == null)
                {
                    Singleton<NetworkManager>.Instance.treasureResult.rewardInfo = new List<TreasureRewardInfo>();
                }
                else
                {
                    Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Clear();
                }
            }

            //reward_1
            if (rewardInfo.reward_1 != 0)
            {
                // A slot is added only when its reward type is nonzero, and the amount is stored
                // as a string. For example, reward_1 = 3 with reward_1_num = 50 adds type 3 with
                // value "50", and reward_2 = 0 skips slot 2.
                TreasureRewardInfo treasureRewardInfo = new TreasureRewardInfo();
                treasureRewardInfo.reward_type = rewardInfo.reward_1;
                treasureRewardInfo.reward_value = rewardInfo.reward_1_num.ToString();
                Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Add(treasureRewardInfo);
            }

            //reward_2
            if (rewardInfo.reward_2 != 0)
            {
                TreasureRewardInfo treasureRewardInfo = new TreasureRewardInfo();
                treasureRewardInfo.reward_type = rewardInfo.reward_2;
                treasureRewardInfo.reward_value = rewardInfo.reward_2_num.ToString();
                Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Add(treasureRewardInfo);
            }

            //reward_3
            if (rewardInfo.reward_3 != 0)
            {
                TreasureRewardInfo treasureRewardInfo = new TreasureRewardInfo();
                treasureRewardInfo.reward_type = rewardInfo.reward_3;
                treasureRewardInfo.reward_value = rewardInfo.reward_3_num.ToString();
                Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Add(treasureRewardInfo);
            }

            //reward_4
            if (rewardInfo.reward_4 != 0)
            {
                TreasureRewardInfo treasureRewardInfo = new TreasureRewardInfo();
                treasureRewardInfo.reward_type = rewardInfo.reward_4;
                treasureRewardInfo.reward_value = rewardInfo.reward_4_num.ToString();
                Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Add(treasureRewardInfo);
            }

            //reward_5
            if (rewardInfo.reward_5 != 0)
            {
                TreasureRewardInfo treasureRewardInfo = new TreasureRewardInfo();
                treasureRewardInfo.reward_type = rewardInfo.reward_5;
                treasureRewardInfo.reward_value = rewardInfo.reward_5_num.ToString();
                Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Add(treasureRewardInfo);
            }

        }
    }
    /// <summary>
    /// Posts the game_end_tbox command and hides the loading animation as soon as any reply
    /// arrives. Only the entry at index 0 with id 0 is read: it may set updateExist, and for
    /// treasure levels 5 and 10 its result object goes to DataParseForUnity_treasureResult.
    /// isSuceesTreasureResult is cleared once that entry is handled, on parse errors and on network
    /// error.
    /// </summary>
    private void CallforGameResultTboxByBestHTTP(string message) //tBox 게임 결과 호출
    {
        ServerProxy serverProxy = new ServerProxy();
        serverProxy.SendMessage(serverURL, message, Instance.retry, Instance.connectionTimeout, Instance.timeout, (response, cmd, retry) =>
        {
            JSONObject jsonObject = new JSONObject(response.DataAsText);

            Debug.Log("Game End tbox : " + response.DataAsText);
            // Hidden before the checks, so parse failures and success both leave the animation
            // off.
            ShowLoadingAnimation(false);
            if (jsonObject == null)
            {
                SendJsonError(cmd, retry);
                isSuceesTreasureResult = false;
            }
            else if (jsonObject.list == null)
            {
                SendJsonListError(cmd, retry);
                isSuceesTreasureResult = false;
            }

            if (jsonObject != null && jsonObject.list != null)
            {
                for (int i = 0; i < jsonObject.list.Count; i++)
                {
                    // The same id-equals-position rule as the normal result reply, although only
                    // index 0 is acted on.
                    if (jsonObject.list[i].keys.Contains("result") && jsonObject.list[i]["id"].i == i)
                    {
                        if (i == 0)
                        {
                            if (jsonObject.list[i].keys.Contains("check_update"))
                            {
                                if (jsonObject.list[i]["check_update"].str == "1")
                                {
                                    GameGlobalData.updateExist = true;
                                }
                                else
                                {
                                    GameGlobalData.updateExist = false;
                                }
                            }

                            // Reward parsing uses the globally tracked NowPlayTreasureLevel, not
                            // the level argument given to GameResulttBox.
                            if (GameGlobalData.NowPlayTreasureLevel == 5 || GameGlobalData.NowPlayTreasureLevel == 10)
                            {
                                DataParseForUnity_treasureResult(jsonObject.list[i]["result"].ToString());
                            }

                            isSuceesTreasureResult = false;
                        }
                    }
                }
            }
        }, (errorCode) =>
        {
            Debug.Log("error");
            isSuceesTreasureResult = false;
            ShowLoadingAnimation(false);
        });
    }



    /// <summary>
    /// Loads the scene named "Ingame" by name.
    /// </summary>
    void StartCallback()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Ingame");
    }

    /// <summary>
    /// Hides the loading animation and sends a network log tagged with code 40, the command and the
    /// retry count, in the form "[cmd]_40_JsonError_2" for retry 2.
    /// </summary>
    void SendJsonError(string cmd, int retry)
    {
        ShowLoadingAnimation(false);
        Debug.Log("[ServerProxy] JsonError_ : " + cmd);
        Singleton<NetworkManager>.Instance.SendNetworkLog(string.Format("[{0}]_40_JsonError_{1}", cmd, retry), "0");
    }

    /// <summary>
    /// Same as SendJsonError but with code 41, for a reply that parsed without a list.
    /// </summary>
    void SendJsonListError(string cmd, int retry)
    {
        ShowLoadingAnimation(false);
        Debug.Log("[ServerProxy] JsonListError_ : " + cmd);
        Singleton<NetworkManager>.Instance.SendNetworkLog(string.Format("[{0}]_41_JsonListError_{1}", cmd, retry), "0");
    }

    /// <summary>
    /// Only writes an error log; the arguments are not used.
    /// </summary>
    void CheckVersionIsValid(string result, string cmd, int retry)
    {
        Debug.LogError("여기로 진입 안됨. 호출되는 로직 제거됨. 들어오면 오류");
    }

    /// <summary>
    /// Walks a JSON tree depth-first and, for each ca_uid key in any object, stores its string in
    /// GameGlobalData and LocalDataManager and passes it to AppsFlyer.setCustomerUserID. Children
    /// are visited after the key check, so a ca_uid found deeper, or later in the walk, overwrites
    /// an earlier one. Values that are neither objects nor arrays end the recursion.
    /// </summary>
    void ParseIDs(JSONObject obj)
    {
        switch (obj.type)
        {
            case JSONObject.Type.OBJECT:
                for (int i = 0; i < obj.list.Count; i++)
                {
                    string key = obj.keys[i];
                    JSONObject j = obj.list[i];

                    if (key == "ca_uid")
                    {
                        GameGlobalData.SetCAUID(j.str);
                        LocalDataManager.Instance.SetCAUID(j.str);
                        AppsFlyer.setCustomerUserID(j.str);
                    }

                    // Recurses into every value, including the ca_uid value itself.
                    ParseIDs(j);
                }
                break;
            case JSONObject.Type.ARRAY:
                foreach (JSONObject j in obj.list)
                {
                    ParseIDs(j);
                }
                break;
        }
    }

    /// <summary>
    /// Makes sure the list holds items with iid 2, 3, 4, 5 and 15 by appending a zero-count entry
    /// for each one that is missing. Existing entries are not changed and duplicates are not
    /// removed; for example, a list with iids 2 and 15 gains 3, 4 and 5, in that order.
    /// </summary>
    void CheckInGameItem(List<MyItem_Json> items)
    {
        bool has_item_2 = false;
        bool has_item_3 = false;
        bool has_item_4 = false;
        bool has_item_5 = false;
        bool has_item_15 = false;

        for (int i = 0; i < items.Count; i++)
        {
            if (items[i].iid == 2)
                has_item_2 = true;
            if (items[i].iid == 3)
                has_item_3 = true;
            if (items[i].iid == 4)
                has_item_4 = true;
            if (items[i].iid == 5)
                has_item_5 = true;
            if (items[i].iid == 15)
                has_item_15 = true;
        }

        if (!has_item_2)
        {
            MyItem_Json item = new MyItem_Json();
            item.iid = 2;
            item.item_cnt = 0;
            // updateCount is set to match item_cnt, so subscribers to the reactive value see 0.
            item.updateCount.Value = item.item_cnt;
            items.Add(item);
        }
        if (!has_item_3)
        {
            MyItem_Json item = new MyItem_Json();
            item.iid = 3;
            item.item_cnt = 0;
            item.updateCount.Value = item.item_cnt;
            items.Add(item);
        }
        if (!has_item_4)
        {
            MyItem_Json item = new MyItem_Json();
            item.iid = 4;
            item.item_cnt = 0;
            item.updateCount.Value = item.item_cnt;
            items.Add(item);
        }
        if (!has_item_5)
        {
            MyItem_Json item = new MyItem_Json();
            item.iid = 5;
            item.item_cnt = 0;
            item.updateCount.Value = item.item_cnt;
            items.Add(item);
        }
        if (!has_item_15)
        {
            MyItem_Json item = new MyItem_Json();
            item.iid = 15;
            item.item_cnt = 0;
            item.updateCount.Value = item.item_cnt;
            items.Add(item);
        }
    }
    /// <summary>
    /// Merges a server item list into userInfo.myItemList by iid: existing items take the new
    /// item_cnt, and unknown iids are appended. updateCount is pushed in both cases so subscribers
    /// are notified. Items missing from the server list keep their old counts. userInfo must be
    /// non-null.
    /// </summary>
    void UpdateMyItems(JSONObject itemListFromServer)
    {
        if (userInfo.myItemList == null)
        {
            userInfo.myItemList = new List<MyItem_Json>();
        }

        foreach (JSONObject itemObj in itemListFromServer.list)
        {
            // Each element is converted separately with JsonUtility before the iid lookup.
            MyItem_Json updatedItem = JsonUtility.FromJson<MyItem_Json>(itemObj.ToString());
            MyItem_Json myItem = userInfo.myItemList.Find(item => { return item.iid == updatedItem.iid; });
            if (myItem != null)
            {
                myItem.item_cnt = updatedItem.item_cnt;
                myItem.updateCount.Value = myItem.item_cnt;
            }
            else
            {
                updatedItem.updateCount.Value = updatedItem.item_cnt;
                userInfo.myItemList.Add(updatedItem);
            }
        }
    }
    /// <summary>
    /// Copies recognised keys from a server object into the existing userInfo; unknown keys are
    /// ignored. Nothing happens when the object, its list or userInfo is null. Numeric fields are
    /// read with int.Parse on the value's string, which throws when that string is not an integer.
    /// </summary>
    void SetUserInfo(JSONObject obj)
    {
        if (obj == null || obj.list == null || userInfo == null) return;
        for (int i = 0; i < obj.list.Count; i++)
        {
            string key = obj.keys[i];
            JSONObject j = obj.list[i];

            if (key.Equals("ca_uid"))
            {
                userInfo.ca_uid = j.str;
            }
            if (key.Equals("fb_uid"))
            {
                userInfo.fb_uid = j.str;
            }
            if (key.Equals("game_level"))
            {
                userInfo.game_level = int.Parse(j.str);
            }
            if (key.Equals("star_point"))
            {
                userInfo.star_point = int.Parse(j.str);
            }
            if (key.Equals("gold_star_point"))
            {
                userInfo.gold_star_point = int.Parse(j.str);
            }
            if (key.Equals("crystal_star_point"))
            {
                userInfo.crystal_star_point = int.Parse(j.str);
            }
            if (key.Equals("coin"))
            {
                userInfo.coin = int.Parse(j.str);
                // updateCoin is pushed so that subscribers receive the new coin value.
                userInfo.updateCoin.Value = userInfo.coin;
            }
            if (key.Equals("fname"))
            {
                userInfo.fname = j.str;
            }
            if (key.Equals("name"))
            {
                userInfo.name = j.str;
            }
            if (key.Equals("league_honor_point"))
            {
                // The value is also copied into the player's own leagueMemberList entry, found by
                // ca_uid. The lookup uses userInfo.ca_uid as it stands at this point, so a ca_uid
                // appearing later in the same object is not used for it.
                userInfo.league_honor_point = int.Parse(j.str);

                if (leagueMemberList != null)
                {
                    var user = leagueMemberList.Find(item => item.ca_uid == userInfo.ca_uid);

                    if(user != null)
                    {
                        user.honor_point = userInfo.league_honor_point;
                    }
                }
                
            }
            if (key.Equals("fb_imgsrc"))
            {
                userInfo.fb_imgsrc = j.str;
            }
            if (key.Equals("pay_count"))
            {
                userInfo.pay_count = int.Parse(j.str);
            }

            if (key.Equals("reg_since_ago"))
            {
                userInfo.reg_since_ago = int.Parse(j.str);
            }

            if (key.Equals("pay_price"))
            {
                userInfo.pay_price = int.Parse(j.str);
            }
            if (key.Equals("vip_grade"))
            {
                userInfo.vip_grade = j.str;
            }
        }
    }

    /// <summary>
    /// Builds a new UserInfo from a server object, returning null for a null object or list. Keys
    /// are matched through an else-if chain. When isMy is true, a second chain stores payment,
    /// install, login and game-count values into fields of this manager rather than into the
    /// returned object.
    /// </summary>
    UserInfo ParseUserInfo(JSONObject obj, bool isMy = false)
    {
        if (obj == null || obj.list == null) return null;

        UserInfo userInfo = new UserInfo();

        for (int i = 0; i < obj.list.Count; i++)
        {
            string key = obj.keys[i];
            JSONObject j = obj.list[i];
            if (key.Equals("ca_uid"))
            {
                // A ca_uid of "none" is skipped, leaving the field at its default.
                if (j.str != "none")
                {
                    userInfo.ca_uid = j.str;
                }
            }
            else if (key.Equals("fb_uid"))
            {
                userInfo.fb_uid = j.str;
            }
            else if (key.Equals("game_level"))
            {
                userInfo.gameLevel = int.Parse(j.str);
            }
            else if (key.Equals("star_point"))
            {
                userInfo.starPoint = int.Parse(j.str);
            }
            else if (key.Equals("gold_star_point"))
            {
                userInfo.goldPoint = int.Parse(j.str);
            }
            else if (key.Equals("coin"))
            {
                userInfo.coin = int.Parse(j.str);
            }
            else if (key.Equals("fname"))
            {
                userInfo.fname = j.str;
            }
            else if (key.Equals("name"))
            {
                userInfo.name = j.str;
            }
            else if (key.Equals("fb_imgsrc"))
            {
                userInfo.fbImgsrc = j.str;
            }
            else if (key.Equals("life_remain_time"))
            {
                // life_remain_time is stored in sendAbleTime.
                userInfo.sendAbleTime = int.Parse(j.str);
            }
            // This chain runs for every key, independently of the first chain.
            if (isMy)
            {
                if (key.Equals("pay_count"))
                {
                    pay_count = int.Parse(j.str);
                }
                else if (key.Equals("pay_price"))
                {
                    pay_price = int.Parse(j.str);
                }
                else if (key.Equals("is_new"))
                {
                    is_new_player = j.str;
                }
                else if (key.Equals("reg_since_ago"))
                {
                    days_last_install = int.Parse(j.str);
                }
                else if (key.Equals("last_pay_since_ago"))
                {
                    days_purchase_after = int.Parse(j.str);
                }
                else if (key.Equals("last_login_since_ago"))
                {
                    days_last_login = int.Parse(j.str);
                }
                else if (key.Equals("reg_date"))
                {
                    date_install = j.str;
                }
                else if (key.Equals("game_success_count"))
                {
                    game_success_count = j.str;
                }
                else if (key.Equals("game_fail_count"))
                {
                    game_fail_count = j.str;
                }
                else if (key.Equals("game_again_count"))
                {
                    game_again_count = j.str;
                }
                else if (key.Equals("game_again_success_count"))
                {
                    game_again_success_count = j.str;
                }
                else if (key.Equals("game_again_fail_count"))
                {
                    game_again_fail_count = j.str;
                }
            }
        }

        return userInfo;
    }


    /// <summary>
    /// Linear search of friendsList that returns the first friend whose fb_uid matches, or null
    /// when none does. It reads userInfo.friends, so userInfo and its friends list must both be
    /// non-null.
    /// </summary>
    public UserInfo_Jons GetUserInfoByFBUid(string fb_uid)
    {
        for (int i = 0; i < friendsList.Count; i++)
        {
            if (friendsList[i].fb_uid == fb_uid)
            {
                return friendsList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Posts each non-null entry of data as a form field to serverURL with BestHTTP; null values
    /// are left out and logged as warnings. finishedDelegate defaults to null, and the request is
    /// sent either way.
    /// </summary>
    void RequestSend(Dictionary<string, string> data, OnRequestFinishedDelegate finishedDelegate = null)
    {
        HTTPRequest httpRequest = new HTTPRequest(new Uri(serverURL), HTTPMethods.Post, finishedDelegate);
        foreach (KeyValuePair<string, string> keyValue in data)
        {
            if (keyValue.Value == null)
            {
                Debug.LogWarning(keyValue.Key + " value is null");
            }
            else
            {
                httpRequest.AddField(keyValue.Key, keyValue.Value);
            }
        }
        httpRequest.Send();
    }

    /// <summary>
    /// Sets isCheckTreasureNetwork, then batches get_tbox_info with id 0 and user_info with id 1 in
    /// that order and passes the JSON array text to CallforTreasureCheckByBestHTTP.
    /// </summary>
    public void SendCheckTreasure()
    {
        isCheckTreasureNetwork = true;
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "get_tbox_info");   //커맨드
        commandObj.AddField("id", 0);
        JSONObject paramObj = new JSONObject();
        // Both commands get the same identity fields, each added only for a CAUID other than
        // "none" or "off".
        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        commandObj.AddField("params", paramObj); //command에 담을 오브젝트

        JSONObject commandObj1 = new JSONObject();
        commandObj1.AddField("cmd", "user_info");   //커맨드
        commandObj1.AddField("id", 1);
        JSONObject paramObj1 = new JSONObject();
        if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref paramObj1);
        }
        commandObj1.AddField("params", paramObj1);

        JSONObject commandAll = new JSONObject();
        commandAll.Add(commandObj);
        commandAll.Add(commandObj1);

        CallforTreasureCheckByBestHTTP(commandAll.ToString());
    }
}
