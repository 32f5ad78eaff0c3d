/*
 * Builds purchase, privacy, push-setting and event requests for the game server and handles the
 * replies. Purchase requests are sent as one JSON array: the purchase command at id 0, then
 * user_info at id 1, and for packages user_item at id 2. The reply handlers read the results by
 * position and refresh user state from whichever entries succeeded. Analytics events are logged
 * and OnSuccess is called only when every entry succeeded; otherwise the failure goes to
 * SendAppEventIAPFail and OnFail is called. CreateReqBuyPackage stores prevCoin before sending,
 * and the package handlers subtract it from the refreshed coin count. SetGDPR and
 * ReqIosPushSetting wrap Request so that both the reply path and the error path emit one value and
 * then complete.
 */
using JsonFx.Json;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using DG.Tweening;
using System.Xml.Serialization;
using BestHTTP;
using System.IO;
using System.Linq;
using Debug = UnityEngine.Debug;
using Dorteria.GDPR;
using UnityEngine.Purchasing;


public partial class NetworkManager : Singleton<NetworkManager>
{
    #region ***** 요청들 *****

    /// <summary>
    /// 개인정보보호 상태값 전송
    /// </summary>
    private IObservable<bool> SetGDPR(GDPR_STATUS status)
    {
        // Observable.Create defers the work, so nothing is sent until someone subscribes, and each
        // new subscription sends the request again.
        return Observable.Create<bool>(observer =>
        {
            JSONObject reqJson = new JSONObject();
            reqJson.AddField("cmd", "set_gdpr");
            reqJson.AddField("id", 0);

            JSONObject paramJson = new JSONObject();
            paramJson.SetCAUID();
            // The status is sent as its integer enum value, so reordering or renumbering
            // GDPR_STATUS changes what the server receives.
            paramJson.AddField("status", (int)status);
            // The locale comes from shared global state, so it must be set in GameGlobalData
            // before subscribing.
            paramJson.AddField("locale", GameGlobalData.gdprLocale);

            reqJson.AddField("params", paramJson);

            this.Request(reqJson).Subscribe(
                result =>
                {
                    // Success defaults to false. A null reply, an empty list, a null first entry
                    // or a missing "success" key all give false instead of throwing. For example,
                    // [{"success":true}] gives true and [] gives false.
                    bool success = false;
                    if (result != null && result.list != null && result.list.Count > 0 && result.list[0] != null)
                    {
                        var successJson = result.list[0];
                        if (successJson.keys != null && successJson.keys.Contains("success"))
                        {
                            success = (bool)successJson["success"];
                        }
                    }
                    // Exactly one value is emitted before completion, so a subscriber can treat
                    // the first OnNext as the final answer.
                    observer.OnNext(success);
                    observer.OnCompleted();
                }, e =>
                {
                    // The error is logged and turned into false, so subscribers never receive
                    // OnError from this observable.
                    Debug.LogError(e.Message);
                    observer.OnNext(false);
                    observer.OnCompleted();
                });

            // The empty disposable means unsubscribing does not cancel the inner Request; its
            // callbacks still run and still push to the observer.
            return Disposable.Create(() => { });
        });
    }

    /// <summary>
    /// 보낼 수 없었던 개인정보보호 상태의 재전송시도를 백그라운드에서 진행
    /// </summary>
    /// <param name="status">개인정보보호 상태</param>
    private void BackgroundSave(GDPR_STATUS status)
    {
        // The coroutine runs on this MonoBehaviour, so it stops if the object is destroyed or its
        // GameObject is deactivated before the wait ends.
        StartCoroutine(gdprSaver(status));
    }

