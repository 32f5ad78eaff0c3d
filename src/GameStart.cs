/*
 * Startup component. On Start it logs a launch funnel event, adds an SRDebugger initializer on dev
 * builds, initializes the performance, funnel, COPPA/GDPR and iOS push helpers, and caps the frame
 * rate at 60. It loads the Login scene only when CURRENT_SCENE is 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStart : Singleton<GameStart>
{
    private void Start()
    {
        //퍼포먼스 측정 iOS대응)
        Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("0-1. App Launched");

        // DEV 버전일 경우, 디버그 옵션
        if(Singleton<Version_TP>.Instance.isDevVersion)
        {
            // The debugger object is parented under this object, so it is destroyed together with
            // it.
            GameObject gameObject = new GameObject();
            gameObject.name = "SRDebugger.Init";
            gameObject.transform.parent = this.transform;
            gameObject.AddComponent<SRDebugger.SRDebuggerInit>();
        }

        PerformanceChecker.Initialize(); 

		InitialLaunchFunnelManager.Initialize(); 

        Application.targetFrameRate = 60;
        Singleton<CoppaGDPRChecker>.Instance.Initialize();
        Singleton<IosPushManager>.Instance.Initialize();

        if (GameGlobalData.CURRENT_SCENE == 0)
        {
            StartCoroutine(MoveToScene());
        }
    }

    IEnumerator MoveToScene()
    {
        // The sleep timeout is set before the scene switch, so the screen stays on from login
        // onward.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        PerformanceChecker.SendAppEvent("02. Login Scene Loading");

        SceneManager.LoadScene("Login");
        yield return null;
    }
}
