/*
 * Wraps the Facebook SDK for sign-in, friend lists, app requests and analytics events. Awake reads
 * a PlayerPrefs flag to mark the first session after install and starts SDK init, whose callback
 * restores a login the SDK kept. Every login entry point runs through LogIn, which updates
 * isFBLogin and fbAccessToken only on success and then passes the outcome to a lobby server-auth
 * flow, a title-screen callback or a friends-permission observable. Friend queries turn raw Graph
 * results into FB_Friends, and most Send methods build their parameters with EventParams before
 * logging through SendAppEvent.
 */
using Facebook.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Facebook sign-in, friends and app requests, and the app events the game reports through FB.LogAppEvent.
/// </summary>
public partial class FacebookManager
{
	/// <summary>
	/// A coin purchase in progress. SendAppEventIAPFail reads it from
	/// GameGlobalData.coinPurchaseInfo and, when none is set, reports -1 for the step and id and
	/// NULL for the price.
	/// </summary>
	public class CoinPurchaseEventInfo
	{
		public int purchaseCoin;
		public string purchasePrice;
		public int cid;
		public int purchaseStep;
		public bool isSale;

		public CoinPurchaseEventInfo(int coin, string price, int cid, int step, bool isSale)
		{
			purchaseCoin = coin;
			purchasePrice = price;
			this.cid = cid;
			purchaseStep = step;
			this.isSale = isSale;
		}
	}

	public class TempBox
	{
		/// <summary>
		/// Set when the TempBox is constructed; m_TempBox is built as the manager is created, so it
		/// holds that moment unless replaced.
		/// </summary>
		public DateTime dateTimeLoadGame = DateTime.Now;
	}

	/// <summary>
	/// Key of a PlayerPrefs int: missing or 0 means no session has run Awake yet, and Awake writes
	/// 1.
	/// </summary>
	private const string PP_FIRST_APP_EVENT = "FB_FIRST_APP_EVENT";
	/// <summary>
	/// Both login buttons ask only for this; user_friends is requested solely by
	/// FBLogInWithFriendsPermissions.
	/// </summary>
	private static readonly string[] READ_PERMISSIONS = { "public_profile" };
	private static readonly string[] FRIENDS_PERMISSIONS = { "public_profile", "user_friends" };

	/// <summary>
	/// True after a successful LogIn or a login the SDK restored at init; only FBLogOut sets it
	/// back to false.
	/// </summary>
	public bool isFBLogin = false;
	// Set by a login from a lobby popup; the reloaded lobby then shows FBLoginSuccessPopup.
	public bool lobbyLoginPending = false;
	/// <summary>
	/// The token string of the current login, passed to the server by CallFBLogin; FBLogOut resets
	/// it to empty.
	/// </summary>
	public string fbAccessToken = string.Empty;
	//첫 실행 세션에서만 퍼널 이벤트를 보냄
	public bool isFirstAppEvent = false;
	public bool isLaunchFunnel = false;
	public int continueFailCount = 0;
	public List<string> pastStep = new List<string>();
	public DateTime timeLastStep = DateTime.Now;
	public TempBox m_TempBox = new TempBox();

	/// <summary>
	/// All three must hold: the local login flag, a current SDK token, and user_friends among that
	/// token's granted permissions.
	/// </summary>
	public bool Permission_User_Friends
	{
		get
		{
			return isFBLogin && AccessToken.CurrentAccessToken != null && AccessToken.CurrentAccessToken.Permissions.Contains("user_friends");
		}
	}

	/// <summary>
	/// The flag is read before it is written; with the two lines swapped, every session, the first
	/// included, would look like a repeat.
	/// </summary>
	void Awake()
	{
		// Only the first session after install reports the launch funnel.
		isFirstAppEvent = PlayerPrefs.GetInt(PP_FIRST_APP_EVENT, 0) == 0;
		isLaunchFunnel = isFirstAppEvent;
		// Written at once, before SDK init completes, so any later start reads 1 and skips the
		// launch funnel.
		PlayerPrefs.SetInt(PP_FIRST_APP_EVENT, 1);
		FB.Init(OnInitComplete);
	}

