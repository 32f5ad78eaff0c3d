using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Xunit.Abstractions;

public class IngameUiTests
{
    readonly ITestOutputHelper output;
    public IngameUiTests(ITestOutputHelper output) { this.output = output; }

    /// <summary>Signs in as a guest (auth and game init) and starts LEVEL as the level start does.</summary>
    static Play InLevel(int level = 1)
    {
        Play play = new Play();
        play.Run(1f);
        bool? init = null;
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(ok => init = ok);
        for (int i = 0; i < 100 && init == null; i++) play.Run(0.1f);
        Assert.True(init);
        // Login.GoToMain's steps before the first level
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        GameGlobalData.NowPlayLevel = level;
        Singleton<NetworkManager>.Instance.SendGameStart(level, null, () => SceneManager.LoadScene("Ingame"));
        for (int i = 0; i < 100 && SceneManager.GetActiveScene().name != "Ingame"; i++) play.Run(0.1f);
        Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
        play.Run(1f);
        return play;
    }

    [Fact]
    public void Probe()
    {
        using (Play play = InLevel())
        {
            output.WriteLine("coin " + NetworkManager.Instance.userInfo.coin);
        }
    }
}
