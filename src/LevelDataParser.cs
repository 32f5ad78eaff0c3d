/*
 * Converts the string fields of the level chosen for play into the runtime tables used in game.
 * Parse stores the level in IngameDataStorage, then fills MapDataManager's default drop blocks and
 * drop rates, and IngameDataStorage's goal counts. Each step clears its shared collection first,
 * so a new parse replaces the previous level's data rather than adding to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDataParser : MonoBehaviour {

    private LevelData _levelData;

    public void Parse(){
        _levelData  = HomeStoryGlobalDataStorage.Instance.loadLevelData;
        IngameDataStorage.Instance.loadedLevelData = _levelData;

        Debug.Log(_levelData);
        
        ParseDefaultDropBlocks();

        ParseDropRate();

        ParseGoalDatas();
    }

    private void ParseDefaultDropBlocks(){
        Dictionary<int, List<string>> defaultDropBlockList = MapDataManager.Instance.dicDefaultDropBlocks;

        defaultDropBlockList.Clear();

        // Groups are separated by '_' and keyed by position, and the codes inside a group by '/'.
        // Example: "b1/b2__b3" gives {0: [b1, b2], 2: [b3]}, and the empty group 1 gets no key. A
        // group holding only BLOCK_RANDOM entries also gets no key.
        string[] droprate = _levelData.drop_block_data.Split('_');


        for ( int i = 0; i < droprate.Length; i++ )
        {
            if ( droprate[i].Length > 0 )
            {
                var blocks = droprate[i].Split ('/');
                foreach (var block in blocks) {
                    if(block.Equals(GameDefine.BLOCK_RANDOM)){
                        continue;
                    }
                    
                    if (!defaultDropBlockList.ContainsKey (i)) {
                        defaultDropBlockList [i] = new List<string> ();
                    }
                    defaultDropBlockList [i].Add (block);    
                }
            }
        }
        
        DebugX.Log(defaultDropBlockList);
    }

    private void ParseDropRate()
    {
        Dictionary<int, List<BlockCodeAndCount>> dropRateList = MapDataManager.Instance.dicDropRate;

        dropRateList.Clear();

        // Groups are separated by '|', entries by '/', and each entry is "code_percent". Example:
        // "b1_30/b2_70|b3_50" gives group 0 [b1 30, b2 70] and group 1 [b3 50], with a total of
        // 150 summed across all groups.
        string[] droprate = _levelData.drop_rate.Split('|');

        List<string> allDropBlocks = MapDataManager.Instance.allDropBlocks;
        // This list is cleared below, so its entries do not build up across parses.
        List<BlockCodeAndCount> allDropBlockCodeAndCount = MapDataManager.Instance.allDropBlockCodeAndCount;

        int total = 0;

        allDropBlocks.Clear();
        allDropBlockCodeAndCount.Clear();
        for ( int i = 0; i < droprate.Length; i++ )
        {
            // Unlike the default drop blocks, every group index gets a list here, even an empty
            // one.
            dropRateList[i] = new List<BlockCodeAndCount>();
            
            if ( droprate[i].Length > 0 )
            {

                var onedrops = droprate[i].Split ('/');
                
                for ( int k = 0; k < onedrops.Length; k++ )
                {
                    if(onedrops.Length> 0){
                        var onedrop = onedrops[k].Split('_');
                        // Entries without '_' or with an empty percentage are skipped; a
                        // non-numeric percentage makes int.Parse throw.
                        if(onedrop.Length > 1){
                            if(string.IsNullOrEmpty(onedrop[1])){
                                continue;
                            }
                            BlockCodeAndCount blockCodeAndCount = new BlockCodeAndCount();
                            blockCodeAndCount.code = onedrop[0];
                            blockCodeAndCount.percentage = int.Parse(onedrop[1]);

                            dropRateList[i].Add(blockCodeAndCount);
                            allDropBlocks.AddUnique(blockCodeAndCount.code);
                            allDropBlockCodeAndCount.AddUnique(blockCodeAndCount);
                            total += blockCodeAndCount.percentage;
                        }
                    }
                }
                
            }
        }

        Singleton<MapDataManager>.Instance.dropGeneralBlockTotalPercent = total;
        
        DebugX.Log(dropRateList);
    }

    private void ParseGoalDatas()
    {
        Dictionary<string, int> goalBlockList = IngameDataStorage.Instance.goalBlocks;

        goalBlockList.Clear();


        string[] goalDatas = _levelData.goal_data.Split('/');

        for ( int i = 0; i < goalDatas.Length; i++ )
        {
            if ( goalDatas[i].Length == 0 )
            {
                // Parsing stops at the first empty segment, so in "b1_5//b2_3" only b1 is read.
                break;
            }

            var goalData = goalDatas[i].Split ('_');

            if(goalData.Length >1){
                var k = goalData[0];
                var v = goalData[1];
                // Variant codes fold into one goal key, so a later entry overwrites an earlier
                // one: "opb1_3/opb2_5" leaves opb at 5.
                if (CheckColorBalloon(k))
                    k = "opb";
                else if (CheckPopCorn(k))
                    k = "opc";
                else if (CheckJack(k))
                    k = "ojg";
                goalBlockList[k] = int.Parse(v);
            }
        }
    }

    private bool CheckColorBalloon(string code)
    {
        // Needs more than three characters, so plain "opb" is not matched here; it keeps the same
        // key either way.
        if (code.Length > 3 && code.Substring(0, 3).Equals("opb"))
        {
            return true;
        }
        return false;
    }

    private bool CheckPopCorn(string code)
    {
        // Matches "opc" itself as well as longer codes that start with it.
        if (code.Length > 2 && code.Substring(0, 3).Equals("opc"))
        {
            return true;
        }
        return false;
    }

    private bool CheckJack(string code)
    {
        if (code.Equals("oj"))
        {
            return true;
        }
        return false;
    }
}