	/// <summary>The SDK keeps the login between starts: a player logged in before is logged in again.</summary>
	private void OnInitComplete()
	{
		if (FB.IsLoggedIn)
		{
			isFBLogin = true;
			// Restores both fields with no login dialog, so later server calls can use the kept
			// token.
			fbAccessToken = AccessToken.CurrentAccessToken.TokenString;
		}
	}

	#region Login
	/// <summary>
	/// onResult is called for every outcome, but the login fields change only on success, so a
	/// failure or cancel leaves earlier login state as it was.
	/// </summary>
	private void LogIn(IEnumerable<string> permissions, Action<bool> onResult)
	{
		FB.LogInWithReadPermissions(permissions, result =>
		{
			// A cancelled dialog, for example, yields false even with no error text.
			bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.AccessToken != null;
			if (success)
			{
				isFBLogin = true;
				fbAccessToken = result.AccessToken.TokenString;
			}
			onResult(success);
		});
	}

	/// <summary>로비에서 페북 연결: 로그인 후 서버 인증과 게임 데이터 재요청</summary>
	public void CallFBLogin(Action callback = null)
	{
		// On failure the loading animation is hidden and neither the server nor the callback is
		// reached; on success the pending flag is set before the auth request, then the callback
		// runs.
		LogIn(READ_PERMISSIONS, success =>
		{
			if (!success)
			{
				Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false);
				return;
			}
			lobbyLoginPending = true;
			Singleton<NetworkManager>.Instance.SendCheckAuthWithFB(fbAccessToken, false, true);
			if (callback != null) callback();
		});
	}

	/// <summary>타이틀 로그인 버튼: 성공하면 callback, 실패하면 버튼을 다시 보여줌</summary>
	public void CallFBLoginByTitle(Action callback)
	{
		LogIn(READ_PERMISSIONS, success =>
		{
			// Logs step 3 for success and 4 for failure at location Title before either branch
			// runs.
			SendAppEventFBLOGIN("Title", success ? 3 : 4);
			if (success)
			{
				if (callback != null) callback();
			}
			else
			{
				Singleton<Login>.Instance.SetActiveButton(true);
			}
		});
	}

	/// <summary>옵션에서 로그아웃: 게스트 데이터로 로비를 다시 연다</summary>
	public void CallFBLogout()
	{
		// Logs out first, so the guest init below runs with isFBLogin already false.
		FBLogOut();
		// The empty token asks for guest data; the Lobby scene loads only when the result is true,
		// otherwise the current scene stays.
		Singleton<NetworkManager>.Instance.SendGameInit(string.Empty, false, 0, result =>
		{
			if (result) SceneManager.LoadScene("Lobby");
		});
	}

	public void FBLogOut()
	{
		FB.LogOut();
		isFBLogin = false;
		fbAccessToken = string.Empty;
	}

	/// <summary>친구 목록 권한 요청. 권한을 얻으면 true</summary>
	public IObservable<bool> FBLogInWithFriendsPermissions(string placement)
	{
		// The login runs anew on each subscription, not when this method is called; each
		// subscriber gets one value and then completion.
		return Observable.Create<bool>(observer =>
		{
			LogIn(FRIENDS_PERMISSIONS, success =>
			{
				// A login can succeed while the friends permission is declined; that case emits
				// false and logs DECLINED.
				bool earned = success && Permission_User_Friends;
				SendAppEvent("FB_PERMISSION_FRIENDS_M", null, new Dictionary<string, object> { { "LOCATION", placement }, { "RESULT", earned ? "GRANTED" : "DECLINED" } });
				observer.OnNext(earned);
				observer.OnCompleted();
			});
			return Disposable.Create(() => { });
		});
	}
	#endregion

	#region Graph API
	public void CallAPI_game_friends(Action<FB_Friends> callback)
	{
		// One request up to the limit of 5000, with no paging; the callback gets null on an error
		// or a reply without a data list.
		FB.API("/me/friends?fields=id,name&limit=5000", HttpMethod.GET, result => callback(ParseFriends(result)));
	}

	public void CallAPI_invitable_friends(Action<FB_Friends> callback)
	{
		FB.API("/me/invitable_friends?fields=id,name&limit=5000", HttpMethod.GET, result => callback(ParseFriends(result)));
	}

	/// <summary>
	/// Returns null for an error, a missing result dictionary, a missing data key or a data value
	/// that is not a list; otherwise an array, possibly empty.
	/// </summary>
	private static FB_Friends ParseFriends(IGraphResult result)
	{
		if (!string.IsNullOrEmpty(result.Error) || result.ResultDictionary == null) return null;
		object data;
		if (!result.ResultDictionary.TryGetValue("data", out data)) return null;
		List<object> list = data as List<object>;
		if (list == null) return null;

		FB_Friends friends = new FB_Friends();
		// Non-dictionary items are dropped and a missing field becomes empty:
		// [{id:7,name:Ann},{id:9}] gives two entries, the second with an empty name.
		friends.data = list.OfType<IDictionary<string, object>>()
			.Select(item => new FB_Friends_Data
			{
				id = item.ContainsKey("id") ? item["id"].ToString() : string.Empty,
				name = item.ContainsKey("name") ? item["name"].ToString() : string.Empty
			}).ToArray();
		return friends;
	}

	/// <summary>sendType 은 요청 데이터(생명 요청, 초대)로 실린다</summary>
	public void CallAPI_AppRequest(string[] to, string title, string message, object sendType, Action<bool> callback)
	{
		// Arguments in SDK order: message, recipients, then no filters, exclusions or recipient
		// limit; the data field carries sendType as text, empty when null, then the title.
		FB.AppRequest(message, to, null, null, null, sendType == null ? string.Empty : sendType.ToString(), title, result =>
		{
			bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled;
			// The recipient count is the summed value, and a null sendType is logged as NULL.
			SendAppEvent("FB_APP_REQUEST_M", to.Length, new Dictionary<string, object> { { "TYPE", sendType == null ? "NULL" : sendType.ToString() }, { "RESULT", success ? "SUCCESS" : "FAIL" } });
			// The constant's Equals matches only a string sendType equal to it, so the server ask
			// runs only after a successful life request.
			if (success && GameConstant.FB_SENDTYPE_REQUEST_LIFE.Equals(sendType))
				Singleton<NetworkManager>.Instance.SendAskFriends("ask_life", to);
			if (callback != null) callback(success);
		});
	}
	#endregion

	#region App events
	/// <summary>
	/// Passes straight to FB.LogAppEvent; SendHomeStoryAppEvent follows the same path.
	/// </summary>
	public void SendAppEvent(string eventName, float? valueToSum, Dictionary<string, object> eventParameters)
	{
		FB.LogAppEvent(eventName, valueToSum, eventParameters);
	}

	public void SendHomeStoryAppEvent(string eventName, float? valueToSum, Dictionary<string, object> eventParameters)
	{
		FB.LogAppEvent(eventName, valueToSum, eventParameters);
	}

	/// <summary>
	/// User is null until NetworkManager holds user info; the level and coin helpers then report 0.
	/// </summary>
	private static UserInfo_Jons User { get { return Singleton<NetworkManager>.Instance.userInfo; } }
	private static int UserLevel { get { return User == null ? 0 : User.game_level; } }
	private static int UserCoin { get { return User == null ? 0 : User.coin; } }

	/// <summary>key, value 쌍으로 파라미터를 만들고 공통 값(CA UID, 레벨, 플랫폼)을 붙인다</summary>
	private static Dictionary<string, object> EventParams(params object[] pairs)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		for (int i = 0; i + 1 < pairs.Length; i += 2)
		{
			param[pairs[i].ToString()] = pairs[i + 1];
		}
		param["PLAYER_UID"] = Singleton<LocalDataManager>.Instance.GetCAUID();
		param["PLAYER_LEVEL"] = UserLevel;
		// Any device text other than exactly android, a different case included, is reported as
		// Mobile Amazon.
		param["PLATFORM"] = Singleton<Version_TP>.Instance.Device_Text == "android" ? "Mobile Android" : "Mobile Amazon";
		return param;
	}

	public void SendAppEventFBLOGIN(string location, int step)
	{
		SendAppEvent("FB_LOGIN_M", null, EventParams("LOCATION", location, "STEP", step));
	}

	public void SendAppEventStartItem(string buttonA, string buttonB, string useA, string useB, string buyA, string buyB = "NULL")
	{
		// B_ITEM_BOUGHT is the text NULL when buyB is not passed.
		SendAppEvent("START_ITEM_RECOMMEND_M", null, EventParams("A_BUTTON", buttonA, "B_BUTTON", buttonB, "A_ITEM_USED", useA, "B_ITEM_USED", useB,
			"A_ITEM_BOUGHT", buyA, "B_ITEM_BOUGHT", buyB, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventConsumeCoin(int coin, string category, string itemName, COIN_CONSUME_SUBCATEGORY subCategory)
	{
		// The balance is read from User at call time, so it shows the balance after the spend only
		// if User.coin was already lowered.
		SendAppEvent("COIN_CONSUMED_M", coin, EventParams("CATEGORY", category, "ITEM_NAME", itemName, "SUBCATEGORY", subCategory.ToString(),
			"LEVEL_NUMBER", GameGlobalData.NowPlayLevel, "PLAYER_COIN_BALANCE_AFTER_EVENT", UserCoin));
	}

	public void SendAppEventCoinEarned(int coin, string reason, bool isFree = true, bool isPurchase = false)
	{
		SendAppEvent("COIN_EARNED_M", coin, EventParams("REASON", reason, "IS_FREE", isFree ? 1 : 0, "IS_PURCHASE", isPurchase ? 1 : 0,
			"PLAYER_COIN_BALANCE_AFTER_EVENT", UserCoin));
	}

	public void SendAppEventPlayerFirstPurchase(int coin, string price, int productId, bool isSale, bool isPackage)
	{
		SendAppEvent("PLAYER_FIRST_PURCHASE_M", coin, EventParams("PRICE", price, "PRODUCT_ID", productId, "IS_SALE", isSale ? 1 : 0,
			"IS_PACKAGE", isPackage ? 1 : 0, "PLAYER_DAYS_SINCE_INSTALL", User == null ? 0 : User.reg_since_ago));
	}

	public void SendAppEventIAPFail(string reason)
	{
		CoinPurchaseEventInfo info = GameGlobalData.coinPurchaseInfo;
		SendAppEvent("IAP_FAILED_M", null, EventParams("REASON", reason, "PURCHASE_STEP", info == null ? -1 : info.purchaseStep,
			"COIN_ID", info == null ? -1 : info.cid, "PRICE", info == null ? "NULL" : info.purchasePrice));
	}

	public void SendAppEventGachaPopup(string step, int isOpened, bool isFreeAvailable = true)
	{
		SendAppEvent("GACHA_POPUP_M", isOpened, EventParams("STEP", step, "IS_FREE_AVAILABLE", isFreeAvailable ? "YES" : "NO"));
	}

	public void SendAppEventGachaReward(int spentCoin, string location, List<GachRewardList> rewards)
	{
		SendAppEvent("GACHA_REWARD_M", spentCoin, EventParams("LOCATION", location, "REWARDS", RewardsText(rewards)));
	}

	public void SendAppEventGachaRewardFree(List<GachRewardList> rewards)
	{
		SendAppEvent("GACHA_REWARD_FREE_M", 0, EventParams("REWARDS", RewardsText(rewards)));
	}

	/// <summary>
	/// Joins id and count per reward: ids 3 and 5 with counts 2 and 1 give 3x2,5x1; an empty list
	/// gives an empty string, null gives NULL.
	/// </summary>
	private static string RewardsText(List<GachRewardList> rewards)
	{
		if (rewards == null) return "NULL";
		return string.Join(",", rewards.Select(r => r.reward_id + "x" + r.reward_num));
	}

	public void SendAppEventADRewardComplete(string location, string rewardName, int rewardCount, string adLocation = "")
	{
		// rewardCount is the summed value, and an empty or null adLocation is logged as NULL.
		SendAppEvent("AD_REWARD_COMPLETE_M", rewardCount, EventParams("LOCATION", location, "REWARD", rewardName,
			"AD_LOCATION", string.IsNullOrEmpty(adLocation) ? "NULL" : adLocation));
	}

	public void HardwareShareAppEvent(string step)
	{
		SendAppEvent("HARDWARE_SHARE_M", null, EventParams("STEP", step, "PLAYER_LOGGED_IN_AS", isFBLogin ? "Facebook" : "Guest"));
	}

	public void SendAppEventItemBuy(string itemName)
	{
		SendAppEvent("ITEM_BOUGHT_M", null, EventParams("ITEM_NAME", itemName, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventItemUSED(string itemName, int itemId)
	{
		SendAppEvent("ITEM_USED_M", null, EventParams("ITEM_NAME", itemName, "ITEM_ID", itemId, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventItemSpend(string itemName)
	{
		SendAppEvent("ITEM_SPENT_M", null, EventParams("ITEM_NAME", itemName, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventItemSpend(int level, string challengeType, int itemId)
	{
		SendAppEvent("ITEM_SPENT_M", null, EventParams("CHALLENGE_TYPE", challengeType, "ITEM_ID", itemId, "LEVEL_NUMBER", level));
	}

	public void SendAppEventMovePurchase()
	{
		SendAppEvent("MOVE_PURCHASED_M", null, EventParams("LEVEL_NUMBER", GameGlobalData.isTreauseLevel ? GameGlobalData.NowPlayTreasureLevel : GameGlobalData.NowPlayLevel,
			"IS_TREASURE", GameGlobalData.isTreauseLevel ? 1 : 0));
	}

	public void SendAppEventReviewPopup(string step)
	{
		SendAppEvent("REVIEW_POPUP_M", null, EventParams("STEP", step));
	}

	public void SendAppEventUpdatePopup(string type, string action)
	{
		SendAppEvent("UPDATE_POPUP_M", null, EventParams("TYPE", type, "ACTION", action));
	}

	public void SendAppEventOptionPopup(string value)
	{
		SendAppEvent("OPTION_POPUP_M", null, EventParams("VALUE", value));
	}

	public void SendAppEventPolicyUpdate(string step)
	{
		SendAppEvent("POLICY_UPDATE_M", null, EventParams("STEP", step));
	}

	public void SendAppEventShareButton(string location)
	{
		SendAppEvent("SHARE_BUTTON_M", null, EventParams("LOCATION", location, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventFirstZeroLife()
	{
		SendAppEvent("FIRST_ZERO_LIFE_M", null, EventParams("LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventFreeLife(int location, string level, string value)
	{
		SendAppEvent("FREE_LIFE_M", null, EventParams("LOCATION", location, "LEVEL_NUMBER", level, "VALUE", value));
	}

	public void SendAppEventMiniMap(string fromStage, string action, string toStage)
	{
		SendAppEvent("MINIMAP_M", null, EventParams("FROM_STAGE", fromStage, "ACTION", action, "TO_STAGE", toStage));
	}

	public void SendAppEventQuestAdStarted(object adType, object questId, object questType, object questGoal)
	{
		SendAppEvent("QUEST_AD_STARTED_M", null, EventParams("AD_TYPE", adType, "QUEST_ID", questId, "QUEST_TYPE", questType, "QUEST_GOAL", questGoal));
	}

	public void SendAppEventQuestAdFinished(object adType, object questId, object questType, object questGoal)
	{
		SendAppEvent("QUEST_AD_FINISHED_M", null, EventParams("AD_TYPE", adType, "QUEST_ID", questId, "QUEST_TYPE", questType, "QUEST_GOAL", questGoal));
	}

	public void SendMedalPointEarned(int medal, string reason)
	{
		SendAppEvent("MEDAL_POINT_EARNED_M", medal, EventParams("REASON", reason, "LEVEL_NUMBER", GameGlobalData.NowPlayLevel));
	}

	public void SendAppEventCrystalComplete(int level, int starCount1, int starCount2, int starCount3, int crystalStarPoint, string reward, string rewardDetail, string access)
	{
		SendAppEvent("CRYSTAL_LEVEL_COMPLETE_M", null, EventParams("LEVEL_NUMBER", level, "NUMBER_OF_BRONZE", starCount1, "NUMBER_OF_SILVER", starCount2,
			"NUMBER_OF_GOLD", starCount3, "NUMBER_OF_CRYSTAL", crystalStarPoint, "REWARD", reward, "REWARD_DETAIL", rewardDetail, "ACCESS", access));
	}

	public void SendAppeventBoosterUseHistory(int level)
	{
		// The start booster count is the summed value; each booster flag goes out as 1 or 0 under
		// the key beside it.
		SendAppEvent("BOOSTER_USE_HISTORY_M", GameGlobalData.startBoosterCount, EventParams("LEVEL_NUMBER", level,
			"UFO", GameGlobalData.UseStartItemUFO ? 1 : 0, "TURTLE", GameGlobalData.UseStartItemTNT ? 1 : 0, "MOVE_3", GameGlobalData.UseStartItemRocket ? 1 : 0));
	}

	public void SendAppeventInGameItemUseHistory(int level)
	{
		SendAppEvent("INGAME_ITEM_USE_HISTORY_M", null, EventParams("LEVEL_NUMBER", level,
			"PUNCH_GUN", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.PUNCH_GUN), "SHOVEL", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.SHOVEL),
			"DART", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.DART), "NET_GUN", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.NET_GUN),
			"SCISSORS", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.SISSORS)));
	}

	public void SendAppeventInGameItemPurchaseHistory(int level)
	{
		// The summed value is the total from CalcItemHistoryPrice, and only the move pack count is
		// listed.
		SendAppEvent("INGAME_ITEM_PURCHASE_HISTORY_M", GameGlobalData.CalcItemHistoryPrice(), EventParams("LEVEL_NUMBER", level,
			"MOVE_PACK", GameGlobalData.GetItemUseCount(ITEM_USE_HISTORY_TYPE.MOVE_PACK)));
	}

	public void SendAppEventTreasureLevelClear(int level, int leftMove)
	{
		SendAppEvent("TREASURE_LEVEL_CLEARED_M", null, EventParams("LEVEL_NUMBER", level, "NUMBER_OF_MOVES_LEFT", leftMove));
	}

	public void SendAppEventTreasureLevelFail(int level, int leftMove, int resultReason, bool isQuit)
	{
		SendAppEvent("TREASURE_LEVEL_FAILED_M", null, EventParams("LEVEL_NUMBER", level, "NUMBER_OF_MOVES_LEFT", leftMove,
			"RESULT_REASON", resultReason, "DID_PLAYER_QUIT", isQuit ? "YES" : "NO"));
	}

	public void SendAppEventPlayerState()
	{
		if (User == null) return;
		SendAppEvent("PLAYER_STATE_M", null, EventParams("PLAYER_COIN_BALANCE", User.coin, "PLAYER_DAYS_SINCE_INSTALL", User.reg_since_ago,
			"PLAYER_LIFE_REMAINS", Singleton<LifeManager>.Instance.life, "PLAYER_LOGGED_IN_AS", isFBLogin ? "Facebook" : "Guest"));
	}

	/// <summary>리텐션 이벤트는 애드 트래커로 보낸다</summary>
	public void AppsFlyerRetentionEvent(string eventName)
	{
		// Goes to the ad tracker instead of FB.LogAppEvent, with CA_UID as its only value and none
		// of the common EventParams keys.
		Dictionary<string, string> values = new Dictionary<string, string>();
		values.Add("CA_UID", Singleton<LocalDataManager>.Instance.GetCAUID());
		Singleton<AppEventManager>.Instance.LogAdTrackerEvent(eventName, eventValues: values);
	}
	#endregion
}
