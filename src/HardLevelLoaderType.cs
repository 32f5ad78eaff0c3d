/// <summary>
/// 하드 레벨 로딩 화면 상태.
/// </summary>
public enum HardLevelLoaderType
{
	NONE,
	ENTERING,
	FAILED,
}
