/*
 * Holds the state of one level: a reactive move count, per-block-code goal targets and remaining
 * counts, the loaded level data, and tables of item specs and owned items by id. LevelStart must
 * run after HomeStoryGlobalDataStorage.loadLevelData is set. It copies that data, sets the moves,
 * resets every remaining goal count to its target and refreshes the item tables from
 * NetworkManager. DecreaseMoveCount and CollectGoal count down and clamp at 0, and GetResultData
 * fills the shared result object for the end of the level.
 */
using System.Collections.Generic;
using UniRx;

public class IngameDataStorage : Singleton<IngameDataStorage> {
	public ReactiveProperty<int>			moveCount			= new ReactiveProperty<int>();
	/// <summary>
	/// Holds the target per goal block code, while collectGoals holds what is still left.
	/// GameManager.CheckCountQuest takes the difference to get the amount collected.
	/// </summary>
	public Dictionary<string, int>			goalBlocks			= new Dictionary<string, int>();
	public Dictionary<string, int>			collectGoals		= new Dictionary<string, int>();
	public LevelData						loadedLevelData		= null;
	public LevelResultData					levelResultData		= new LevelResultData();
	private int						collectGoalCount	= 0;

	public int moveCountBeforeFinale;

    public Dictionary<int, ItemList_Json> dicHardItemSpecDatas = new Dictionary<int, ItemList_Json>();
    public Dictionary<int, MyItem_Json> dicMyItemSpecDatas = new Dictionary<int, MyItem_Json>();

    /// <summary>
    /// 클릭이나 아이템 사용으로 block을 파괴했을 때 호출한다.
    /// </summary>
    public void DecreaseMoveCount()
    {
        // At 0 the value first becomes -1 and is then set back to 0; both changes reach
        // subscribers of the ReactiveProperty.
        --moveCount.Value;
        if (moveCount.Value < 0)
        {
            moveCount.Value = 0;
        }

    }
    public void UpdateMoveCountDisplay()
    {

    }

    public bool IsGoalBlock(string code)
    {
        return goalBlocks.ContainsKey(code);
    }
   
    public void CollectGoal( string code, bool IsDisplayUpdate = true )
    {
        if ( IsGoalBlock(code) ) {
			// Relies on initGoalBlocks having given every goal code an entry in collectGoals;
			// otherwise the read throws.
			collectGoals[code] = collectGoals[code] - 1;
            
            // Clamps at 0. For example, 1 remaining minus 1 is 0, and further collects keep it
            // there.
            if(collectGoals[code] <= 0)
            {
                collectGoals[code] = 0;
            }

            if ( IsDisplayUpdate )
            SignalManager<object>.Notify(SignalTypes.UPDATE_GOAL_BLOCK_DISPLAY, new SignalData<object>());
        }
    }

    /// <param name="isSuccess">게임 성공여부</param>
	public LevelResultData GetResultData(bool isSuccess)
	{
		levelResultData.isSuccess	= isSuccess;

		levelResultData.level		= loadedLevelData.gid;
		levelResultData.score		= Singleton<ScoreManager>.Instance.totalScore.Value;
		// Takes the move count stored in moveCountBeforeFinale, not the current moveCount value.
		levelResultData.move		= moveCountBeforeFinale;
		levelResultData.addMove     = 0;
		levelResultData.item1		= 0;
		levelResultData.item2		= 0;
		levelResultData.item3		= 0;
		levelResultData.item4		= 0;
		levelResultData.item5		= 0;
        
        levelResultData.resultReason = 0;
        levelResultData.isQuestTest             = 0;
        
		return levelResultData;
	}

	public void	LevelStart()
	{
		collectGoalCount		= 0;
		// 레벨 데이터 로드(StartItem 에서 loadLevelData 를 사용하는 곳이 있어서, 최대한 빨리 선언함)
		loadedLevelData			= Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData;

		// MoveCount init
		moveCount.Value			= loadedLevelData.move;

		// 클리어 조건 세팅
		initGoalBlocks();
		
		JoinItemDatas();
	}

	private	void	JoinItemDatas()
	{
		List<ItemList_Json> jsonItemList = Singleton<NetworkManager>.Instance.itemList;
		foreach(ItemList_Json item in jsonItemList)
		{
			// Indexer assignment overwrites, so repeated LevelStart calls refresh entries without
			// duplicate-key errors; ids missing from the new list keep their old entries.
			dicHardItemSpecDatas[item.iid] = item;
		}
        {
            List<MyItem_Json> jsonMyItemList = Singleton<NetworkManager>.Instance.userInfo.myItemList;
            foreach (MyItem_Json item in jsonMyItemList)
            {
                dicMyItemSpecDatas[item.iid] = item;
            }
        }
    }

    private void initGoalBlocks()
    {
        foreach (var code in goalBlocks.Keys)
        {
            // Only codes already in goalBlocks are reset; codes left in collectGoals from an
            // earlier level stay as they were.
            collectGoals[code] = goalBlocks[code];
        }
    }

    private void ParseSpawnBlockCode()
    {
    }
}
