using System;
using System.IO;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game as the host does: a fresh data folder, the server stand-in, scene 0.</summary>
public sealed class Play : IDisposable
{
    public readonly GameServer Server;
    public readonly string DataPath;

    public Play(bool withServer = true)
    {
        EngineLoop.Reset();
        ServiceStandIns.ResetForTest();
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Server = withServer ? GameServer.Start(DataPath) : null;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", withServer ? Server.Url : "http://127.0.0.1:9/");
        Scenes.Register();
        SceneManager.LoadSceneNow(Scenes.START);
    }

    public void Run(float seconds) => EngineLoop.Run(seconds);

    public void Dispose()
    {
        EngineLoop.Reset();
        Server?.Stop();
    }
}
