/*
 * Sends gacha, item-use, item-buy and life-buy requests to the game server, then applies the
 * replies to player state, popups and analytics. Each request is a JSONObject with "cmd", a
 * numeric "id" and "params". The params get device, version and CAUID fields only when the stored
 * CAUID is neither "none" nor "off". Batches append user_info and user_item commands, so one round
 * trip also refreshes coins and items. Success handlers read reply entries by position, with entry
 * i answering the command sent with id i. ItemBuy leaves buyId, buyBundleId, diffItemCoin and
 * itemBuyHash in fields that its reply handler reads later, so a second ItemBuy before that reply
 * overwrites them.
 */
using System;
using BestHTTP;
using UnityEngine;

public partial class NetworkManager : Singleton<NetworkManager>
{
    /// <summary>
    /// Fetches the gacha state for a prebuilt message. On success, reply entry 0 supplies the
    /// free-gacha countdown, the sale and paid-gacha counters and the tutorial fields. Entry 1 is
    /// handed as text to DataParseForUnity_GachaRewardItem. Both delegates end by setting
    /// GameGlobalData.isCompleteGachaNetwork, so the flag turns true whether the call succeeded,
    /// failed to parse or failed in transport.
    /// </summary>
    private void CallforGetGachaByBestHTTP(string message)
    {
        new ServerProxy().SendMessage(this.serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry)
        {
            JSONObject reply = new JSONObject(response.DataAsText);
            if (reply == null)
            {
                // A malformed reply is reported with the command name and retry count, but nothing
                // returns here. Control still reaches the lobby tutorial check and the completion
                // flag below.
                this.SendJsonError(cmd, retry);
            }
            else if (reply.list == null)
            {
                this.SendJsonListError(cmd, retry);
            }
            if (reply != null && reply.list != null)
            {
                // Only the first two entries are used; entries at index 2 and above are walked but
                // ignored.
                for (int i = 0; i < reply.list.Count; i++)
                {
                    if (i == 0)
                    {
                        // Each field is taken only if entry 0 has that key and its "id" value is
                        // 0, matching the command it answers. An absent key leaves the previously
                        // stored field value untouched.
                        if (reply.list[i].keys.Contains("gacha_remain_time") && reply.list[i]["id"].i == i)
                        {
                            // This success flag is raised only when the countdown field is
                            // present, not merely when the reply parses.
                            GameGlobalData.isSuccessGachaNetwork = true;
                            // ToString() serializes the node and int.Parse reads that text, so a
                            // value that does not serialize to plain digits throws a
                            // FormatException inside the callback.
                            this.freeGachaRemaintime = int.Parse(reply.list[i]["gacha_remain_time"].ToString());
                        }
                        if (reply.list[i].keys.Contains("sale_pay_gacha") && reply.list[i]["id"].i == i)
                        {
                            this.salePayGacha = int.Parse(reply.list[i]["sale_pay_gacha"].ToString());
                        }
                        if (reply.list[i].keys.Contains("paid_gacha_count") && reply.list[i]["id"].i == i)
                        {
                            this.paidGachaCount = int.Parse(reply.list[i]["paid_gacha_count"].ToString());
                        }
                        if (reply.list[i].keys.Contains("is_tutorial") && reply.list[i]["id"].i == i)
                        {
                            this.is_tutorial = int.Parse(reply.list[i]["is_tutorial"].ToString());
                        }
                        if (reply.list[i].keys.Contains("gacha_free_since_ago") && reply.list[i]["id"].i == i)
                        {
                            // Unlike the fields above, this one parses the node's string content
                            // (.str) rather than its serialized form.
                            this.gacha_free_since_ago = int.Parse(reply.list[i]["gacha_free_since_ago"].str);
                        }
                    }
                    else if (i == 1)
                    {
                        this.DataParseForUnity_GachaRewardItem(reply.list[i].ToString());
                    }
                }
            }
            // Runs after every success reply, parsed or not, so the lobby re-evaluates the gacha
            // tutorial with whatever is_tutorial value is now stored.
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.CheckGachaTutorial();
            }
            GameGlobalData.isCompleteGachaNetwork = true;
        }, delegate (int errorCode)
        {
            // A transport failure hides the loading indicator and still marks the gacha request
            // complete, so the completion flag does not depend on success.
            this.ShowLoadingAnimation(false, false);
            Debug.Log("error");
            GameGlobalData.isCompleteGachaNetwork = true;
        }, "8888_ITEM_USE");
    }

    /// <summary>
    /// Sends a three-command batch (set_gacha, user_info, user_item) and calls OnSuccess only if
    /// the reply has four entries that each report "success" true. If the stored CAUID is "none" or
    /// "off", the method hides the loading indicator and returns before sending, and neither
    /// callback runs. A valid reply refreshes the gacha counters and reward list from entry 0, the
    /// user info from entry 1 and the item list from entry 2.
    /// </summary>
    public void SetGachaStatus(GachaType gachaType, int price, Action OnSuccess, Action OnFail)
    {
        // The indicator shown here is hidden on each failure and success path of the reply handler
        // and on the early return below.
        this.ShowLoadingAnimation(true, true);
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "set_gacha");
        commandObj.AddField("id", 0);

        JSONObject paramObj = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        else
        {
            this.ShowLoadingAnimation(false, false);
            return;
        }
        // The flag is the enum's integer value sent as a string; a GachaType whose value is 2 is
        // sent as "2".
        paramObj.AddField("flag", ((int)gachaType).ToString());
        commandObj.AddField("params", paramObj);


        JSONObject commandObj1 = new JSONObject();
        commandObj1.AddField("cmd", "user_info");
        commandObj1.AddField("id", 1);
        JSONObject paramObj1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj1);
        }

        commandObj1.AddField("params", paramObj1);

        JSONObject commandObj2 = new JSONObject();
        commandObj2.AddField("cmd", "user_item");
        commandObj2.AddField("id", 2);
        JSONObject paramObj2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj2);
        }

        commandObj2.AddField("params", paramObj2);

        // Commands are added in id order 0, 1, 2, which the reply handler relies on when it reads
        // entries by index.
        var global = new JSONObject();
        global.Add(commandObj);
        global.Add(commandObj1);
        global.Add(commandObj2);

        Debug.Log(global.ToString());

        new ServerProxy().SendMessage(this.serverURL, global.ToString(),
            Singleton<NetworkManager>.Instance.retry,
            Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout,
            delegate (HTTPResponse response, string cmd, int retry)
            {
                JSONObject reply = new JSONObject(response.DataAsText);

                // Four entries are required although three commands are sent; the fourth carries
                // the flag read below as successGachaRewardItem. Any other count calls OnFail and
                // stops.
                if (reply == null || reply.list == null || reply.list.Count != 4)
                {
                    OnFail();
                    ShowLoadingAnimation(false, false);
                    return;
                }
                // Each entry must contain a "success" key before its .b value is read.
                if (!reply.list[0].keys.Contains("success") ||
                    !reply.list[1].keys.Contains("success") ||
                    !reply.list[2].keys.Contains("success") ||
                    !reply.list[3].keys.Contains("success"))
                {
                    OnFail();
                    ShowLoadingAnimation(false, false);
                    return;
                }

                bool successSetGacha = reply.list[0]["success"].b;
                bool successUserInfo = reply.list[1]["success"].b;
                bool successUserItem = reply.list[2]["success"].b;
                bool successGachaRewardItem = reply.list[3]["success"].b;

                // A single false flag fails the whole batch, so none of the returned data is
                // applied.
                if (!successSetGacha ||
                    !successUserInfo ||
                    !successUserItem ||
                    !successGachaRewardItem)
                {
                    OnFail();
                    ShowLoadingAnimation(false, false);
                    return;
                }
                // The null and list checks report through SendJsonError or SendJsonListError but
                // do not return. The user info and items below are still applied, and OnSuccess
                // still runs.
                JSONObject gachaEntry = reply.list[0];
                if (gachaEntry == null)
                {
                    this.SendJsonError(cmd, retry);
                }
                else if (gachaEntry.list == null)
                {
                    this.SendJsonListError(cmd, retry);
                }
                else
                {
                    string strdata = gachaEntry.ToString();
                    // The counters below are copied from myAllRewardList after this parse, not
                    // read from the JSON directly. Each one is overwritten only when entry 0 has
                    // the matching key.
                    DataParseForUnity_MyGachaReward(strdata);

                    if (reply.list[0].keys.Contains("gacha_remain_time"))
                    {
                        freeGachaRemaintime = myAllRewardList.gacha_remain_time;
                    }
                    if (reply.list[0].keys.Contains("sale_pay_gacha"))
                    {
                        Debug.Log(myAllRewardList.sale_pay_gacha);

                        salePayGacha = myAllRewardList.sale_pay_gacha;
                    }
                    if (reply.list[0].keys.Contains("paid_gacha_count"))
                    {
                        Debug.Log("paid_gacha_count " + myAllRewardList.paid_gacha_count);

                        paidGachaCount = myAllRewardList.paid_gacha_count;
                    }
                    // Replaces the current reward list with the one from this reply.
                    myGachaRewardList = myAllRewardList.reward;

                }

                if (successUserInfo)
                {
                    SetUserInfo(reply.list[1]["result"]);
                }
                // UpdateMyItems must run before CheckInGameItem, which reads userInfo.myItemList
                // after it has been rebuilt from entry 2.
                var userJson = reply.list[2]["result"];
                UpdateMyItems(userJson);
                CheckInGameItem(userInfo.myItemList);
                ShowLoadingAnimation(false, false);

                // OnSuccess runs after the loading indicator is hidden and all state is updated,
                // so the caller sees the refreshed values.
                OnSuccess();
            },

            delegate (int errorCode)
            {
                // Transport failures reach the caller only through OnFail.
                OnFail();
            }, "8888_COIN_BUY");
    }

    /// <summary>
    /// Builds one GachRewardList by walking the object's keys and values in parallel, where keys[i]
    /// names list[i]. Only "mid", "reward_id" and "reward_num" are read, each from the node's
    /// string content; any other key is skipped. A missing key leaves that field as the new object
    /// set it. For {"mid":"7","reward_id":"3","reward_num":"10"} the result has mid 7, reward_id 3
    /// and reward_num 10.
    /// </summary>
    GachRewardList ParseGachaReward(JSONObject itemListJson)
    {
        GachRewardList myReward = new GachRewardList();
        // A null list on itemListJson throws here, and a value that is not a digit string makes
        // int.Parse throw.
        for (int i = 0; i < itemListJson.list.Count; i++)
        {
            string key = itemListJson.keys[i];
            JSONObject j = itemListJson.list[i];
            if (key.Equals("mid"))
            {
                myReward.mid = int.Parse(j.str);
            }
            else if (key.Equals("reward_id"))
            {
                myReward.reward_id = int.Parse(j.str);
            }
            else if (key.Equals("reward_num"))
            {
                myReward.reward_num = int.Parse(j.str);
            }
        }
        return myReward;
    }

    /// <summary>
    /// Records one use of an in-game item. It updates play counters and analytics for the known
    /// item ids and lowers the local item count at once. It then either sends an item_use command
    /// or, when offline or without a usable CAUID, queues the params for later. The count is
    /// lowered before any server reply, and nothing here restores it if the request fails.
    /// </summary>
    public void ItemUse(int iid)
    {
        // Stays 0 for any iid other than 2, 3, 4, 5 or 15. Those other ids skip the counters and
        // history below but still send the command, log a spend event with 0 and lower the count.
        int item_FIID = 0;

        // Each known id raises its own GameManager counter, sends an item-used event and adds one
        // entry to the use history. The ids are tested independently, but a value can match only
        // one branch.
        if (iid == 2)
        {
            item_FIID = 2;
            Singleton<GameManager>.Instance.item1Cnt++;
            Singleton<FacebookManager>.Instance.SendAppEventItemUSED("Ingame Item - Punch Gun", 2);
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.PUNCH_GUN);
        }
        if (iid == 3)
        {
            item_FIID = 3;
            Singleton<GameManager>.Instance.item2Cnt++;
            Singleton<FacebookManager>.Instance.SendAppEventItemUSED("Ingame Item - Dart", 3);
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.SHOVEL);
        }
        if (iid == 4)
        {
            item_FIID = 4;
            Singleton<GameManager>.Instance.item3Cnt++;
            Singleton<FacebookManager>.Instance.SendAppEventItemUSED("Ingame Item - Net Gun", 4);
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.DART);
        }
        if (iid == 5)
        {
            item_FIID = 5;
            Singleton<GameManager>.Instance.item4Cnt++;
            Singleton<FacebookManager>.Instance.SendAppEventItemUSED("Ingame Item - Shuffle", 5);
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.NET_GUN);
        }
        if (iid == 15)
        {
            item_FIID = 15;
            Singleton<GameManager>.Instance.item5Cnt++;
            Singleton<FacebookManager>.Instance.SendAppEventItemUSED("Ingame Item - Scissors", 15);
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.SISSORS);
        }

        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "item_use");
        commandObj.AddField("id", 0);

        JSONObject paramObj = new JSONObject();

        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj);
        }

        paramObj.AddField("iid", iid);
        // gid is the level being played. crystal is "1" in a challenge and "0" otherwise,
        // mirroring the analytics type chosen below.
        paramObj.AddField("gid", GameGlobalData.NowPlayLevel);
        paramObj.AddField("crystal", GameGlobalData.isChallenge == false ? "0" : "1");

        commandObj.AddField("params", paramObj);

        // Find returns null when the list has no item with this iid, and the decrement below would
        // then throw a NullReferenceException.
        MyItem_Json myItemJson = userInfo.myItemList.Find(delegate (MyItem_Json Item)
        {
            return Item.iid == iid;
        });
        myItemJson.item_cnt--;
        // updateCount.Value is kept equal to item_cnt after the decrement; a count of 3 becomes 2
        // in both.
        myItemJson.updateCount.Value = myItemJson.item_cnt;

        string type = GameGlobalData.isChallenge == false ? "GOLD_TROPHY_CHALLENGE" : "CRYSTAL_TROPHY_CHALLENGE";
        Singleton<FacebookManager>.Instance.SendAppEventItemSpend(GameGlobalData.NowPlayLevel, type, item_FIID);

        // When the device is offline or the CAUID is "none" or "off", only the params object is
        // queued as item_use offline data, not the full command. Otherwise the command is sent
        // now.
        if ((Application.internetReachability == NetworkReachability.NotReachable) || Singleton<LocalDataManager>.Instance.GetCAUID() == "none" ||
            Singleton<LocalDataManager>.Instance.GetCAUID() == "off")
        {
            Singleton<OfflineDataManager>.Instance.AddOfflineData(EnumOfflineDataType.item_use, paramObj);
        }
        else
        {
            CallforItemUseByBestHTTP(commandObj.ToString());
        }
    }

    /// <summary>
    /// Sends a single item_use command. ItemUse has already lowered the item count, so the success
    /// callback applies nothing from the reply. The error callback only hides the loading indicator
    /// and logs.
    /// </summary>
    private void CallforItemUseByBestHTTP(string message)
    {
            new ServerProxy().SendMessage(this.serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry)
            {
                float realtimeSinceStartup = Time.realtimeSinceStartup;
                
            }, delegate (int errorCode)
            {
                this.ShowLoadingAnimation(false, false);
                Debug.Log("error");
                
            }, "8888_ITEM_USE");
    }

    /// <summary>
    /// Starts a coin purchase of item iid in bundle bundleId. It stores buyId, buyBundleId and the
    /// pre-purchase coin total for the reply handler and creates a new hash. It sends item_buy with
    /// user_info and user_item, so the reply carries the updated coins and items. If offline data
    /// is waiting, the batch is kept in tempItemBuy and SendLocalData is called instead of sending
    /// it here.
    /// </summary>
    public void ItemBuy(int iid, int bundleId, string buyType = "normal")
    {
        ShowLoadingAnimation(true, true);
        buyId = iid;
        buyBundleId = bundleId;

        // For iid 1, the move-pack counters and history are updated when the request is made,
        // before the server answers.
        if (iid == 1)
        {
            Singleton<FacebookManager>.Instance.SendAppEventItemSpend("OutOfMove plus 5");
            GameGlobalData.move5ItemCount++;
            GameGlobalData.AddItemUseHistory(ITEM_USE_HISTORY_TYPE.MOVE_PACK);
        }

        // Coins before the purchase; the reply handler subtracts the refreshed coin total from
        // this to report coins spent.
        diffItemCoin = Singleton<NetworkManager>.Instance.userInfo.coin;
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "item_buy");
        commandObj.AddField("id", 0);

        JSONObject paramObj = new JSONObject();

        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        paramObj.AddField("iid", iid); paramObj.AddField("bundle_id", bundleId);
        paramObj.AddField("buy_type", buyType);

        // Only ids 2 to 5 carry the crystal flag; every other id, including 15, is sent without
        // it.
        if(iid == 2 || iid == 3 || iid == 4 || iid == 5)
        {
            paramObj.AddField("crystal", GameGlobalData.isChallenge == false ? "0" : "1");
        }
            // A fresh GUID per purchase is sent as "hash" and kept in itemBuyHash, which the reply
            // handler checks and then clears.
            itemBuyHash = Guid.NewGuid().ToString();
            paramObj.AddField("hash", itemBuyHash);

        // When NowPlayLevel is 0, the player's stored game_level is sent as gid instead.
        if (GameGlobalData.NowPlayLevel != 0)
        {
            paramObj.AddField("gid", GameGlobalData.NowPlayLevel);
        }
        else
        {
            paramObj.AddField("gid", userInfo.game_level);
        }
            
        commandObj.AddField("params", paramObj);

        JSONObject commandObj1 = new JSONObject();
        commandObj1.AddField("cmd", "user_info");
        commandObj1.AddField("id", 1);
        JSONObject paramObj1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj1);
        }

        commandObj1.AddField("params", paramObj1);

        JSONObject commandObj2 = new JSONObject();
        commandObj2.AddField("cmd", "user_item");
        commandObj2.AddField("id", 2);
        JSONObject paramObj2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj2);
        }

        commandObj2.AddField("params", paramObj2);

        var global = new JSONObject();
        global.Add(commandObj);
        global.Add(commandObj1);
        global.Add(commandObj2);

        // On this path the batch is not sent here; it stays in tempItemBuy with offLineSendPot set
        // to 2.
        if (Singleton<OfflineDataManager>.Instance.IsOfflineDataExist())
        {
            offLineSendPot = 2;
            tempItemBuy = global.ToString();
            SendLocalData(string.Empty);
        }
        else
        {
            CallforItemBuyByBestHTTP(global.ToString());
        }
    }

    /// <summary>
    /// Sends an item-buy batch. On a reply, it applies the user info and items, reports analytics
    /// for the item in buyId and tells whichever shop popup is open whether the purchase went
    /// through. resultCode ends as 1 unless entry 0 reports result_code 0 while itemBuyHash is
    /// empty. In that case the loop stops before entries 1 and 2 are applied. Both delegates clear
    /// itemBuyHash at the end.
    /// </summary>
    private void CallforItemBuyByBestHTTP(string message)
    {
        new ServerProxy().SendMessage(this.serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry)
        {
            Debug.Log("CallforItemBuyByBestHTTP : " + response.DataAsText);
            JSONObject reply = new JSONObject(response.DataAsText);
            // Starts at 1, the value the popup logic below reads as a completed purchase; only the
            // break below leaves it at 0.
            int resultCode = 1;
            if (reply == null)
            {
                this.SendJsonError(cmd, retry);
                // A system-error popup is queued as well, but processing continues to the
                // analytics and popup updates.
                POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_SYSTEM_ERROR);
            }
            else if (reply.list == null)
            {
                this.SendJsonListError(cmd, retry);
                POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_SYSTEM_ERROR);
            }

            if (reply != null && reply.list != null)
            {
                for (int i = 0; i < reply.list.Count; i++)
                {
                    // An entry is used only if it has "result" and its "id" equals its position,
                    // so entry 1 is handled as user_info and entry 2 as user_item.
                    if (reply.list[i].keys.Contains("result") && reply.list[i]["id"].i == i)
                    {
                        if (i == 0)
                        { //구매 관련 Return 값.
                            // result_code is read from its string content, so it must arrive as a
                            // digit string or int.Parse throws.
                            resultCode = int.Parse(reply.list[i]["result_code"].str);
                            // result_code 0 with an empty hash stops the loop here with resultCode
                            // 0, so the user info and items are not refreshed. Any other outcome
                            // resets resultCode to 1 and processing goes on.
                            if(resultCode == 0 && string.IsNullOrEmpty(itemBuyHash))
                            {
                                break;
                            }
                            resultCode = 1;
                        }
                        if (i == 1)
                        {
                            SetUserInfo(reply.list[i]["result"]);
                        }
                        else if (i == 2)
                        {
                            JSONObject itemJson = reply.list[i]["result"];
                            UpdateMyItems(itemJson);
                            CheckInGameItem(userInfo.myItemList);
                        }
                    }
                }
            }

            // The spend reported uses the coin total refreshed from entry 1: with diffItemCoin
            // 1000 and a new userInfo.coin of 880, it reports 120. If entry 1 was not applied, the
            // report is whatever difference coin already shows.
            if (buyId == 1)
            { // Move+ 아이템
                Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Move+", "Move+ Pack : 5 Moves(1)", COIN_CONSUME_SUBCATEGORY.MOVE_PLUS);
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("OutOfMove Plus5");
                Singleton<FacebookManager>.Instance.SendAppEventMovePurchase();
                // Treasure levels are recorded by treasure level number with the extra true
                // argument; other levels are recorded by NowPlayLevel.
                if (GameGlobalData.isTreauseLevel)
                {
                    Singleton<LocalDataManager>.Instance.UpdateBuyingMove5History(GameGlobalData.NowPlayTreasureLevel, true);
                }
                else
                {
                    Singleton<LocalDataManager>.Instance.UpdateBuyingMove5History(GameGlobalData.NowPlayLevel);
                }
            }

            else if (buyId == 2)
            { // punch gun 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Punch gun");
                // Indexes 0 to 4 in the purchase history stand for iids 2, 3, 4, 5 and 15. Ids 6,
                // 7 and 8 below are not written to it.
                this.SaveIngameItemPurchase(0, buyBundleId);

                // Bundles 1, 2 and 3 map to the 1-, 5- and 10-item pack labels; any other bundle
                // id sends no coin-consume event. The same pattern repeats for every item below.
                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Punch-gun Pack 1 : 1 Items(2)", COIN_CONSUME_SUBCATEGORY.PUNCH_GUN);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Punch-gun Pack 2 : 5 Items(2)", COIN_CONSUME_SUBCATEGORY.PUNCH_GUN);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Punch-gun Pack 3 : 10 Items(2)", COIN_CONSUME_SUBCATEGORY.PUNCH_GUN);
                }
            }

            else if (buyId == 3)
            { //sand shovel 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Sand shovel");
                this.SaveIngameItemPurchase(1, buyBundleId);

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Sand-Shovel Pack 1 : 1 Items(3)", COIN_CONSUME_SUBCATEGORY.SAND_SHOVEL);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Sand-Shovel Pack 2 : 5 Items(3)", COIN_CONSUME_SUBCATEGORY.SAND_SHOVEL);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Sand-Shovel Pack 3 : 10 Items(3)", COIN_CONSUME_SUBCATEGORY.SAND_SHOVEL);
                }
            }

            else if (buyId == 4)
            { //cross dart 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Cross dart");
                this.SaveIngameItemPurchase(2, buyBundleId);

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Cross-dart Pack 1 : 1 Items(4)", COIN_CONSUME_SUBCATEGORY.CROSS_DART);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Cross-dart Pack 2 : 5 Items(4)", COIN_CONSUME_SUBCATEGORY.CROSS_DART);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Cross-dart Pack 3 : 10 Items(4)", COIN_CONSUME_SUBCATEGORY.CROSS_DART);
                }
            }

            else if (buyId == 5)
            { //net gun 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Net gun");
                this.SaveIngameItemPurchase(3, buyBundleId);

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Net-Gun Pack 1 : 1 Items(5)", COIN_CONSUME_SUBCATEGORY.NET_GUN);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Net-Gun Pack 2 : 5 Items(5)", COIN_CONSUME_SUBCATEGORY.NET_GUN);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Net-Gun Pack 3 : 10 Items(5)", COIN_CONSUME_SUBCATEGORY.NET_GUN);
                }
            }

            else if (buyId == 6)
            { //시작 ufo 아이템
                // Ids 6, 7 and 8 send only the item-buy and coin-consume events, with no local
                // purchase history.
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Start Ufo");

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special UFO Pack 1 : 1 Items(6)", COIN_CONSUME_SUBCATEGORY.SPECIAL_UFO);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special UFO Pack 2 : 5 Items(6)", COIN_CONSUME_SUBCATEGORY.SPECIAL_UFO);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special UFO Pack 3 : 10 Items(6)", COIN_CONSUME_SUBCATEGORY.SPECIAL_UFO);
                }
            }

            else if (buyId == 7)
            { //시작 turtle 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Start Turtle");

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special Turtle Pack 1 : 1 Items(7)", COIN_CONSUME_SUBCATEGORY.SPECIAL_TURTLE);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special Turtle Pack 2 : 5 Items(7)", COIN_CONSUME_SUBCATEGORY.SPECIAL_TURTLE);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special Turtle Pack 3 : 10 Items(7)", COIN_CONSUME_SUBCATEGORY.SPECIAL_TURTLE);
                }
            }

            else if (buyId == 8)
            { //시작 +3 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Start Plus3");

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special 3Move Pack 1 : 1 Items(8)", COIN_CONSUME_SUBCATEGORY.SPECIAL_MOVE_PLUS_3);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special 3Move Pack 2 : 5 Items(8)", COIN_CONSUME_SUBCATEGORY.SPECIAL_MOVE_PLUS_3);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "Booster", "Special 3Move Pack 3 : 10 Items(8)", COIN_CONSUME_SUBCATEGORY.SPECIAL_MOVE_PLUS_3);
                }
            }

            else if (buyId == 15)
            { //가위 아이템
                Singleton<FacebookManager>.Instance.SendAppEventItemBuy("Scissors");
                this.SaveIngameItemPurchase(4, buyBundleId);

                if (buyBundleId == 1)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Scissors Pack 1 : 1 Items(15)", COIN_CONSUME_SUBCATEGORY.SCISSORS);
                }
                else if (buyBundleId == 2)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Scissors Pack 2 : 5 Items(15)", COIN_CONSUME_SUBCATEGORY.SCISSORS);
                }
                else if (buyBundleId == 3)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventConsumeCoin((diffItemCoin - Singleton<NetworkManager>.Instance.userInfo.coin), "In-Game Item", "Scissors Pack 3 : 10 Items(15)", COIN_CONSUME_SUBCATEGORY.SCISSORS);
                }
            }
            

            // Popup updates depend on the scene and the current popup. In game, the continue popup
            // is told of completion regardless of resultCode, and the item shop either confirms or
            // closes. In the lobby, the item shop and the coin recommendation popup do the same.
            ShowLoadingAnimation(false, false);
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.POPUP_CONTINUE)
                {
                    PopupSingleton<ContinuePopup>.Instance.OnBuyComplete();
                }
                if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.POPUP_ITEM_SHOP)
                {
                    if (resultCode == 1)
                    {
                        PopupSingleton<ItemShopPopup>.Instance.OnItemBuySuccessed();
                    }
                    else
                    {
                        PopupSingleton<ItemShopPopup>.Instance.Close();
                    }
                }
            }
            // The lobby checks use GetNowPopupState(), while the in-game checks read POPUP_STATE
            // directly.
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE && POPUP_DEFINE.GetNowPopupState() == POPUP_DEFINE.POPUP_LOBBY_ITEM_SHOP)
            {
                if (resultCode == 1)
                {
                    PopupSingleton<LobbyItemShopPopup>.Instance.OnItemBuySuccessed();
                }
                else
                {
                    PopupSingleton<LobbyItemShopPopup>.Instance.Close();
                }
            }
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE && POPUP_DEFINE.GetNowPopupState() == (int)POPUP_DEFINE.ORDER.COIN_RECOMMEND)
            {
                if (resultCode == 1)
                {
                    PopupSingleton<LobbyItemRecommedPopup>.Instance.OnItemBuySuccessed();
                }
                else
                {
                    PopupSingleton<LobbyItemRecommedPopup>.Instance.Close1();
                }
            }
            // The hash is cleared after every reply; the next ItemBuy sets a new one.
            itemBuyHash = string.Empty;
        }, delegate (int errorCode)
        {
            // On transport failure, the hash is cleared and the loading indicator hidden before
            // any popup is told.
            Debug.Log("CallforItemBuyByBestHTTP : failed");
            Debug.Log("error");
            this.ShowLoadingAnimation(false, false);
            itemBuyHash = string.Empty;
            // In game, only an open item shop is told of the failure. In the lobby,
            // LobbyItemShopPopup is told whatever popup is showing.
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE && POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.POPUP_ITEM_SHOP)
            {
                PopupSingleton<ItemShopPopup>.Instance.OnItemBuyFailed();
            }
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                PopupSingleton<LobbyItemShopPopup>.Instance.OnItemBuyFailed();
            }
        }, "8888_ITEM_BUY");
    }

    /// <summary>
    /// Records a bought pack in local history under the current level, converting the bundle id to
    /// an item count. Bundle 2 gives 5, bundle 3 gives 10, and any other id, including 1, gives 1.
    /// For index 2 and bundle 3, 10 is added for NowPlayLevel.
    /// </summary>
    private void SaveIngameItemPurchase(int index, int bundleID)
    {
        int input = 1;

        if (bundleID == 2)
        {
            input = 5;
        }
        else if (bundleID == 3)
        {
            input = 10;
        }

        Singleton<LocalDataManager>.Instance.UpdateInGameItemPurchaseHistory((GameGlobalData.NowPlayLevel), index, input);
    }

    /// <summary>
    /// Buys a life with coins. It snapshots the coin total into diffItemCoin and sends life_buy
    /// (iid 1 with a new GUID in heartBuyHash) batched with user_info, passing the text to
    /// CallforLifeBuyByBestHTTP. Unlike ItemBuy, it does not check for queued offline data and has
    /// no user_item command. It still sends when the CAUID is "none" or "off", just without the
    /// device fields.
    /// </summary>
    public void SendLifeBuy()
    {
        // diffItemCoin is the same field ItemBuy uses, so a life buy and an item buy in flight
        // together share one snapshot.
        diffItemCoin = Singleton<NetworkManager>.Instance.userInfo.coin;
        ShowLoadingAnimation(true, true);
        JSONObject commandObj = new JSONObject();
        commandObj.AddField("cmd", "life_buy");
        commandObj.AddField("id", 0);

        JSONObject paramObj = new JSONObject();

        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj);
        }
        paramObj.AddField("iid", 1);
            heartBuyHash = Guid.NewGuid().ToString();
            paramObj.AddField("hash", heartBuyHash);

        commandObj.AddField("params", paramObj);

        JSONObject commandObj1 = new JSONObject();
        commandObj1.AddField("cmd", "user_info");
        commandObj1.AddField("id", 1);
        JSONObject paramObj1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" &&
            Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            this.AddDeviceAndVersionAndCAUID(ref paramObj1);
        }

        commandObj1.AddField("params", paramObj1);

        var global = new JSONObject();
        global.Add(commandObj);
        global.Add(commandObj1);

        CallforLifeBuyByBestHTTP(global.ToString());
    }
}
