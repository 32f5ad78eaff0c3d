/// <summary>
/// Fixed values of the game: network defaults, item ids, pool and prefab names, analytics labels.
/// </summary>
public static class GameConstant
{
    /// <summary>
    /// NONE is first, so it has the value 0 and a default ADType field reads NONE.
    /// </summary>
    public enum ADType { NONE, R_LIFE_ADD_1, R_COIN_ADD_1, R_BOOSTER, R_QUEST_REWARD_MULTIPLE, I_PLAY_2, I_QUIT }
    public enum ADActionType { IMPRESSION, START, FAILED }
    /// <summary>
    /// Starts at 1, so no FlagType member has the value 0.
    /// </summary>
    public enum FlagType { JOYCE_DAYLY_MISSION_TUTORIAL = 1 }
    public enum ConfigType { COIN_ADD = 1, LIFE_ADD = 2 } // the server's ad_list types (InGameLifeShopPopup reads type 2 for lives)
    public enum QuestADType { Quest_Reward_X2 }

    // Network
    public const int NETWORK_DEFAULT_RETRY_COUNT = 2;
    /// <summary>
    /// Game start allows 5 for both limits, against 10 for connecting and 15 overall elsewhere, so
    /// a slow start gives up sooner.
    /// </summary>
    public const double NETWORK_DEFAULT_CONNECTION_TIMEOUT = 10;
    public const double NETWORK_DEFAULT_TIMEOUT = 15;
    public const double NETWORK_GAME_START_CONNECTION_TIMEOUT = 5;
    public const double NETWORK_GAME_START_TIMEOUT = 5;
    // The country lookup goes to the game's own server (see NetworkManager.URL_IP_API).
    public static string IP_API_URL { get { return Singleton<NetworkManager>.Instance.URL_IP_API; } }
    public const string urlPolicy = "";

    /// <summary>
    /// An hour counted in seconds.
    /// </summary>
    public const int ONE_HOUR = 3600;
    public const int INFINITY_LIFE_DEV = 300;
    public const int AD_UNLIMIT_VIEW_COUNT = -1;
    public const int REVIEW_STATE_WRITE_COMPLETE = 1;

    // Start boosters by item id
    public const int ITEM_INDEX_UFO = 6;
    public const int ITEM_INDEX_TURTLE = 7;
    public const int ITEM_INDEX_MOVE = 8;

    // Goods earn effect
    public const string POOL_GOODS = "PoolManager_Goods";
    public const string PREFAB_GOODS = "Goods";
    public const string GOODS_PREFAB_COIN = "Goods_Coin";
    public const string GOODS_PREFAB_HEART = "Goods_Heart";
    public const string GOODS_PREFAB_MEDAL = "Goods_Medal";
    public const string GOODS_PREFAB_ACQUIRE = "Goods_Acquire";
    public const string GOODS_PREFAB_ACQUIRE_S = "Goods_Acquire_S";
    public const float EARN_GOODS_MOVE_AROUND_SPEED = 0.15f;

    // Facebook
    public const string FB_SENDTYPE_INVITE = "invite";
    /// <summary>
    /// CallAPI_AppRequest compares its sendType with this exact string; only a match makes a
    /// successful request also send ask_life to the server.
    /// </summary>
    public const string FB_SENDTYPE_REQUEST_LIFE = "request_life";
    public const int MAX_SENDTO_USER_SIZE = 50;
    public const string FACEBOOK_PERMISSION_PATTERN_InviteButton_Lobby = "InviteButton_Lobby";
    public const string FACEBOOK_PERMISSION_PATTERN_InviteButton_InGame = "InviteButton_InGame";
    public const int POPUP_FB_LOGIN_SUCCESS = 1;

    // Analytics labels
    public const string BUTTON_NAME_NULL = "null";
    public const string BUTTON_NAME_PopupImpression = "PopupImpression";
    public const string BUTTON_NAME_CloseButtonClicked = "CloseButtonClicked";
    public const string BUTTON_NAME_UseButtonClicked = "UseButtonClicked";
    public const string BUTTON_NAME_BuyButtonClicked = "BuyButtonClicked";
    public const string PURCHASE_CATEGORY_RECOMMENED = "recommend";
    public const int COINSHOP_PATTERN_InGame_Recommend = 5;

    // Steps of a coin purchase
    public const int PURCHASE_COIN_USER_CLICK = 1;
    public const int PURCHASE_COIN_STORE_SUCCESS = 2;
    public const int PURCHASE_COIN_STORE_FAIL = 3;
    public const int PURCHASE_COIN_PURCHASE_SUCCESS = 4;
    public const int PURCHASE_COIN_PURCHASE_FAIL = 5;
}
