public static class MathUtil
{
	/// <summary>
	/// True when min &lt;= value &lt;= max.
	/// </summary>
	public static bool IsRange(int min, int max, int value)
	{
		return min <= value && value <= max;
	}
}
