/// <summary>
/// DEFAULT and NORMAL are read by the code but never assigned; they name the open state.
/// </summary>
public enum TILE_SLOT_STATE
{
	OPEN,
	LOCK,
	SLEEP,
	DEFAULT = OPEN,
	NORMAL = OPEN,
}
