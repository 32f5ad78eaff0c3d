/// <summary>
/// One entry of a column's drop table: a block code and its weight.
/// </summary>
public class BlockCodeAndCount
{
	public string code;
	public int percentage;
}
