using System.Collections.Generic;

/// <summary>
/// Data kept across scenes: the level chosen for play and the rewards of the last level.
/// </summary>
public class HomeStoryGlobalDataStorage : Singleton<HomeStoryGlobalDataStorage>
{
    public bool OnceIngameInit;
    private string path = string.Empty;
    public LevelData loadLevelData;
    public Dictionary<string, LevelData> levels = new Dictionary<string, LevelData>();
	// Tower 레벨의 트로피 보상 값
	public int	lastLevelTrophy	= 0;
	// Tower 레벨의 점수 보상 값
	public int	lastLevelLevelScore	= 0;
	// 게임 시작시 아이템 IID들(LifeMain 참고)
	public List<int>	levelStartItems	= new List<int>();
}
