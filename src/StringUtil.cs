/// <summary>
/// 숫자 표시용 문자열 도우미.
/// </summary>
public class StringUtil
{
	/// <summary>1234567 -> "1,234,567"</summary>
	public string FormatNumber(int value)
	{
		return value.ToString("#,##0", System.Globalization.CultureInfo.InvariantCulture);
	}
}
