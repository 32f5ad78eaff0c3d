/// <summary>
/// L fires 11 to 5 o'clock, R fires 2 to 7 o'clock, TOP fires 12 to 6 o'clock.
/// </summary>
public enum BLOCK_ROCKET_DIRECTION
{
	L,
	R,
	TOP,
}
