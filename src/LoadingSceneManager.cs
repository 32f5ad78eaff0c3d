/*
 * Routes away from the loading scene. Coming from "Lobby", it calls Load, which changes to Ingame
 * only when the device reports no internet reachability and otherwise does nothing further. From
 * any other scene it changes to Lobby after a 1-second timer.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx;

public class LoadingSceneManager : MonoBehaviour {
    void Start()
    {
        if(CustomSceneManager.lastSceneName == "Lobby")
        {
            Load();
        }
        else
        {
            ToLobby();
        }
    }

    public void Load()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            OnFail();
            return;
        }
    }

    void OnFail()
    {
        ToIngame();
    }

    void OnComplete(LevelData data)
    {
        ToIngame();
    }

    void ToIngame()
    {
        CustomSceneManager.ChangeScene("Ingame");
    }

    void ToLobby()
    {
        Observable.Timer(TimeSpan.FromSeconds(1)).Subscribe(
            _ => {
                CustomSceneManager.ChangeScene("Lobby");

            }
        );
    }
}
