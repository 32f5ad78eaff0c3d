/// <summary>
/// Holds one shared StringUtil instance, created when the class is first used.
/// </summary>
public static class RalvizoUtil
{
	public static readonly StringUtil StringUtil = new StringUtil();
}
