/// <summary>
/// 레벨 안에서 쓴 아이템 기록의 종류.
/// </summary>
public enum ITEM_USE_HISTORY_TYPE
{
	MOVE_PACK,
	PUNCH_GUN,
	SHOVEL,
	DART,
	NET_GUN,
	SISSORS,
}
