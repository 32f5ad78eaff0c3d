/// <summary>
/// 소리는 내지 않고 요청만 기록한다: 지금 배경음과 마지막 효과음.
/// 옵션에서 끈 소리는 기록하지 않는다.
/// </summary>
public static class AudioManager
{
	public static string CurrentBGM { get; private set; }
	public static bool IsBGMLoop { get; private set; }
	public static string LastEffect { get; private set; }
	public static int EffectCount { get; private set; }

	public static void PlayEffect(string soundName, bool isLoop = false)
	{
		if (!GameGlobalData.isEffect)
			return;
		LastEffect = soundName;
		EffectCount++;
	}

	public static void PlayBGM(string soundName, bool isLoop)
	{
		if (!GameGlobalData.isBGM)
			return;
		CurrentBGM = soundName;
		IsBGMLoop = isLoop;
	}

	public static void StopAll()
	{
		CurrentBGM = null;
		LastEffect = null;
	}
}
