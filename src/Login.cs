/*
 * Runs the title screen. Start loads saved settings and level data, starts the music and hides the
 * buttons; setTitle_v2 then waits briefly and starts the COPPA/GDPR check with OnGDPRAccepted as
 * its callback. OnGDPRAccepted shows the Facebook and Guest buttons when GetFirstTitleShow returns
 * 0. Otherwise it goes straight to waiting for game data, showing the force-update popup first
 * when the server version is newer. Every path ends in CoWaitingForMoveToLobby, which polls until
 * the data is ready or a 20 second timeout loads offline data; GoToMain then picks the Ingame or
 * Lobby scene. LoadScene holds the scene switch until the locale strings have loaded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using UniRx;
using Facebook.Unity;

using System;


public class Login : Singleton<Login>
{
    /// <summary>
    /// Seconds that CoWaitingForMoveToLobby waits for server auth before it falls back to offline
    /// data. It is measured with realtimeSinceStartup, so the time scale does not affect it.
    /// </summary>
    private const float LoginTimeout = 20f; // In seconds

    /// <summary>
    /// Cleared by LogInConnectionLostPopup when its notice closes.
    /// </summary>
    public bool checkNetwork = false;
    public GameObject devObject;

    public GameObject LoginButton;
    public GameObject GuestButton;
    public GameObject LoadingAnimation;

    public GameObject Blocker;

    public Transform PopupTrans;

    [SerializeField] Text txtPlay;
    [SerializeField] Text txtGuest;

    [SerializeField] string koPlay;
    [SerializeField] string koGuest;

    /// <summary>
    /// Set when CoWaitingForMoveToLobby starts; CheckStopWaitGameInit measures the timeout from
    /// this value.
    /// </summary>
    float fStartWaitTime;

	protected Login()
    {
    }

    /// <summary>
    /// Reports a non-empty deep link URL through the network manager's app event call. Null or
    /// empty URLs are ignored.
    /// </summary>
    void DeepLinkCallback(IAppLinkResult result)
    {
        if (!string.IsNullOrEmpty(result.Url))
        {
            Singleton<NetworkManager>.Instance.SendAppEventToJandi("AppLink", result.Url.ToString());
        }
    }

    // Use this for initialization
    void Start()
    {
        Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("0-2. Title Screen is Disaplyed");
        Singleton<GameDataManager>.Instance.SetGameLevelDataFromFile();
        if (Singleton<Version_TP>.Instance.isDevVersion) { devObject.SetActive(true); }
        else { devObject.SetActive(false); }

        GameGlobalData.CURRENT_SCENE = GameGlobalData.MAIN_SCENE;

        // For the BGM, effect and hint settings, a saved value of 0 means the option is on and any
        // other value turns it off.
        if (Singleton<LocalDataManager>.Instance.GetBgmData() == 0) { GameGlobalData.isBGM = true; }
        else { GameGlobalData.isBGM = false; }

        if (Singleton<LocalDataManager>.Instance.GetEffectData() == 0) { GameGlobalData.isEffect = true; }
        else { GameGlobalData.isEffect = false; }

        if (Singleton<LocalDataManager>.Instance.GetHintData() == 0) { GameGlobalData.isHint = true; }
        else { GameGlobalData.isHint = false; }

        GameGlobalData.AppLaunchTime = DateTime.Now;
        GameGlobalData.localpush4HourFlag = true;

        // The buttons and the loader stay hidden until OnGDPRAccepted decides which of them to
        // show.
        LoginButton.SetActive(false);
        GuestButton.SetActive(false);

        LoadingAnimation.SetActive(false);

        // Random.Range with int bounds excludes the maximum, so the lobby BGM index is either 0 or
        // 1.
        GameGlobalData.lobbyBGMIDX = UnityEngine.Random.Range(0, 2);
        AudioManager.PlayBGM(SoundCommon.LOBBY_BGM,true);

        StartCoroutine(setTitle_v2());
    }

    // Update is called once per frame
    void Update()
    {
        // Escape first closes the popup named by POPUP_STATE. The force-update popup is closed
        // only when its close control is visible, so Escape cannot dismiss a mandatory update.
        if (Input.GetKeyDown(KeyCode.Escape))
        {

            if (POPUP_DEFINE.IsDisplayed())
            {
                int popID = POPUP_DEFINE.GetNowPopupState();

                if (popID == POPUP_DEFINE.QUIT_POPUP)
                {
                    PopupSingleton<QuitPopup>.Instance.Close();
                }
                else if (popID == POPUP_DEFINE.UPDATE_FORCE)
                { 
                    if(Singleton<ForceUpdatePopup>.Instance.CloseObject.activeSelf)
                        Singleton<ForceUpdatePopup>.Instance.Close();
                }
                else if (popID == POPUP_DEFINE.CONNECTION_POPUP)
                {
                    Singleton<LogInConnectionLostPopup>.Instance.Close();
                }
            }
            else
            {
                // With no popup open, the quit prompt appears only when the login buttons are
                // visible and the loader is hidden, not while data is loading.
                if (!LoadingAnimation.activeSelf)
                {
                    if (LoginButton.activeSelf)
                        PopupSingleton<QuitPopup>.Instance.ShowPopup();
                }
            }
        }
    }

    IEnumerator setTitle_v2()
    {
        Debug.LogErrorFormat("시작 시점으로 볼까? : {0}", UnityEngine.Time.realtimeSinceStartup);
        PerformanceChecker.SendAppEvent("03. Title Screen Shown and Scroll Started");
        // The two waits time the title move sound before the consent check starts.
        yield return new WaitForSeconds(0.15f);
        AudioManager.PlayEffect(SoundCommon.TITLE_MOVE);
        yield return new WaitForSeconds(0.2f);
        Singleton<CoppaGDPRChecker>.Instance.CheckCoppaGDPR(OnGDPRAccepted);
    }

    void OnGDPRAccepted()
    {
        Singleton<CoppaGDPRChecker>.Instance.DestroyPopups();
        Singleton<AdManager>.Instance.InitAdMobMediation();

        // A non-zero GetFirstTitleShow keeps the buttons hidden and the loader on, because
        // moveToLobby continues without input. A value of 0 shows the Facebook and Guest buttons
        // and waits for a tap.
        if (Singleton<LocalDataManager>.Instance.GetFirstTitleShow() != 0)
        {
            SetActiveButton(false);
        }
        else
        {
            PerformanceChecker.SendAppEvent("10. FB Login / Guest Button Appeared");
            SetActiveButton(true);
        }

        if (Singleton<FacebookManager>.Instance.isLaunchFunnel)
        {
            Singleton<FacebookManager>.Instance.isLaunchFunnel = false;
            InitialLaunchFunnelManager.SendAppEvent("01. Title Screen is Disaplyed");
        }

        // The update prompt appears only when the initial version check succeeded, forceUpdate
        // data exists and the Android version is lower than the server's. For example, version 10
        // against server version 11 shows the prompt and runs moveToLobby when it closes, while 11
        // against 11 goes straight on.
        if (Singleton<NetworkManager>.Instance.InitialVersionCheckSuccessed && Singleton<NetworkManager>.Instance.forceUpdate != null &&
            Singleton<Version_TP>.Instance.versionAndroid < Singleton<NetworkManager>.Instance.forceUpdate.version)
        {
            Singleton<ForceUpdatePopup>.Instance.ShowPopup(moveToLobby);
        }
        else
        {
            moveToLobby();
        }
    }

    /// <summary>
    /// Returns true once more than LoginTimeout seconds have passed since fStartWaitTime. For
    /// example, a wait started at 5.0 s turns true after 25.0 s.
    /// </summary>
    bool CheckStopWaitGameInit()
    {
        if (UnityEngine.Time.realtimeSinceStartup - fStartWaitTime > LoginTimeout)
            return true;

        return false;
    }
    IEnumerator CoWaitingForMoveToLobby()
    {
        fStartWaitTime = UnityEngine.Time.realtimeSinceStartup;

        // Polls every 0.1 s. After the timeout, if auth has not succeeded, offline data is loaded
        // so that the IsDataInitialized check below can pass.
        while (true)
        {
            if (!Singleton<NetworkManager>.Instance.CheckAuthSuccessed && CheckStopWaitGameInit())
            {
                Debug.Log("Time out!! Star with offline data");
                Singleton<GameDataManager>.Instance.SetOfflineGameData();
            }

            // Starts GoToMain and leaves the loop, so each wait triggers only one scene load.
            if (GameDataManager.IsDataInitialized())
            {
                StartCoroutine(GoToMain());
                break;
            }
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Does nothing when GetFirstTitleShow is 0. In that case the buttons are showing, and
    /// LoginWithFB or LoginWithGuest starts the wait instead.
    /// </summary>
    void moveToLobby()
    {
        if (Singleton<LocalDataManager>.Instance.GetFirstTitleShow() != 0)
        {
            PerformanceChecker.SendAppEvent("20. Loading Started by default");
            PerformanceChecker.SetEnterBy(PerformanceChecker.LobbyEnterBy.PREVIOUS_HISTORY);
            StartCoroutine(CoWaitingForMoveToLobby());
        }
    }

    public void LoginWithFB()
    {
        // A Facebook login needs the network. When offline, it shows the connection notice and
        // leaves the buttons as they are.
        if(NetworkManager.IsOffLine)
        {
            Singleton<LogInConnectionLostPopup>.Instance.ShowPopup();
            return;
        }

        PerformanceChecker.SendAppEvent("11-1. FB Login Button Clicked");
        PerformanceChecker.SetEnterBy(PerformanceChecker.LobbyEnterBy.LOGIN_BUTTON);
        InitialLaunchFunnelManager.SetParameter("Facebook");
        InitialLaunchFunnelManager.SendAppEvent("02. Game Start Button Clicked");
        SetActiveButton(false);
        Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Title", 1);
        Singleton<FacebookManager>.Instance.CallFBLoginByTitle(FBCallBack);
    }

    private void FBCallBack()
    {
        // After the Facebook login call returns, a 0.3 s UniRx timer delays the start of the data
        // wait and the auth request.
        Observable.Timer(TimeSpan.FromSeconds(0.3f)).Subscribe(delegate (long _)
        {
            PerformanceChecker.SendAppEvent("12-1. Loading Started as FB User");
            gotoLogin_FB();
        });
    }

    public void gotoLogin_FB()
    {
        LoadingAnimation.SetActive(true);

        // The wait starts before the auth request, so its timeout counts from the moment of the
        // request.
        StartCoroutine(CoWaitingForMoveToLobby());
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(null);
    }

    public void LoginWithGuest()
    {
        PerformanceChecker.SendAppEvent("11-2. Guest Button Clicked");
        PerformanceChecker.SetEnterBy(PerformanceChecker.LobbyEnterBy.GUEST_BUTTON);
        InitialLaunchFunnelManager.SetParameter("Guest");
        InitialLaunchFunnelManager.SendAppEvent("02. Game Start Button Clicked");

        // The guest login has no offline check; if auth never succeeds, the wait's timeout falls
        // back to offline data.
        SetActiveButton(false);
        Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Title", 2);
        Observable.Timer(TimeSpan.FromSeconds(0.3f)).Subscribe(delegate (long _)
        {
            PerformanceChecker.SendAppEvent("12-2. Loading Started as Guest");
            gotoLogin2();
        });
    }

    private void gotoLogin2()
    {
        LoadingAnimation.SetActive(true);

        StartCoroutine(CoWaitingForMoveToLobby());
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(null);
    }

    public void ResetPlayerPrefs()
    {
    }

    void StartCallback()
    {
        SceneManager.LoadScene("Ingame");
    }

    IEnumerator GoToMain()
    {
        Singleton<FacebookManager>.Instance.SendAppEventInitialLaunchFunnel("03. Loading Resources Finished", InitialLaunchFunnelParameter.Null, 0);

        // When the server sent level data, it is compared against the cached level file before
        // anything else happens.
        if (GameDataManager.GameData.newLevelsInfo != null)
        {
            Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        }

        // Offline play is treated as not logged in to Facebook.
        if (NetworkManager.IsOffLine)
        {
            Singleton<FacebookManager>.Instance.isFBLogin = false;
        }

        Singleton<LifeManager>.Instance.StartLifeManager();

        // Yields one frame after starting the life manager, before choosing the scene.
        yield return null;

        // A player at game level 1 goes straight into level 1, with three zero stars sent as the
        // start record; anyone else, including a null userInfo, goes to the lobby. Only when
        // GetFirstPlayData is 0 does this branch also call SetFirstPlayData.
        if (Singleton<LocalDataManager>.Instance.GetFirstPlayData() == 0)
        {
            if (Singleton<NetworkManager>.Instance.userInfo != null && Singleton<NetworkManager>.Instance.userInfo.game_level == 1)
            {
                Singleton<LocalDataManager>.Instance.SetFirstPlayData();
                GameGlobalData.NowPlayLevel = 1;
                List<int> starList = new List<int>();
                starList.Add(0);
                starList.Add(0);
                starList.Add(0);
                Singleton<NetworkManager>.Instance.SendGameStart(GameGlobalData.NowPlayLevel, starList, null);
                SceneManager.LoadScene("Ingame");
            }
            else
                LoadScene("Lobby");
        }
        else
        {
            if (Singleton<NetworkManager>.Instance.userInfo != null && Singleton<NetworkManager>.Instance.userInfo.game_level == 1)
            {
                GameGlobalData.NowPlayLevel = 1;
                List<int> starList = new List<int>();
                starList.Add(0);
                starList.Add(0);
                starList.Add(0);
                Debug.LogError("1");
                Singleton<NetworkManager>.Instance.SendGameStart(GameGlobalData.NowPlayLevel, starList, null);
                SceneManager.LoadScene("Ingame");
            }
            else
                LoadScene("Lobby");
        }
    }

    private void gotoLogin()
    {
        StartWithPreviousGameInitData();
    }

    public void SetActiveButton(bool isActive)
    {
        if (isActive)
        {
            LoadingAnimation.SetActive(false);
            LoginButton.SetActive(true);
            GuestButton.SetActive(true);
        }
        else
        {
            LoadingAnimation.SetActive(true);
            LoginButton.SetActive(false);
            GuestButton.SetActive(false);
        }
    }

    public void LoadScene(string sceneName)
    {
        // Clears POPUP_STATE, then loads the scene at once if the locale is ready. Otherwise, when
        // offline, it starts the locale load if none is running, and waitForLocale loads the scene
        // when the strings arrive.
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

        if (Singleton<LocaleManager>.Instance.Loaded)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }
        else
        {
            if (NetworkManager.IsOffLine)
            {
                if (!Singleton<LocaleManager>.Instance.InProgress && !Singleton<LocaleManager>.Instance.Loaded)
                {
                    Debug.Log("Locale Offline Init");
                    Singleton<LocaleManager>.Instance.Initialize();
                }
            }

            StartCoroutine(waitForLocale(delegate ()
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
            }));
        }
    }

    /// <summary>
    /// Waits for the locale. If the initial version check has not succeeded, it calls Initialize
    /// once and then waits without checking the network again. OnLoadComplete runs only after
    /// Loaded is true.
    /// </summary>
    IEnumerator waitForLocale(Action OnLoadComplete)
    {
        Debug.Log("[TP_LOCALE] : wait for load");
        bool bLost = false;

        while (!Singleton<LocaleManager>.Instance.Loaded)
        {
            if (!Singleton<NetworkManager>.Instance.InitialVersionCheckSuccessed)
            {
                Debug.Log("[TP_LOCALE] : network lost when wait for load...");
                bLost = true;
                Singleton<LocaleManager>.Instance.Initialize();
                break;
            }
            yield return null;
        }

        if (bLost)
        {
            while (!Singleton<LocaleManager>.Instance.Loaded)
            {
                yield return null;
            }
        }

        OnLoadComplete();
    }

    /// <summary>
    /// Skips auth entirely: it sets offline data and runs GoToMain straight away.
    /// </summary>
    public void StartWithPreviousGameInitData()
    {
        Singleton<GameDataManager>.Instance.SetOfflineGameData();
        StartCoroutine(GoToMain());
    }
}
