/// <summary>
/// Board coordinate of a slot.
/// </summary>
public class Coordi
{
	public int col;
	public int row;
}
