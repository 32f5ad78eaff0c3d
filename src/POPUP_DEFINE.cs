using System.Collections.Generic;

/// <summary>
/// Popup ids, the id of the popup on screen (POPUP_STATE, 0 = none) and the queue of popups waiting to be
/// shown. The queue is taken from the last added id: Add(18); Add(3) shows 3 first and returns to 18.
/// Where popups and the checkers spell one popup two ways, both names carry the same id.
/// </summary>
public static class POPUP_DEFINE
{
	public static int POPUP_STATE = 0;

	private static readonly List<int> queue = new List<int>();

	public const int ZERO = 0;
	public const int NONE_POPUP = 0;
	public const int POPUP_NONE = 0;

	public const int LEVEL_INFO_POPUP = 1;
	public const int POPUP_ITEM_USE_FROM_LEVEL_FAIL = 1;		// retry: the level info popup with its boosters
	public const int PACKAGE_COINSHOP_POPUP = 3;
	public const int COIN_SHOP_POPUP = 3;
	public const int IN_GAME_CONNECTION_LOST_POPUP = 4;
	public const int NET_ERROR_POPUP = 4;
	public const int CONNECTION_POPUP = 4;
	public const int POPUP_SYSTEM_ERROR = 4;
	public const int IN_GAME_LIFE_SHOP_POPUP = 7;
	public const int POPUP_LOBBY_ITEM_SHOP = 9;
	public const int IN_GAME_MESSAGE_POPUP = 10;
	public const int IN_GAME_ASK_LIFE_POPUP = 15;
	public const int ASK_LIFE_POPUP = 15;
	public const int ASK_LIFE_A_FRIEND_POPUP = 15;
	public const int IN_GAME_INVITE_POPUP = 16;
	public const int ITEM_SHOP_POPUP = 18;
	public const int POPUP_ITEM_SHOP = 18;
	public const int LEVEL_FAIL_POPUP = 19;
	public const int POPUP_LEVEL_FAIL_RESTART = 19;
	public const int LEVEL_CLEAR_POPUP = 20;
	public const int CONTINUE_POPUP = 25;
	public const int POPUP_CONTINUE = 25;
	public const int IN_GAME_FREELIFE_POPUP = 26;
	public const int IN_GAME_FREE_Life_POPUP = 26;
	public const int POPUP_LIFE_GET_AD_REQUEST = 26;
	public const int IN_GAME_LIFEFULL_POPUP = 27;
	public const int IN_GAME_Life_Full_POPUP = 27;
	public const int GUESS_WHAT_POPUP = 28;
	public const int INGAME_STARTERPACK_POPUP = 29;
	public const int TREASUREBOX_LEVELINFO_POPUP = 30;
	public const int TREASURE_BOX_REWARD_POPUP = 31;
	public const int TREASURE_BOX_ALARM = 32;
	public const int TREASUER_BOX_ALARM = 32;
	public const int TREASURE_BOX_SELECT_POPUP = 33;
	public const int TREASUER_BOX_CONNECTION_POPUP = 34;
	public const int IAP_FAIL_POPUP = 35;
	public const int SHARE_POPUP = 37;
	public const int OPTIMOVE_TARGETING_POPUP = 40;
	public const int IN_GAME_ITEM_RECOMMED = 41;
	public const int AD_REWARD_POPUP = 43;
	public const int ADREWARD_SHOP_POPUP = 43;
	public const int AD_EXHAUSTED_POPUP = 44;
	public const int ADREWARD_EXHAUSTED_POPUP = 44;
	public const int POPUP_PLAY_REVIEW = 45;
	public const int POPUP_SORRY = 46;
	public const int QUIT_POPUP = 48;
	public const int UPDATE_FORCE = 49;
	public const int INVITE_FRIENDS_POPUP = 60;
	public const int COIN_SHOP_AD_POPUP = 63;
	public const int ASK_PUSH_POPUP = 70;

	public enum ORDER
	{
		NONE = 0,
		COINSHOP = 3,
		NOTICE_JOIN_TO_INTERNET = 4,
		ITEM_SHOP = 9,
		COIN_RECOMMEND = 42,
	}

	public static class POPUP_TYPE
	{
		public const int NONE = 0;
		public const int NETWORK_NEED_POPUP = 4;
		public const int SHARE_REWARD_POPUP = 37;
		public const int SHARE_INTRO_POPUP = 38;
	}

	public static class STATE
	{
		public const int NONE = 0;
		public const int NETWORK_OFF = 4;
		public const int TREASURECONNECTION = 34;
		public const int HWSHARE = 39;
	}

	/// <summary>Queues a popup; an id already waiting is not queued twice.</summary>
	public static void Add(int popup)
	{
		if (!queue.Contains(popup))
			queue.Add(popup);
	}

	/// <summary>Makes the popup the next one shown, moving it if it already waits.</summary>
	public static void AddFirst(int popup)
	{
		queue.Remove(popup);
		queue.Add(popup);
	}

	public static void Remove(int popup)
	{
		queue.Remove(popup);
	}

	public static void Clear()
	{
		queue.Clear();
	}

	public static bool IsEmpty()
	{
		return queue.Count == 0;
	}

	public static bool IsContain(int popup)
	{
		return queue.Contains(popup);
	}

	public static bool IsDisplayed()
	{
		return POPUP_STATE != 0;
	}

	/// <summary>Takes the next popup from the queue (0 when empty).</summary>
	public static int GetNextPopup()
	{
		if (queue.Count == 0)
			return 0;
		int popup = queue[queue.Count - 1];
		queue.RemoveAt(queue.Count - 1);
		return popup;
	}

	public static int GetNowPopupState()
	{
		return POPUP_STATE;
	}
}
