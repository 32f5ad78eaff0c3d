/// <summary>
/// DEFAULT and NORMAL are read by the code but never assigned; they name the idle state.
/// </summary>
public enum BLOCK_STATE
{
	IDLE,
	ON_DAMAGE,
	ON_ATTACK,
	DEFAULT = IDLE,
	NORMAL = IDLE,
}
