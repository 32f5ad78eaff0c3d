/// <summary>
/// Steps of one turn, each run by the IFlowController registered for it.
/// </summary>
public enum LOGIC_SEQUENCE
{
	MATCHING = 0,
	SPECIAL_BLOCK_MAKE,
	DROP,
	SHUFFLE,
	LEVEL_RESULT_CHECK,
	TURNCOMPLETE,
	SPECIAL_BLOCK,
}
