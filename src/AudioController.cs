/// <summary>
/// 효과음 재생 (AudioManager 로 넘긴다).
/// </summary>
public static class AudioController
{
	public static void Play(string soundName)
	{
		AudioManager.PlayEffect(soundName, false);
	}
}
