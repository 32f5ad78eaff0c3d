using System;
using System.Globalization;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: starts the server stand-in (unless GAME_SERVER_URL names one), loads scene 0, then runs
/// frames in virtual time and reads typed commands from standard input, one a line. A scene name given as
/// the argument is loaded instead of scene 0, as the editor starts the scene it has open.
/// </summary>
public static class Program
{
    const float SETTLE = 1f; // virtual seconds run after each command

    public static int Main(string[] args)
    {
        GameServer server = null;
        if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
        {
            server = GameServer.Start(Application.persistentDataPath);
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
        }
        Scenes.Register();
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("[scene] " + scene.name + " loaded");
        SceneManager.LoadSceneNow(args.Length > 0 ? args[0] : Scenes.START);
        EngineLoop.Run(SETTLE);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                continue;
            }
            if (words[0] == "quit")
            {
                break;
            }
            if (!Commands.Run(words))
            {
                Console.WriteLine("unknown command: " + line.Trim());
                continue;
            }
            EngineLoop.Run(SETTLE);
            if (EngineLoop.IsQuitting)
            {
                break;
            }
        }
        EngineLoop.Quit();
        server?.Stop();
        return 0;
    }
}

/// <summary>The typed commands; each acts as a player would, through Input or a Button.</summary>
public static class Commands
{
    public static bool Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                EngineLoop.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "key":
                Input.SetKeyDown((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                return true;
            case "click":
                return Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
            case "network":
                // The phone's connection: `network off` takes it away, `network on` gives it back.
                Application.internetReachability = words[1] == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                return true;
            case "pause":
            case "resume":
                // Leaving the app (home button) and coming back: OnApplicationPause and OnApplicationFocus.
                EngineLoop.SetPaused(words[0] == "pause");
                return true;
        }
        return BoardCommands.Run(words) || UiCommands.Run(words);
    }

    /// <summary>Presses the nth (from 1, in the order `ui` lists them) active Button named name, or else the GUI button
    /// labelled name that the last frame drew.</summary>
    public static bool Click(string name, int nth = 1)
    {
        foreach (UnityEngine.UI.Button button in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(false))
        {
            if (button.name == name && button.gameObject.activeInHierarchy && --nth == 0)
            {
                button.Press();
                return true;
            }
        }
        if (!GUI.Press(name))
        {
            Console.WriteLine("no active button " + name);
        }
        return true;
    }
}
