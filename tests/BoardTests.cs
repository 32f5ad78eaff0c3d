using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The in-game board: a served level loaded into the Ingame scene and played through Input.</summary>
public class BoardTests
{
    /// <summary>Sets what the login sets from the server's game_init (levels, items, tutorials, the player), then loads Ingame.</summary>
    static Play Level(int gid, int playerLevel = 0)
    {
        Play play = new Play();
        JObject result = (JObject)JArray.Parse(play.Server.HandleText("[{\"cmd\":\"game_init_v2\",\"id\":0,\"params\":{}}]"))[0];
        result = (JObject)(result["result"] ?? result);
        NetworkManager net = Singleton<NetworkManager>.Instance;
        net.levelInfoList = GameDataManager.ParseList<LevelData>(new JSONObject(result["level_list"].ToString()));
        net.itemList = GameDataManager.ParseList<ItemList_Json>(new JSONObject(result["item_list"].ToString()));
        net.tutorialList = GameDataManager.ParseList<TutorialInfo_Json>(new JSONObject(result["tutorial_list"].ToString()));
        net.userInfo = new UserInfo_Jons { game_level = playerLevel > 0 ? playerLevel : gid + 1, myItemList = net.itemList.Select(i => new MyItem_Json { iid = i.iid, item_cnt = 3 }).ToList() };
        GameGlobalData.NowPlayLevel = gid;
        HomeStoryGlobalDataStorage.Instance.levelStartItems.Clear();
        UnityEngine.Random.InitState(gid);
        SceneManager.LoadSceneNow("Ingame");
        play.Run(8);
        return play;
    }

    static MapDataManager Map => Singleton<MapDataManager>.Instance;
    static IngameDataStorage Data => Singleton<IngameDataStorage>.Instance;
    static string Code(int col, int row) => Map.getTileSlot(col, row).getBlock()?.code;

    [Fact]
    public void Level1_LoadsAndBuildsTheBoard()
    {
        using Play play = Level(1);
        Assert.Equal(137, Map.GetAllSlots().Count);
        Assert.Equal("b1", Code(0, 8));
        Assert.Equal(30, Data.moveCount.Value);
        Assert.Equal(10, Data.collectGoals["b1"]);
        Console.WriteLine(BoardCommands.Board());
        Assert.Equal(INPUT_STATE.DEFAULT, GameManager.Instance.getController<InputController>().CurrentState);
    }
}
