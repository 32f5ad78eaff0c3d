using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>A returning player at level (server state) logs in as Login does and enters the lobby.</summary>
    static Play EnterLobby(int level = 5)
    {
        var play = new Play();
        play.Run(1f);
        Singleton<NetworkManager>.Instance.proxy.SendCheckAuth(ok =>
        {
            play.Server.State.game_level = level;
            NetworkManager.Instance.SendGameInit(string.Empty, false, 0, null);
        });
        for (int i = 0; i < 100 && !GameDataManager.IsDataInitialized(); i++) play.Run(0.1f);
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        SceneManager.LoadScene("Lobby");
        play.Run(2f);
        return play;
    }

    static bool Click(string name)
    {
        var b = UnityEngine.Object.FindObjectsOfType<Button>(false).FirstOrDefault(x => x.name == name && x.gameObject.activeInHierarchy);
        if (b == null) return false;
        b.Press();
        return true;
    }

    [Fact]
    public void MapShowsStagesFromPlayersLevel()
    {
        using (var play = EnterLobby(5))
        {
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            var stages = UnityEngine.Object.FindObjectsOfType<Stage>(false);
            Assert.NotEmpty(stages);
        }
    }
}
