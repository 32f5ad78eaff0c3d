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
        typeof(GameDataManager).GetField("dataInitialized", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
        typeof(Lobby).GetField("entryPopupsQueued", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);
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

    static bool Open<T>() where T : MonoBehaviour
    {
        var f = typeof(T).GetField("Switch", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        return ((GameObject)f.GetValue(PopupSingleton<T>.Instance)).activeSelf;
    }

    [Fact]
    public void LevelBallOpensLevelInfoAndPlayStartsTheLevel()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            Assert.True(UiCommands.Run(new[] { "ball", "3" }));
            play.Run(1f);
            Assert.True(Open<LevelInfoPopup>());
            var ui = PopupSingleton<LevelInfoPopup>.Instance.uiLevelInfo;
            Assert.Equal(3, GameGlobalData.NowPlayLevel);
            Assert.Equal("4", ui.listGoals[0].txtCount.text);   // goal_data "opl_4/opc_3"
            Assert.Equal("3", ui.listGoals[1].txtCount.text);
            Assert.True(Click("ItemButtonMove3"));
            play.Run(0.5f);
            Assert.True(GameGlobalData.UseStartItemRocket);
            Assert.True(Click("btnPlay"));
            play.Run(3f);
            Assert.Equal(4, Singleton<LifeManager>.Instance.life);
            Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
            Assert.Equal(3, GameGlobalData.NowPlayLevel);
            Assert.Equal(1, play.Server.State.levels[3].play);
        }
    }

    /// <summary>Claims the notice queued at entry and closes other popups with the back key.</summary>
    static void CloseAll(Play play)
    {
        for (int i = 0; i < 5 && POPUP_DEFINE.IsDisplayed(); i++)
        {
            if (!Click("BtnOK")) Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
        }
    }
}
