using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The in-game items, HUD and popups, from a guest's first level.</summary>
public class IngameUiTests
{
    /// <summary>Signs in as a guest (auth and game init, as Login does) and starts LEVEL as the level start does.</summary>
    static Play InLevel(int level = 1)
    {
        Play play = new Play();
        play.Run(1f);
        POPUP_DEFINE.Clear();
        POPUP_DEFINE.POPUP_STATE = 0;
        GameGlobalData.CURRENT_SCENE = GameGlobalData.MAIN_SCENE;
        bool? init = null;
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(ok => init = ok);
        for (int i = 0; i < 100 && init == null; i++) play.Run(0.1f);
        Assert.True(init);
        // Login.GoToMain's steps before the first level
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        GameGlobalData.NowPlayLevel = level;
        Singleton<NetworkManager>.Instance.SendGameStart(level, null, () => SceneManager.LoadScene("Ingame"));
        WaitFor(play, () => SceneManager.GetActiveScene().name == "Ingame");
        play.Run(6f); // the goal slide
        return play;
    }

    static void WaitFor(Play play, Func<bool> done, float seconds = 10f)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f) play.Run(0.1f);
        Assert.True(done());
    }

    /// <summary>Presses the button once its popup has finished opening, as a player does.</summary>
    static void Click(Play play, string name)
    {
        play.Run(0.5f);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(false), b => b.name == name && b.gameObject.activeInHierarchy);
        Commands.Click(name);
        play.Run(1f);
    }

    static IngameDataStorage Storage => Singleton<IngameDataStorage>.Instance;

    /// <summary>Ends the turn with no moves left (and the goals met when cleared), as the turn's logic chain does.</summary>
    static void EndTurn(Play play, bool cleared)
    {
        Storage.moveCount.Value = 0;
        if (cleared)
            foreach (string code in Storage.collectGoals.Keys.ToList()) Storage.collectGoals[code] = 0;
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.LEVEL_RESULT_CHECK, new ObserverData());
        play.Run(2f);
    }

    [Fact]
    public void OutOfMovesBuysFiveMoreMovesForCoins()
    {
        using (Play play = InLevel())
        {
            EndTurn(play, false);
            Assert.Equal(POPUP_DEFINE.CONTINUE_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "BuyButton");
            play.Run(1f);
            Assert.Equal(500 - 90, play.Server.State.coin);
            Assert.Equal(500 - 90, Singleton<NetworkManager>.Instance.userInfo.coin);
            Assert.Equal(5, Storage.moveCount.Value);
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void OutOfMovesRefusedShowsFailAndReportsTheLoss()
    {
        using (Play play = InLevel())
        {
            EndTurn(play, false);
            Click(play, "Close");
            Assert.Equal(POPUP_DEFINE.LEVEL_FAIL_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "Close");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Lobby");
            Assert.Equal(1, play.Server.State.levels[1].fail);
        }
    }

    [Fact]
    public void OptionsQuitReportsTheLossAndGoesToTheLobby()
    {
        using (Play play = InLevel())
        {
            UnityEngine.Object.FindObjectOfType<UIIngameBottomController>().BtnPauseHandler();
            play.Run(1f);
            Assert.Equal(17, POPUP_DEFINE.POPUP_STATE);
            Click(play, "GameQuit");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Lobby");
            Assert.Equal(1, play.Server.State.levels[1].fail);
        }
    }

    [Fact]
    public void LevelClearedGoesOnToTheNextLevel()
    {
        using (Play play = InLevel())
        {
            EndTurn(play, true);
            WaitFor(play, () => POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_CLEAR_POPUP);
            Assert.Equal(2, play.Server.State.game_level);
            Click(play, "NextButton");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Ingame" && GameGlobalData.NowPlayLevel == 2);
        }
    }
}
