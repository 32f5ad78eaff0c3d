using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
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
        Reset();
        DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", DataPath);
        Server = withServer ? GameServer.Start(DataPath) : null;
        Environment.SetEnvironmentVariable("GAME_SERVER_URL", withServer ? Server.Url : "http://127.0.0.1:9/");
        Scenes.Register();
        SceneManager.LoadSceneNow(Scenes.START);
    }

    /// <summary>Ends the program and starts it again on the same data folder and server.</summary>
    public void Restart()
    {
        Reset();
        SceneManager.LoadSceneNow(Scenes.START);
    }

    static void Reset()
    {
        EngineLoop.Reset();
        ServiceStandIns.ResetForTest();
        NewProcess();
    }

    /// <summary>The game's classes whose statics hold state from one start of the program to the next.</summary>
    static readonly Type[] GameStatics =
    {
        typeof(GameGlobalData), typeof(GameDataManager), typeof(Lobby), typeof(StageRectOcclusion), typeof(CustomSceneManager),
        typeof(SignalManager<object>), typeof(DropController), typeof(BlockSpawner), typeof(BlockBring), typeof(TurnCompleteController),
        typeof(LevelResultChecker), typeof(UIIngameTopGoalItem), typeof(PerformanceChecker), typeof(InitialLaunchFunnelManager),
        typeof(AudioManager), typeof(AWSChallenge), typeof(OrderInLayerManager),
    };

    /// <summary>Every Singleton&lt;T&gt; of the game (its object and its quit flag are per T).</summary>
    static readonly Type[] Singletons = typeof(GameGlobalData).Assembly.GetTypes()
        .Select(t => { while (t != null && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Singleton<>))) t = t.BaseType; return t; })
        .Where(t => t != null && !t.ContainsGenericParameters).Distinct().ToArray();

    /// <summary>The listed classes' static fields as a start of the program has them, taken as the tests load.</summary>
    static (FieldInfo field, object value)[] startValues;

    [ModuleInitializer]
    internal static void TakeStartValues()
    {
        startValues = GameStatics.Concat(Singletons)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .Select(f => (f, f.GetValue(null))).ToArray();
    }

    /// <summary>Puts the game's statics back as a new process has them: values as at the start, and a new object
    /// (list, table, info) where the start made one; the popup queue (a readonly list) emptied.</summary>
    static void NewProcess()
    {
        foreach (var (field, value) in startValues)
        {
            bool made = value != null && !(value is string) && !value.GetType().IsValueType;
            field.SetValue(null, made ? Activator.CreateInstance(value.GetType()) : value);
        }
        POPUP_DEFINE.POPUP_STATE = 0;
        POPUP_DEFINE.Clear();
    }

    public void Run(float seconds) => EngineLoop.Run(seconds);

    /// <summary>Accepts the title's consent popup as the player does: types the birth year and month, then accepts.</summary>
    public void Consent(string year = "1990", string month = "5")
    {
        Commands.Run(new[] { "type", "inputYear", year });
        Commands.Run(new[] { "type", "inputMonth", month });
        Commands.Click("AcceptButton");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        Server?.Stop();
    }
}
