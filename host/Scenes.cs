using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The scenes the game loads, built from the game's own classes with the references the inspector would
/// set. Engine scenes are not written; each builder stands in for one.
/// </summary>
public static class Scenes
{
    public const string START = "GameStart";

    public static void Register()
    {
        SceneManager.RegisterScene(0, START, BuildStart);
        SceneManager.RegisterScene(1, "Login", LoginScene.Build);
        SceneManager.RegisterScene(2, "Lobby", LobbyScene.Build);
        SceneManager.RegisterScene(3, "Ingame", IngameScene.Build);
        SceneManager.RegisterScene(4, "Loading", LoadingScene.Build);
        SceneManager.RegisterScene(5, "Test", TestScenes.BuildTest);
        SceneManager.RegisterScene(6, "TestIntro", TestScenes.BuildTestIntro);
        SceneManager.RegisterScene(7, "DemoScript", TestScenes.BuildDemoScript);
    }

    static void BuildStart()
    {
        new GameObject("GameStart").AddComponent<GameStart>();
        // NetworkManager's loading pool, kept with the managers that outlive scene loads.
        if (!PathologicalGames.PoolManager.Pools.ContainsKey("NetWorkPool"))
        {
            Object.DontDestroyOnLoad(PathologicalGames.PoolManager.Pools.Create("NetWorkPool").gameObject);
        }
    }
}
