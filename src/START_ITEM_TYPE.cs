/// <summary>
/// Start boosters; the values are their item ids (GameDefine.START_ITEM_*_IID).
/// </summary>
public enum START_ITEM_TYPE
{
	UFO = GameDefine.START_ITEM_UFO_IID,
	TNT = GameDefine.START_ITEM_TNT_IID,
	ROCKET = GameDefine.START_ITEM_ROCKET_IID,
}