    /// <summary>
    /// 1분 후에 재전송을 시도하는 코루틴
    /// </summary>
    private IEnumerator gdprSaver(GDPR_STATUS status)
    {
        // WaitForSeconds counts scaled time, so a Time.timeScale of 0 holds the retry until the
        // time scale is raised again.
        yield return new WaitForSeconds(60);
        // If the device is still offline after the wait, this coroutine does not schedule another
        // attempt and the status is not sent from here.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            UploadGDPRStatus(status);
        }
    }

    #endregion

    // ===================== 보류 =====================
    public void SendBuyCoin(PurchaseEventArgs _purchaseEvt, string coinId, int cid, Action OnSuccess, Action OnFail)
    {
        // The request string is built before any network call. If the receipt has no "Payload"
        // key, CreateReqBuyCoin throws here and no callback runs.
        string jsonStr = CreateReqBuyCoin(_purchaseEvt, coinId, cid);
        ServerProxy proxy = new ServerProxy();
        // The proxy gets the singleton's retry count and both timeouts, then a reply delegate, an
        // HTTP error delegate and the tag "8888_COIN_BUY".
        proxy.SendMessage(serverURL, jsonStr, NetworkManager.Instance.retry, NetworkManager.Instance.connectionTimeout, NetworkManager.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry) {

            // The reply is expected to be a JSON array with one entry per batched command, in the
            // order they were sent.
            JSONObject jsonResult = new JSONObject(response.DataAsText);

            // The count must be exactly 2. Any other size, including an empty or unparsable body,
            // is reported as "JsonParsing error".
            if (jsonResult == null || jsonResult.list == null || jsonResult.list.Count != 2)
            {
                FacebookManager.Instance.SendAppEventIAPFail("JsonParsing error");
                OnFail();
                return;
            }

            // A missing "success" key in either entry is reported as "GameServer error",
            // separately from a "success" value of false.
            if (!jsonResult.list[0].keys.Contains("success") || !jsonResult.list[1].keys.Contains("success"))
            {
                FacebookManager.Instance.SendAppEventIAPFail("GameServer error");
                OnFail();
                return;
            }

            bool success1 = jsonResult.list[0]["success"].b;
            bool success2 = jsonResult.list[1]["success"].b;

            // User info is applied whenever user_info succeeded, even if buy_coin failed, so local
            // state is refreshed before OnFail runs.
            if (success2)
            {
                JSONObject jsonInfo = jsonResult.list[1];
                SetUserInfo(jsonInfo["result"]);
            }

            // The failure text names each failing command. If buy_coin fails and user_info
            // succeeds, it is "GameServer fail -BuyCoin"; if both fail, it is "GameServer fail
            // -BuyCoin -UserInfo".
            if (!success1 || !success2)
            {
                // This is a shared static StringBuilder; setting Length to 0 throws away whatever
                // earlier callers left in it.
                GameUtils.tempStringBuilder.Length = 0;
                GameUtils.tempStringBuilder.Append("GameServer fail");
                if (!success1)
                    GameUtils.tempStringBuilder.Append(" -BuyCoin");
                if (!success2)
                    GameUtils.tempStringBuilder.Append(" -UserInfo");
                FacebookManager.Instance.SendAppEventIAPFail(GameUtils.tempStringBuilder.ToString());
                OnFail();
                return;
            }

            // Purchase analytics are logged only when a purchase event was passed in; OnSuccess
            // below runs either way.
            if (_purchaseEvt != null)
            {
                
                var eventValues = new System.Collections.Generic.Dictionary<string, string>();

                eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                // localizedPrice is formatted with the current culture, so the revenue string's
                // decimal separator depends on device settings.
                eventValues.Add("af_revenue", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                eventValues.Add("af_quantity", "1");
                eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                // userInfo here has already been updated by SetUserInfo above, so ca_uid reflects
                // the server reply.
                eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                AppEventManager.Instance.LogAdTrackerEvent("af_purchase", eventValues: eventValues);
                AppEventManager.Instance.LogPurchaseToBraze(_purchaseEvt.purchasedProduct.definition.id,
                                                                _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode,
                                                                _purchaseEvt.purchasedProduct.metadata.localizedPrice);

                // The first-purchase and coin-earned events take their coin amount from
                // GameGlobalData.coinPurchaseInfo. When that is null, only the two purchase events
                // above are sent.
                if (GameGlobalData.coinPurchaseInfo != null)
                {
                    // pay_count is read from the user info just applied from the reply, and a
                    // value of 1 selects the first-purchase events.
                    if (NetworkManager.Instance.userInfo.pay_count == 1)
                    {
                        FacebookManager.Instance.SendAppEventPlayerFirstPurchase(GameGlobalData.coinPurchaseInfo.purchaseCoin,
                                                                                    _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString(),
                                                                                    cid, false, false);


                        // A new dictionary is needed because Dictionary.Add throws on a duplicate
                        // key, and this event uses "af_price" where the first used "af_revenue".
                        eventValues = new System.Collections.Generic.Dictionary<string, string>();

                        eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                        eventValues.Add("af_price", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                        eventValues.Add("af_quantity", "1");
                        eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                        eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                        AppEventManager.Instance.LogAdTrackerEvent("af_first_time_purchase", eventValues: eventValues);
                    }

                    FacebookManager.Instance.SendAppEventCoinEarned(GameGlobalData.coinPurchaseInfo.purchaseCoin, "Purchased with Real Money", false, true);
                }
            }

            // This is reached only after the count check, the key check and all success flags have
            // passed.
            OnSuccess();

        }, delegate (int errorCode) {

            // On an HTTP-level failure the reply handler never runs, so no user info is applied
            // before OnFail.
            FacebookManager.Instance.SendAppEventIAPFail("HTTP Error " + errorCode.ToString());
            OnFail();

        }, "8888_COIN_BUY");
    }

    /// <summary>
    /// Builds a two-command batch: buy_coin carrying the store receipt at id 0, and user_info at id
    /// 1. The reply handler relies on this order.
    /// </summary>
    private string CreateReqBuyCoin(PurchaseEventArgs _purchaseEvt, string coinId, int cid)
    {
        JSONObject jsonReq1 = new JSONObject();
        jsonReq1.AddField("cmd", "buy_coin");
        jsonReq1.AddField("id", 0);

        JSONObject jsonParam1 = new JSONObject();
        // AddDeviceAndVersionAndCAUID is skipped when the stored CAUID is "none" or "off". The
        // value is read twice for the two comparisons.
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam1);
        }
        jsonParam1.AddField("purchase_type", "coin");
        jsonParam1.AddField("cid", cid);
        // The device text is added whether or not the CAUID fields were added.
        jsonParam1.AddField("device", Version_TP.Instance.Device_Text);

        // The purchased product's receipt is a JSON object whose "Payload" value is a string, so
        // it is deserialized once here and the payload is read as a string below.
        var receipStr = (Dictionary<string, object>)JsonReader.Deserialize(_purchaseEvt.purchasedProduct.receipt);

        // Amazon builds forward the Payload string as "receipt". Other builds parse Payload again
        // as JSON and send its "json" and "signature" values as signed_data and signature.
        if (Version_TP.Instance.isAmazon)
        {
            var tempStr = (string)receipStr["Payload"];
            jsonParam1.AddField("receipt", tempStr);
        }
        else
        {
            // A Payload that is not a JSON object with "json" and "signature" entries throws here,
            // before any request is sent.
            var payload = (Dictionary<string, object>)JsonReader.Deserialize((string)receipStr["Payload"]);
            var json = (string)payload["json"];
            var signature = (string)payload["signature"];

            jsonParam1.AddField("signature", signature);
            jsonParam1.AddField("signed_data", json);
        }

        jsonReq1.AddField("params", jsonParam1);

        // Batching user_info in the same call returns the refreshed user data in one round trip,
        // ready for SetUserInfo in the reply handler.
        JSONObject jsonReq2 = new JSONObject();
        jsonReq2.AddField("cmd", "user_info");
        jsonReq2.AddField("id", 1);
        JSONObject jsonParam2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam2);
        }
        jsonReq2.AddField("params", jsonParam2);

        JSONObject jsonReq = new JSONObject();
        // The top-level array order decides the reply positions: the handler reads list[0] as the
        // purchase result and list[1] as user_info.
        jsonReq.Add(jsonReq1);
        jsonReq.Add(jsonReq2);
        return jsonReq.ToString();

    }

    public void SendBuyCoinSale(PurchaseEventArgs _purchaseEvt, string coinId, int cid, Action OnSuccess, Action OnFail)
    {
        // Follows the same flow as SendBuyCoin but uses the buy_coin_sale request. It also sets
        // productType on a first purchase and sends the same "8888_COIN_BUY" tag.
        string jsonStr = CreateReqBuyCoinSale(_purchaseEvt, coinId, cid);
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, jsonStr, NetworkManager.Instance.retry, NetworkManager.Instance.connectionTimeout, NetworkManager.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry) {

            JSONObject jsonResult = new JSONObject(response.DataAsText);

            if (jsonResult == null || jsonResult.list == null || jsonResult.list.Count != 2)
            {
                FacebookManager.Instance.SendAppEventIAPFail("JsonParsing error");
                OnFail();
                return;
            }

            if (!jsonResult.list[0].keys.Contains("success") || !jsonResult.list[1].keys.Contains("success"))
            {
                FacebookManager.Instance.SendAppEventIAPFail("GameServer error");
                OnFail();
                return;
            }

            bool success1 = jsonResult.list[0]["success"].b;
            bool success2 = jsonResult.list[1]["success"].b;

            if (success2)
            {
                JSONObject jsonInfo = jsonResult.list[1];
                SetUserInfo(jsonInfo["result"]);
            }

            if (!success1 || !success2)
            {
                GameUtils.tempStringBuilder.Length = 0;
                GameUtils.tempStringBuilder.Append("GameServer fail");
                if (!success1)
                    GameUtils.tempStringBuilder.Append(" -BuyCoin");
                if (!success2)
                    GameUtils.tempStringBuilder.Append(" -UserInfo");
                FacebookManager.Instance.SendAppEventIAPFail(GameUtils.tempStringBuilder.ToString());
                OnFail();
                return;
            }

            if (_purchaseEvt != null)
            {
                var eventValues = new System.Collections.Generic.Dictionary<string, string>();

                eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                eventValues.Add("af_revenue", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                eventValues.Add("af_quantity", "1");
                eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                AppEventManager.Instance.LogAdTrackerEvent("af_purchase", eventValues: eventValues);
                AppEventManager.Instance.LogPurchaseToBraze(_purchaseEvt.purchasedProduct.definition.id,
                                                                _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode,
                                                                _purchaseEvt.purchasedProduct.metadata.localizedPrice);

                if (GameGlobalData.coinPurchaseInfo != null)
                {
                    if (NetworkManager.Instance.userInfo.pay_count == 1)
                    {
                        // productType is set to COIN_PACK_SALE only on the first-purchase path,
                        // and before SendAppEventPlayerFirstPurchase runs.
                        GameGlobalData.productType = GameGlobalData.eProductType.COIN_PACK_SALE;

                        FacebookManager.Instance.SendAppEventPlayerFirstPurchase(GameGlobalData.coinPurchaseInfo.purchaseCoin,
                                                                                    _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString(),
                                                                                    cid, false, false);


                        eventValues = new System.Collections.Generic.Dictionary<string, string>();

                        eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                        eventValues.Add("af_price", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                        eventValues.Add("af_quantity", "1");
                        eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                        eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                        AppEventManager.Instance.LogAdTrackerEvent("af_first_time_purchase", eventValues: eventValues);
                    }

                    FacebookManager.Instance.SendAppEventCoinEarned(GameGlobalData.coinPurchaseInfo.purchaseCoin, "Purchased with Real Money", false, true);
                }
            }

            OnSuccess();

        }, delegate (int errorCode) {

            FacebookManager.Instance.SendAppEventIAPFail("HTTP Error " + errorCode.ToString());
            OnFail();

        }, "8888_COIN_BUY");
    }

    /// <summary>
    /// Matches CreateReqBuyCoin except for the command "buy_coin_sale" and the purchase_type
    /// "coin_sale".
    /// </summary>
    private string CreateReqBuyCoinSale(PurchaseEventArgs _purchaseEvt, string coinId, int cid)
    {
        JSONObject jsonReq1 = new JSONObject();
        jsonReq1.AddField("cmd", "buy_coin_sale");
        jsonReq1.AddField("id", 0);

        JSONObject jsonParam1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam1);
        }
        jsonParam1.AddField("purchase_type", "coin_sale");
        jsonParam1.AddField("cid", cid);
        jsonParam1.AddField("device", Version_TP.Instance.Device_Text);

        var receipStr = (Dictionary<string, object>)JsonReader.Deserialize(_purchaseEvt.purchasedProduct.receipt);

        if (Version_TP.Instance.isAmazon)
        {
            var tempStr = (string)receipStr["Payload"];
            jsonParam1.AddField("receipt", tempStr);
        }
        else
        {
            var payload = (Dictionary<string, object>)JsonReader.Deserialize((string)receipStr["Payload"]);
            var json = (string)payload["json"];
            var signature = (string)payload["signature"];

            jsonParam1.AddField("signature", signature);
            jsonParam1.AddField("signed_data", json);
        }

        jsonReq1.AddField("params", jsonParam1);

        JSONObject jsonReq2 = new JSONObject();
        jsonReq2.AddField("cmd", "user_info");
        jsonReq2.AddField("id", 1);
        JSONObject jsonParam2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam2);
        }
        jsonReq2.AddField("params", jsonParam2);

        JSONObject jsonReq = new JSONObject();
        jsonReq.Add(jsonReq1);
        jsonReq.Add(jsonReq2);
        return jsonReq.ToString();

    }

    public void SendBuyPackage(PurchaseEventArgs _purchaseEvt, string packageId, int pid, Action OnSuccess, Action OnFail)
    {
        // CreateReqBuyPackage also stores the current coin count in prevCoin. It must run before
        // the reply, because SetUserInfo in the handler changes userInfo.coin.
        string jsonStr = CreateReqBuyPackage(_purchaseEvt, packageId, pid);
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, jsonStr, NetworkManager.Instance.retry, NetworkManager.Instance.connectionTimeout, NetworkManager.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry) {

            JSONObject jsonResult = new JSONObject(response.DataAsText);

            // A package batch has three commands, so exactly three reply entries are required.
            if (jsonResult == null || jsonResult.list == null || jsonResult.list.Count != 3)
            {
                FacebookManager.Instance.SendAppEventIAPFail("JsonParsing error");
                OnFail();
                return;
            }

            if (!jsonResult.list[0].keys.Contains("success") || !jsonResult.list[1].keys.Contains("success") || !jsonResult.list[2].keys.Contains("success"))
            {
                FacebookManager.Instance.SendAppEventIAPFail("GameServer error");
                OnFail();
                return;
            }

            bool success1 = jsonResult.list[0]["success"].b;
            bool success2 = jsonResult.list[1]["success"].b;
            bool success3 = jsonResult.list[2]["success"].b;

            if (success2)
            {
                JSONObject jsonInfo = jsonResult.list[1];
                SetUserInfo(jsonInfo["result"]);
            }

            // The user_item result is applied with UpdateMyItems first, so CheckInGameItem
            // receives the updated userInfo.myItemList.
            if (success3)
            {
                JSONObject jsonInfo = jsonResult.list[2]["result"];
                UpdateMyItems(jsonInfo);
                CheckInGameItem(userInfo.myItemList);
            }

            // Each failing command adds its own suffix. If only user_item fails, the text is
            // "GameServer fail -UserItem".
            if (!success1 || !success2 || !success3)
            {
                GameUtils.tempStringBuilder.Length = 0;
                GameUtils.tempStringBuilder.Append("GameServer fail");
                if (!success1)
                    GameUtils.tempStringBuilder.Append(" -BuyPackage");
                if (!success2)
                    GameUtils.tempStringBuilder.Append(" -UserInfo");
                if (!success3)
                    GameUtils.tempStringBuilder.Append(" -UserItem");
                FacebookManager.Instance.SendAppEventIAPFail(GameUtils.tempStringBuilder.ToString());
                OnFail();
                return;
            }

            // Unlike the coin handlers, this does not check coinPurchaseInfo; the coin amount
            // comes from the balance change instead.
            if (_purchaseEvt != null)
            {
                var eventValues = new System.Collections.Generic.Dictionary<string, string>();

                eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                eventValues.Add("af_revenue", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                eventValues.Add("af_quantity", "1");
                eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                AppEventManager.Instance.LogAdTrackerEvent("af_purchase", eventValues: eventValues);
                AppEventManager.Instance.LogPurchaseToBraze(_purchaseEvt.purchasedProduct.definition.id,
                                                                _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode,
                                                                _purchaseEvt.purchasedProduct.metadata.localizedPrice);

                if (NetworkManager.Instance.userInfo.pay_count == 1) // 첫 구매
                {
                    // The coins granted are the refreshed coin count minus prevCoin. For example,
                    // prevCoin 1000 and a refreshed coin of 1500 report 500. locationID is passed
                    // where the coin handlers pass cid.
                    FacebookManager.Instance.SendAppEventPlayerFirstPurchase(NetworkManager.Instance.userInfo.coin - this.prevCoin,
                                                                                _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString(),
                                                                                locationID, false, true);


                    eventValues = new System.Collections.Generic.Dictionary<string, string>();

                    eventValues.Add("af_currency", _purchaseEvt.purchasedProduct.metadata.isoCurrencyCode);
                    eventValues.Add("af_price", _purchaseEvt.purchasedProduct.metadata.localizedPrice.ToString());
                    eventValues.Add("af_quantity", "1");
                    eventValues.Add("af_content_id", _purchaseEvt.purchasedProduct.definition.id);
                    eventValues.Add("CA_UID", NetworkManager.Instance.userInfo.ca_uid);

                    AppEventManager.Instance.LogAdTrackerEvent("af_first_time_purchase", eventValues: eventValues);
                }

                // The same coin difference is reported as earned coins for every package purchase,
                // not just the first.
                FacebookManager.Instance.SendAppEventCoinEarned(NetworkManager.Instance.userInfo.coin - this.prevCoin,
                                                                    "Purchased with Real Money", false, true);
            }

            OnSuccess();

        }, delegate (int errorCode) {

            FacebookManager.Instance.SendAppEventIAPFail("HTTP Error " + errorCode.ToString());
            OnFail();
        }, "8888_START_PACK");

    }

    public void SendBuyFreePackage(int pid, Action OnSuccess, Action OnFail)
    {
        // The free package needs no receipt, so the three-command batch is built inline rather
        // than through a Create method.
        JSONObject jsonReq1 = new JSONObject();
        jsonReq1.AddField("cmd", "buy_labor_package");
        jsonReq1.AddField("id", 0);

        JSONObject jsonParam1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam1);
        }
        // The purchase_type is "package", the same as the paid package; only the command
        // "buy_labor_package" tells them apart.
        jsonParam1.AddField("purchase_type", "package");
        jsonParam1.AddField("pid", pid);
        jsonParam1.AddField("device", Version_TP.Instance.Device_Text);

        jsonReq1.AddField("params", jsonParam1);

        JSONObject jsonReq2 = new JSONObject();
        jsonReq2.AddField("cmd", "user_info");
        jsonReq2.AddField("id", 1);
        JSONObject jsonParam2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam2);
        }
        jsonReq2.AddField("params", jsonParam2);

        // The user_item command at id 2 makes list[2] of the reply carry the item data read by
        // UpdateMyItems.
        JSONObject jsonReq3 = new JSONObject();
        jsonReq3.AddField("cmd", "user_item");
        jsonReq3.AddField("id", 2);
        JSONObject jsonParam3 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam3);
        }
        jsonReq3.AddField("params", jsonParam3);

        JSONObject jsonReq = new JSONObject();
        jsonReq.Add(jsonReq1);
        jsonReq.Add(jsonReq2);
        jsonReq.Add(jsonReq3);

        string jsonStr = jsonReq.ToString();

        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, jsonStr, NetworkManager.Instance.retry, NetworkManager.Instance.connectionTimeout, NetworkManager.Instance.timeout, delegate (HTTPResponse response, string cmd, int retry) {

            JSONObject jsonResult = new JSONObject(response.DataAsText);

            if (jsonResult == null || jsonResult.list == null || jsonResult.list.Count != 3)
            {
                FacebookManager.Instance.SendAppEventIAPFail("JsonParsing error");
                OnFail();
                return;
            }

            if (!jsonResult.list[0].keys.Contains("success") || !jsonResult.list[1].keys.Contains("success") || !jsonResult.list[2].keys.Contains("success"))
            {
                FacebookManager.Instance.SendAppEventIAPFail("GameServer error");
                OnFail();
                return;
            }

            bool success1 = jsonResult.list[0]["success"].b;
            bool success2 = jsonResult.list[1]["success"].b;
            bool success3 = jsonResult.list[2]["success"].b;

            if (success2)
            {
                JSONObject jsonInfo = jsonResult.list[1];
                SetUserInfo(jsonInfo["result"]);
            }

            if (success3)
            {
                JSONObject jsonInfo = jsonResult.list[2]["result"];
                UpdateMyItems(jsonInfo);
                CheckInGameItem(userInfo.myItemList);
            }

            if (!success1 || !success2 || !success3)
            {
                GameUtils.tempStringBuilder.Length = 0;
                GameUtils.tempStringBuilder.Append("GameServer fail");
                if (!success1)
                    GameUtils.tempStringBuilder.Append(" -BuyPackage");
                if (!success2)
                    GameUtils.tempStringBuilder.Append(" -UserInfo");
                if (!success3)
                    GameUtils.tempStringBuilder.Append(" -UserItem");
                FacebookManager.Instance.SendAppEventIAPFail(GameUtils.tempStringBuilder.ToString());
                OnFail();
                return;
            }

            // Only the first-purchase event is sent here, with a price of "0". No purchase or
            // coin-earned events are logged for a free package.
            if (NetworkManager.Instance.userInfo.pay_count == 1) // 첫 구매
            {
                FacebookManager.Instance.SendAppEventPlayerFirstPurchase(NetworkManager.Instance.userInfo.coin - this.prevCoin,
                                                                            "0",
                                                                            locationID, false, false);
            }

            OnSuccess();

        }, delegate (int errorCode) {

            FacebookManager.Instance.SendAppEventIAPFail("HTTP Error " + errorCode.ToString());
            OnFail();
        }, "8888_START_PACK");
    }

    /// <summary>
    /// Builds buy_package with the receipt at id 0, user_info at id 1 and user_item at id 2, and
    /// records the pre-purchase coin count as a side effect.
    /// </summary>
    private string CreateReqBuyPackage(PurchaseEventArgs e, string packageId, int pid)
    {
        JSONObject jsonReq1 = new JSONObject();
        jsonReq1.AddField("cmd", "buy_package");
        jsonReq1.AddField("id", 0);

        JSONObject jsonParam1 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam1);
        }
        jsonParam1.AddField("purchase_type", "package");
        jsonParam1.AddField("pid", pid);
        jsonParam1.AddField("device", Version_TP.Instance.Device_Text);

        var receipStr = (Dictionary<string, object>)JsonReader.Deserialize(e.purchasedProduct.receipt);


        if (Version_TP.Instance.isAmazon)
        {
            var tempStr = (string)receipStr["Payload"];
            jsonParam1.AddField("receipt", tempStr);
        }
        else
        {
            var payload = (Dictionary<string, object>)JsonReader.Deserialize((string)receipStr["Payload"]);
            var json = (string)payload["json"];
            var signature = (string)payload["signature"];

            jsonParam1.AddField("signature", signature);
            jsonParam1.AddField("signed_data", json);
        }

        // This snapshot is taken before sending; the reply handler compares it with the coin count
        // that SetUserInfo writes from the reply.
        this.prevCoin = NetworkManager.Instance.userInfo.coin;
        jsonReq1.AddField("params", jsonParam1);

        JSONObject jsonReq2 = new JSONObject();
        jsonReq2.AddField("cmd", "user_info");
        jsonReq2.AddField("id", 1);
        JSONObject jsonParam2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam2);
        }
        jsonReq2.AddField("params", jsonParam2);

        JSONObject jsonReq3 = new JSONObject();
        jsonReq3.AddField("cmd", "user_item");
        jsonReq3.AddField("id", 2);
        JSONObject jsonParam3 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref jsonParam3);
        }
        jsonReq3.AddField("params", jsonParam3);

        JSONObject jsonReq = new JSONObject();
        jsonReq.Add(jsonReq1);
        jsonReq.Add(jsonReq2);
        jsonReq.Add(jsonReq3);

        return jsonReq.ToString();
    }


    /// <summary>
    /// Sends a one-way event with only the CAUID; the reply is just logged.
    /// </summary>
    public void SendOptimovePopupShow()
    {
        JSONObject jsonReq = new JSONObject();
        jsonReq.SetCMD("set_ev_optimove_view");

        JSONObject jsonParam = new JSONObject();
        jsonParam.SetCAUID();

        jsonReq.AddField("params", jsonParam);
        var json = jsonReq.ToString();

        // Uses the shared proxy field rather than a new ServerProxy, and passes no error delegate,
        // so failures produce no callback here.
        proxy.SendMessage(serverURL, json, this.retry, connectionTimeout, timeout,
            (response, cmd, retry) =>
            {
                Debug.Log(response.DataAsText);
            });
    }

    /// <summary>
    /// Sends the pid with the CAUID and runs OnComplete once the reply arrives.
    /// </summary>
    public void SendOptimoveBonusEarn(int pid, Action OnComplete)
    {
        JSONObject jsonReq = new JSONObject();
        jsonReq.SetCMD("set_ev_optimove_bonus");

        JSONObject jsonParam = new JSONObject();
        jsonParam.SetCAUID();
        jsonParam.AddField("pid", pid);

        jsonReq.AddField("params", jsonParam);
        var json = jsonReq.ToString();

        proxy.SendMessage(serverURL, json, this.retry, connectionTimeout, timeout,
            (response, cmd, retry) =>
            {
                Debug.Log(response.DataAsText);

                // OnComplete may be null, and it is called only from the reply delegate, so it
                // does not run on an HTTP error.
                if (OnComplete != null)
                {
                    OnComplete();
                }
            });
    }


    public void GetIOSPush()
    {
        // Errors are ignored here. On failure the observable emits null, which is skipped so that
        // UpdateValue is called only with a real result.
        ReqIosPushSetting().Subscribe(
                   resultJson =>
                   {
                       if (resultJson != null)
                           Singleton<IosPushManager>.Instance.UpdateValue(resultJson.ToString());
                   }, e =>
                   {
                   });

    }

    /// <summary>
    /// IOS PUSH 세팅을 GET
    /// </summary>
    private IObservable<JSONObject> ReqIosPushSetting()
    {
        // Emits the first reply entry when it reports success, or null otherwise, then completes.
        // A subscriber checks for null instead of handling OnError.
        return Observable.Create<JSONObject>(observer =>
        {
            JSONObject reqJson = new JSONObject();
            reqJson.AddField("cmd", "get_push_setting");
            reqJson.AddField("id", 0);

            // The params object is sent empty, with no CAUID or device fields.
            JSONObject paramJson = new JSONObject();

            reqJson.AddField("params", paramJson);

            this.Request(reqJson).Subscribe(
                result =>
                {
                    bool success = false;
                    if (result != null && result.list != null && result.list.Count > 0 && result.list[0] != null)
                    {
                        var successJson = result.list[0];
                        if (successJson.keys != null && successJson.keys.Contains("success"))
                        {
                            success = (bool)successJson["success"];
                        }
                    }

                    if (success)
                    {
                        // The whole first entry is emitted, including its "success" key, and
                        // GetIOSPush passes its ToString to UpdateValue.
                        observer.OnNext(result.list[0]);
                    }
                    else
                    {
                        observer.OnNext(null);
                    }
                    observer.OnCompleted();
                }, e =>
                {
                    // Errors are logged and turned into a null value, so this observable never
                    // signals OnError.
                    Debug.LogError(e.Message);
                    observer.OnNext(null);
                    observer.OnCompleted();
                });

            return Disposable.Create(() => { });
        });
    }


    public IObservable<JSONObject> Post(JSONObject request, float reqTimeOut = -1, string url = null)
    {
        // Gets the shared POST observable, then applies WithErrorHandling with the given timeout
        // value, which is passed through unchanged.
        var observer = PostWWW(request, url);
        var result = WithErrorHandling(observer, reqTimeOut);
        return result;
    }

    private IObservable<WWW> PostWWW(JSONObject request, string url = null)
    {
        var json = request.ToString();
        var form = new WWWForm();
        // The whole request is serialized into one form field named "commands".
        form.AddField("commands", json);

        // A null or empty url falls back to serverURL. Share makes subscribers that overlap use
        // one POST instead of each sending its own.
        var observer = ObservableWWW.PostWWW(!string.IsNullOrEmpty(url) ? url : serverURL, form).Share();
        return observer;
    }
}
