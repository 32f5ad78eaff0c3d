/// <summary>Popup ids of the lobby popups, as POPUP_DEFINE ids (cast with (int)).</summary>
public enum POPUP
{
	NONE = 0,
	LEVELINFO = 1,
	COIN_SHOP = 3,
	MESSAGE = 4,			// the network message
	LIFE_SHOP = 7,
	LOADING = 8,
	MESSAGE_SHOP = 10,		// the inbox
	REQUEST_HEART = 15,
	GAMESTART = 21,
	LIFE_FULL = 27,
	POPUP_AD_BLOCKED = 44,
	IOS_ASK_PUSH = 70,
}
