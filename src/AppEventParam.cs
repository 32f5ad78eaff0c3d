/*
 * Fills the parameters shared by app events. SetParam gets a value from GetValue and stores it
 * under the enum member's name, leaving it out when the value is null unless notNull asks for
 * "N/A". GetValue first answers from global game state and managers. The user-dependent types are
 * answered only when NetworkManager holds user info; otherwise they return null.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 앱 이벤트에 공통으로 붙는 파라미터를 게임 데이터에서 채운다.
/// </summary>
public class AppEventParam
{
	public enum ParamType
	{
		LEVEL_PLAY_TYPE,
		LEVEL_NUMBER,
		STAGE_NUMBER,
		IS_PARTY_TIME,
		IS_HARD_LEVEL,
		NUMBER_OF_SHUFFLES,
		PLAYER_LOGGED_IN_AS,
		PLAYER_VIP_TIER,
		IS_CHAMP_LEAGUE_PLAYER,
		PLAYER_WHICH_LEAGUE,
		PLAYER_LEVEL_HIGHEST_PLAYABLE,
		PLAYER_STAGE_HIGHEST_PLAYABLE,
		DID_PLAYER_EVER_PAY,
		PLAYER_DAYS_SINCE_INSTALL,
		PLAYER_DAYS_SINCE_LAST_PURCHASE,
		PLAYER_TOTAL_PURCHASE_COUNT,
		TIME_STAMP_DAY,
		TIME_STAMP_TIME_IN_A_DAY,
		PLAYER_UID,
		PLATFORM,
	}

	/// <summary>
	/// The class holds no fields of its own, so every caller can share this one instance.
	/// </summary>
	public static readonly AppEventParam AppEventParameters = new AppEventParam();

	/// <summary>
	/// 값을 알 수 없으면 넣지 않는다. notNull 이면 그때 "N/A" 를 넣는다.
	/// </summary>
	public void SetParam(Dictionary<string, object> eventParameters, ParamType type, bool notNull = false)
	{
		// Null means unknown, for example a user-based type read before user info has loaded.
		object value = GetValue(type);
		if (value == null && notNull)
			value = "N/A";
		if (value != null)
			eventParameters[type.ToString()] = value;
	}

	private static object GetValue(ParamType type)
	{
		NetworkManager network = Singleton<NetworkManager>.Instance;
		UserInfo_Jons user = network.userInfo;
		bool treasure = GameGlobalData.isTreauseLevel;

		switch (type)
		{
		// The treasure flag is checked first, so a level flagged both ways reports "Treasure
		// Level".
		case ParamType.LEVEL_PLAY_TYPE: return treasure ? "Treasure Level" : (GameGlobalData.isChallenge ? "Crystal Level" : "Normal");
		case ParamType.LEVEL_NUMBER: return treasure ? GameGlobalData.NowPlayTreasureLevel : GameGlobalData.NowPlayLevel;
		// Treasure levels always report stage 1.
		case ParamType.STAGE_NUMBER: return treasure ? 1 : GameUtils.LevelToStage(GameGlobalData.NowPlayLevel);
		case ParamType.IS_PARTY_TIME: return GameGlobalData.oneClearInfo.step.Value;
		// This is an int 1 or 0, not a bool, and treasure levels always give 0.
		case ParamType.IS_HARD_LEVEL: return !treasure && HardLevelManager.Instance.IsHardLevel(GameGlobalData.NowPlayLevel) ? 1 : 0;
		case ParamType.NUMBER_OF_SHUFFLES: return Singleton<GameManager>.Instance.item4Cnt;
		case ParamType.PLAYER_LOGGED_IN_AS: return Singleton<FacebookManager>.Instance.isFBLogin ? "Facebook" : "Guest";
		case ParamType.TIME_STAMP_DAY: return DateTime.Now.DayOfWeek.ToString();
		case ParamType.TIME_STAMP_TIME_IN_A_DAY: return GameUtils.GetAppEventNowLocalTime();
		case ParamType.PLAYER_UID: return Singleton<LocalDataManager>.Instance.GetCAUID();
		// Any device text other than "android" is reported as Amazon.
		case ParamType.PLATFORM: return Singleton<Version_TP>.Instance.Device_Text == "android" ? "Mobile Android" : "Mobile Amazon";
		case ParamType.PLAYER_DAYS_SINCE_LAST_PURCHASE: return network.days_purchase_after;
		}

		// The types below need user info; before it loads they return null.
		if (user == null)
			return null;

		switch (type)
		{
		case ParamType.PLAYER_VIP_TIER: return user.IsVIP() ? "VIP" : "NORMAL";
		// Any positive league_type counts as champ league, e.g. 2 gives 1.
		case ParamType.IS_CHAMP_LEAGUE_PLAYER: return user.league_type > 0 ? 1 : 0;
		case ParamType.PLAYER_WHICH_LEAGUE: return user.league_type;
		case ParamType.PLAYER_LEVEL_HIGHEST_PLAYABLE: return user.game_level;
		case ParamType.PLAYER_STAGE_HIGHEST_PLAYABLE: return GameUtils.LevelToStage(user.game_level);
		case ParamType.DID_PLAYER_EVER_PAY: return user.pay_count > 0 ? "YES" : "NO";
		case ParamType.PLAYER_DAYS_SINCE_INSTALL: return user.reg_since_ago;
		case ParamType.PLAYER_TOTAL_PURCHASE_COUNT: return user.pay_count;
		}
		// Every enum member is handled above, so only an int cast outside the enum reaches here.
		return null;
	}
}
