// Block.currentDropState is also compared through the name DROP_STATE; both names are one type.
global using DROP_STATE = BLOCK_DROP_STATE;

/// <summary>
/// GROUND, NONE, END and NORMAL are read by the code but never assigned; they name the settled
/// (IDLE) state.
/// </summary>
public enum BLOCK_DROP_STATE
{
	IDLE,
	DROP,
	PAUSE,
	GROUND = IDLE,
	NONE = IDLE,
	END = IDLE,
	NORMAL = IDLE,
}
