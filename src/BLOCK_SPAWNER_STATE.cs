/// <summary>
/// Two block spawner states: IDLE and LOCK.
/// </summary>
public enum BLOCK_SPAWNER_STATE
{
	IDLE,
	LOCK,
}
