/// <summary>Popup ids of the treasure and contest popups, as POPUP_DEFINE ids (cast with (int)).</summary>
public enum POPUP_NUMBER
{
	NONE = 0,
	CONTEST = 50,
	TREASURE_END = 51,
	TREASURE_OPEN = 52,
	COMPETITION_COMING_SOON = 53,
	TREASURE_REWARD = 54,
	PLAY_TREASURPOPUP = 55,
}
