/*
 * Sends the game's requests to its server over HTTP and keeps the player's session and game-start
 * state. Each request is a JSON object with a "cmd" name and a "params" object, sent through a new
 * ServerProxy with the stored retry count and timeouts. Success and error callbacks then update
 * shared globals, local data and popups. Offline traces queued while unreachable are uploaded
 * before game init, and offLineSendPot tells the upload callback which request to resume
 * afterwards. Awake picks the server URL before Start sends the version check, reads the saved
 * timeouts and starts Firebase.
 */
using Facebook.Unity;
using Firebase;
using Firebase.Messaging;
using Google;
using Hellmade.Sound;
using JsonFx.Json;
using Network.contents;
using PathologicalGames;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;

public partial class NetworkManager : Singleton<NetworkManager>
{
    public ForceUpdate forceUpdate;
    
    public Dictionary<string, string> OptionList = new Dictionary<string, string>();

    public bool checkAuthFinished = false;
    public UniRx.Subject<UniRx.Unit> authFinishNotification = new UniRx.Subject<UniRx.Unit>(); // 인증 완료 알림

    public bool downloadGameInitCompleted = false;
    public string mapVersionStr = string.Empty;
    /// <summary>
    /// These are GameConstant defaults. Start replaces both timeouts with the values saved in
    /// LocalDataManager, but it does not reload retry.
    /// </summary>
    public int retry = GameConstant.NETWORK_DEFAULT_RETRY_COUNT;
    public double connectionTimeout = GameConstant.NETWORK_DEFAULT_CONNECTION_TIMEOUT;
    public double timeout = GameConstant.NETWORK_DEFAULT_TIMEOUT;
    public ServerProxy proxy = new ServerProxy();
    /// <summary>
    /// This is only a starting value. Awake overwrites it with the dev or live address, and a
    /// GAME_SERVER_URL environment variable then takes precedence over both.
    /// </summary>
    private string serverURL = "https://live.server.example/homestory/api.php";

    public bool InitialVersionCheckSuccessed = false;
    public bool CheckAuthSuccessed = false;
    private Transform loadTr;
    public bool isNetWorking = false;
    public string AdvertisingID = string.Empty;

    public bool isSendStatusAppEvent = false;

    public int pay_count = 0;
    public int pay_price = 0;
    public int days_purchase_after = 0;

    public int days_last_login = 0; // 최근 접속일수 (오늘 - 2019년 5월 1일)
    public int days_last_install = 0; // 최근 설치 일수 (오늘 - 앱 설치 첫날)
    public string date_install; // yyyy-mm-dd
    public string is_new_player;

    public string game_fail_count;
    public string game_success_count;
    public string game_again_count; 
    public string game_again_success_count; 
    public string game_again_fail_count; 

    private string initString = string.Empty;

    /// <summary>
    /// Tells the offline-upload success callback what to resume: 1 runs SendGameInit again and 2
    /// sends the purchase message held in tempItemBuy. Any other value only clears the uploaded
    /// data.
    /// </summary>
    private int offLineSendPot = 0;
    private string tempItemBuy;
    
    private string accessToken = string.Empty;
    private bool isShowConPopup = false;

    public bool isShowSuccessLogin = false;

    private Action gameStartCallback;
    private Action tBoxgameStartCallback;

    public bool isSuceesTreasureResult = false;

    private GameStart_Json _gameInfo;
    private GameStartTbox_Json _gameTboxInfo;
    
    public bool isCheckTreasureNetwork;
    public int freeGachaRemaintime;
    public int salePayGacha;
    public int paidGachaCount;
    public int is_tutorial;
    public int gacha_free_since_ago;
    
    private string itemBuyHash = string.Empty;
    private string heartBuyHash = string.Empty;

    private int buyId;
    private int buyBundleId;

    private int diffItemCoin;

    private int locationID;

    public List<UserInfo> leagueMemberList = new List<UserInfo>();
    public bool includeLeague = true;
    public int leagueEndTime = 0; // TouchEnd 전까지 비교할 시간
    public int gapTime = 0;
    public int getLeagueDataLastTime = 0; // MainScene에서만 사용될 변수
    public bool renewalRankData = false; // MainScene에서만 사용될 변수   -> Lobby보내기 전에 서버에 다시 요청보낼 때 사용됨
    public bool noLeague = false; // 리더보드의 상태
    public bool showLeagueIcon = false;
    public bool fbLogoutFlag = false;
    public int myMaxLeagueType = 0;

    public Dictionary<string, Texture> leagueMemberPictureDictionary;

    Action Call_ServerSend_CallBack = null;

    public int popupLocation;

    public Items[] data2; // 팝업 리스트에서 아이템 바로 구매 아이템을 담고 있다.

    private string appevent_daily_status_1;

    public string user_group_1;

    public ExtraQuestResult_Json extraQuestreward;
    private QuestResult_Json gameResultQuest;
    private CoinSaleResult_Json coinSaleResult;
    public TreasureResult_Json treasureResult;
    private TreasureCheckInfo treasureCheckInfo;

    public Network.contents.Respnse_Welcomeback welcomeback;

    public GachaList gachaRewardItemList;
    private CostumeInfo costuemSpecList;
    public List<GachRewardList> myGachaRewardList;
    public GachRewardAllList myAllRewardList;

    private WelcomebackRewardInfo welcomebackOver7DaysRewardInfo;

    private Action QuestActionDelegate;
    public Dictionary<string, Texture> userPictureDictionary;
    private Action<string> NotifierPortraitReady;
    public int tmpTarget;
    private ResponseImgDelegate _ResponseImgDelegate;
    private Texture2D tempTexture;
    private string topic = "TestTopic";
    /// <summary>
    /// Holds an empty lambda so it can be called before Awake assigns the Android Firebase
    /// initialiser.
    /// </summary>
    private Action initFirebaseAction = () => { };
    public int prevCoin;
    private Action OnSuccessWelcomeBack7DayInfo;
    private Action OnFailWelcomeBack7DayInfo;

    protected NetworkManager()
    {
    }

    public string ServerURL
    {
        get { return serverURL; }
    }

    /// <summary>
    /// Posts a JSON message to a fixed webhook: eventName becomes the body and token is the single
    /// connect-info entry. No callback is registered, so a failed post is not reported here.
    /// </summary>
    public void SendAppEventToJandi(string eventName, string token)
    {
        string jandiWebHookURL = "https://wh.jandi.com/connect-api/webhook/YOUR_TEAM_ID/YOUR_WEBHOOK_TOKEN";

        BestHTTP.HTTPRequest request = new BestHTTP.HTTPRequest(new Uri(jandiWebHookURL), BestHTTP.HTTPMethods.Post);

        request.AddHeader("Accept", "application/vnd.tosslab.jandi+json");
        request.AddHeader("Content-Type", "application/json");
        JandiAppEvent data = new JandiAppEvent();
        data.body = eventName;
        data.connectColor = "#FAC11B";
        data.connectInfo = new List<JandiConnectInfo>();
        data.connectInfo.Add(new JandiConnectInfo("token", token));

        // Serialised with JsonFx and sent as UTF-8 raw bytes, which matches the JSON content type
        // set in the headers.
        string jsonString = JsonFx.Json.JsonWriter.Serialize(data);
        byte[] bytes = Encoding.UTF8.GetBytes(jsonString.ToCharArray());

        request.RawData = bytes;
        request.Send();
    }

    /// <summary>
    /// Shows or hides the network wait UI for the current scene. In the lobby, the blockers are
    /// turned on only when loadTr is not spawned in the NetWorkPool, and isShowBlocker picks
    /// LoadingBlocker over PopupBlocker. In-game, the work is left to GameManager. In other scenes
    /// a show request leaves isNetWorking unchanged.
    /// </summary>
    public void ShowLoadingAnimation(bool isActive, bool isShowBlocker = false)
    {
        if (isActive == true)
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                isNetWorking = true;

                if (PoolManager.Pools["NetWorkPool"].IsSpawned(loadTr) == false)
                {
                    if (isShowBlocker == true)
                    {
                        Singleton<Lobby>.Instance.LoadingBlocker.SetActive(true);
                    }
                    else
                    {
                        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
                    }

                    Singleton<Lobby>.Instance.LoadingTextAni.SetActive(true);
                }

            }
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                isNetWorking = true;
                Singleton<GameManager>.Instance.ShowNetworkLoadingBlocker(true);
            }
        }
        else
        {
            // Hiding clears isNetWorking and returns loadTr to the pool in every scene. In the
            // lobby only LoadingBlocker and the text animation are turned off; PopupBlocker is
            // left as it is.
            isNetWorking = false;
            if (PoolManager.Pools["NetWorkPool"].IsSpawned(loadTr) == true)
            {
                PoolManager.Pools["NetWorkPool"].Despawn(loadTr);
                loadTr = null;
            }

            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.LoadingBlocker.SetActive(false);
                Singleton<Lobby>.Instance.LoadingTextAni.SetActive(false);
            }
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                Singleton<GameManager>.Instance.ShowNetworkLoadingBlocker(false);
            }
        }
    }

    /// <summary>
    /// Runs before Start, so the server URL is settled before Start sends the version check.
    /// </summary>
    private void Awake()
    {
        if (Singleton<Version_TP>.Instance.isDevVersion)
        {
            serverURL = "https://dev.server.example/homestory/api.php";
        }
        else
        {
            serverURL = "https://live.server.example/homestory/api.php";
        }
        // GAME_SERVER_URL points the game at another server, such as the stand-in on this machine.
        serverURL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? serverURL;

        initFirebaseAction = implInitFirebaseAndroid;
    }

    public void Start()
    {
        Singleton<NetworkManager>.Instance.proxy.SendCheckVersion();

        // The country code is fetched only when none is stored yet.
        if (String.IsNullOrEmpty(Singleton<LocalDataManager>.Instance.GetCountryCode()))
        {
            GetCountryCode().Subscribe(
                    resultCode =>
                    {
                        // Any result other than NETWORK_ERROR_NONE falls back to the background
                        // lookup; a successful fetch needs nothing more here.
                        if (resultCode != NETWORK_ERROR_CODE.NETWORK_ERROR_NONE)
                        {
                            GetCountryCodeBackGround();
                            return;
                        }
                    },
                    e => { Debug.LogError(string.Format("[TP_NET] GetCountryCode Error: {0} {1} {2}", e.Message, e.Source, e.StackTrace)); }
                );
        }
        // The advertising ID arrives asynchronously, so AdvertisingID stays empty until this
        // callback runs.
        Application.RequestAdvertisingIdentifierAsync((string advertisingId, bool trackingEnabled, string error) =>
        {
            Debug.Log("advertisingId " + advertisingId + " " + trackingEnabled + " " + error);
            AdvertisingID = advertisingId;
        });

        // A first-play value of 0 marks a fresh install, so the install time is recorded from the
        // local clock as a string.
        if (Singleton<LocalDataManager>.Instance.GetFirstPlayData() == 0)
        {
            Singleton<LocalDataManager>.Instance.SetFirstInstallTime(System.DateTime.Now.ToString());
        }

        // From here on, each request that reads these fields uses the saved timeouts.
        connectionTimeout = Singleton<LocalDataManager>.Instance.GetConnectionTimeout();
        timeout = Singleton<LocalDataManager>.Instance.GetTimeout();

        // The portrait caches are created here, so they are null until Start has run.
        userPictureDictionary = new Dictionary<string, Texture>();
        leagueMemberPictureDictionary = new Dictionary<string, Texture>();

        // Firebase is initialised only when its dependencies resolve; otherwise it is skipped and
        // an error is logged.
        Firebase.DependencyStatus dependencyStatus = Firebase.FirebaseApp.CheckDependencies();

        if (dependencyStatus == Firebase.DependencyStatus.Available)
        {
            InitializeFirebase();
        }
        else
        {
            Debug.LogError("Could not resolve all Firebase dependencies: " + dependencyStatus);
            // Firebase Unity SDK is not safe to use here.
        }
    }

    /// <summary>
    /// Adds the account and client identifiers to a params object. Callers skip this when ca_uid is
    /// "none" or "off", which the code treats as having no server account.
    /// </summary>
    void AddDeviceAndVersionAndCAUID(ref JSONObject json)
    {
        json.AddField("ca_uid", Singleton<LocalDataManager>.Instance.GetCAUID());
        json.AddField("device", Singleton<Version_TP>.Instance.Device_Text);
        json.AddField("version", Singleton<Version_TP>.Instance.versionAndroid);
    }

    public void SendCheckVersionOnly()
    {
        Debug.LogError("여기 보이면 안됨 꼭 처리 필요 - 버전 체크 처리 전환 2");
    }

    private void OnResponseCheckVersionOnly(string result, string cmd, int retry)
    {
        Debug.LogError("여기로 진입 안됨. 호출되는 로직 제거됨. 들어오면 오류");
    }

    /// <summary>
    /// Shared failure path of the Facebook login flow. It hides the wait UI, drops the pending
    /// connect-popup flag and logs out of Facebook when a token is held.
    /// </summary>
    private void OnFailedWithFBLogin()
    {
        ShowLoadingAnimation(false);

        isShowConPopup = false;

        if (Singleton<FacebookManager>.Instance.fbAccessToken != string.Empty)
        {
            Singleton<FacebookManager>.Instance.FBLogOut();
        }
    }

    /// <summary>
    /// 페북으로 로그인
    /// </summary>
    public void SendCheckAuthWithFB(string accessToken, bool fallbackToGuestMode, bool isShowConnectPopup)
    {
        ShowLoadingAnimation(true);
        // Whether auth succeeded or not, the callback first closes the current popup and resets
        // the popup state.
        proxy.SendCheckAuth((isSuccess) =>
        {
            int state = POPUP_DEFINE.GetNowPopupState();
            POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
            POPUP_DEFINE.Clear();
            Singleton<PopupManager>.Instance.ClosePopup(state);

            if (isSuccess == true && IsOffLine == false)
            {
                // An empty token is passed because SendGameInit puts in the Facebook access token
                // itself when logged in. isLobbyLogin is true so the success-login message can be
                // shown.
                Singleton<NetworkManager>.Instance.SendGameInit(string.Empty, true, 0, (result) =>
                {
                    if (result == true)
                    {
                        if (GameDataManager.GameData.newLevelsInfo != null)
                        {
                            Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
                        }

                        // SendGameInit already computed isShowSuccessLogin from the earlier value
                        // of isShowConPopup, so this assignment only affects later game-init
                        // calls.
                        this.isShowConPopup = isShowConnectPopup;
                        SceneManager.LoadScene("Lobby");
                    }
                    else
                    {
                        OnFailedWithFBLogin();
                    }
                });   
            }
            else
            {
                OnFailedWithFBLogin();
            }
        });
    }

    /// <summary>
    /// offline 상태에서 쌓이는 trace array 로직 처리
    /// </summary>
    public void SendLocalDataTreasure()
    {
        // With no server account there is nothing to upload to, so the queued traces stay in local
        // storage.
        if (Singleton<LocalDataManager>.Instance.GetCAUID() == "none" || Singleton<LocalDataManager>.Instance.GetCAUID() == "off")
        {
            return;
        }

        // isShowBlocker true selects LoadingBlocker rather than PopupBlocker in the lobby.
        ShowLoadingAnimation(true, true);

        string message = Singleton<OfflineDataManager>.Instance.GetOfflineDataToString();

        CallforLocalDataTreasureByBestHTTP(message);
    }

    /// <summary>
    /// BestHTTP 으로 send 하기.
    /// </summary>
    private void CallforLocalDataTreasureByBestHTTP(string message)
    {
        // A new proxy is made for this request instead of using the proxy field. The message is
        // the whole offline queue already serialised.
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, (response, cmd, retry) =>
        {
            // The treasure variant clears the offline data and hides the loading animation on
            // success as well as on error.
            Singleton<OfflineDataManager>.Instance.ClearOfflineData();
            ShowLoadingAnimation(false);
        },
        (errorCode) =>
        {
            // On error the offline data is not cleared, so the same traces are sent again by the
            // next upload.
            Debug.Log("error");
            ShowLoadingAnimation(false);
        }, String.Empty);
    }

    /// <summary>
    /// 오프 라인 트레이스 보내기.
    /// </summary>
    private void SendLocalData(string token = "", bool isLobbyLogin = false, int mapId = 0, System.Action<bool> onComplete = null)
    {
        
        // Uploads the queued offline traces before going on with the request that triggered the
        // upload. Its parameters are passed through unchanged so SendGameInit can run again with
        // them.
        if (Singleton<LocalDataManager>.Instance.GetCAUID() == "none" || Singleton<LocalDataManager>.Instance.GetCAUID() == "off")
        {
            return;
        }

        string message = Singleton<OfflineDataManager>.Instance.GetOfflineDataToString();
        CallforLocalDataByBestHTTP(message, token, isLobbyLogin, mapId, onComplete);
    }

    /// <summary>
    /// BestHTTP 으로 send 하기.
    /// </summary>
    private void CallforLocalDataByBestHTTP(string message, string token = "", bool isLobbyLogin = false, int mapId = 0, System.Action<bool> onComplete = null)
    {
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, (response, cmd, retry) =>
        {
            // Clearing must come before resuming. SendGameInit checks IsOfflineDataExist first,
            // and with data still queued it would start another upload instead of the init.
            Singleton<OfflineDataManager>.Instance.ClearOfflineData();
            if (offLineSendPot == 1)
            {
                SendGameInit(token, isLobbyLogin, mapId, onComplete);
            }
            else if (offLineSendPot == 2)
            {
                CallforItemBuyByBestHTTP(tempItemBuy);
            }
        },
        (errorCode) =>
        {
            Debug.LogError("CallforLocalDataByBestHTTP error " + errorCode);
            ShowLoadingAnimation(false);

            // When game init was waiting on this upload on the title scene, the game continues
            // with the last stored game-init data.
            if (offLineSendPot == 1 && GameGlobalData.CURRENT_SCENE == GameGlobalData.MAIN_SCENE)
            {
                Singleton<Login>.Instance.StartWithPreviousGameInitData();
            }

            // The game init that waits on this upload reports that no data came.
            if (onComplete != null)
            {
                onComplete(false);
            }
        }, String.Empty);
    }

    /// <summary>
    /// BackEnd에 레벨 다운로드 요청
    /// </summary>
    public void SendGameInit(string token = "", bool isLobbyLogin = false, int mapId = 0, System.Action<bool> onComplete = null)
    {
        // A logged-in Facebook session overrides any token passed by the caller.
        if ( Singleton<FacebookManager>.Instance.isFBLogin)
        {
            token = Singleton<FacebookManager>.Instance.fbAccessToken;
        }

        // offline trace가 남아있으면 offline일 경우를 대비해서 linearTable 파일로 대체처리한 것을 방지하기 위해 임시로 넣음.
        if (Singleton<OfflineDataManager>.Instance.IsOfflineDataExist() == true && IsOffLine == false)
        {
            // Example: two traces are queued and the device is online. offLineSendPot becomes 1
            // and the upload runs. On success the data is cleared and SendGameInit runs again with
            // the same arguments, this time building the request.
            offLineSendPot = 1;
            SendLocalData(token, isLobbyLogin, mapId, onComplete);
            return;
        }

        // A pending GDPR choice is uploaded once; the flag is cleared first so a later init does
        // not send it again.
        if (GameGlobalData.UploadGDPR == true) 
        {
            GameGlobalData.UploadGDPR = false;
            UploadGDPRStatus(GameGlobalData.uploadGDPR_Status);
        }

        // Example: isLobbyLogin true with isShowConPopup false leaves isShowSuccessLogin false; it
        // is true only when both are true.
        isShowSuccessLogin = isLobbyLogin;

        if (isShowConPopup == false)
        {
            isShowSuccessLogin = false;
        }

        JSONObject json = new JSONObject();
        json.AddField("cmd", "game_init_v2");
        json.AddField("id", 0);

        JSONObject json2 = new JSONObject();

        // mapId 1 sends ab_flag "a" and 2 sends "b"; 0 or any other value sends no ab_flag.
        if (mapId == 1)
        {
            json2.AddField("ab_flag", "a");
        } else if (mapId == 2)
        {
            json2.AddField("ab_flag", "b");

        }


        // MAX_LEVEL carries the count of levels cached locally.
        json2.AddField("MAX_LEVEL", Singleton<GameDataManager>.Instance.GetCachedLevelDataCount());
        json2.AddField("locale", Singleton<LocaleManager>.Instance.GetSystemLanguageCode().ToString());

        // ca_uid가 없으면 false 라는 전제로 설계
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            // Identifiers and the access token go only with a real account. A guest init carries
            // just MAX_LEVEL, locale and the optional ab_flag.
            AddDeviceAndVersionAndCAUID(ref json2);
            if (token != string.Empty)
            {
                json2.AddField("access_token", token);
            }
        }


        json.AddField("params", json2);

        CallforGameInitByBestHTTP(json.ToString(), onComplete);
    }

    /// <summary>
    /// Null, empty and the literal body "[null]" count as no data; any other text counts as a
    /// response, even if it is not valid JSON.
    /// </summary>
    bool IsResponseNull(string response)
    {
        if (string.IsNullOrEmpty(response) == true)
        {
            return true;
        }

        if (response == "[null]")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// BestHTTP 게임 초기화
    /// </summary>
    private void CallforGameInitByBestHTTP(string message, System.Action<bool> onComplete = null)
    {
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, message, Singleton<NetworkManager>.Instance.retry, Singleton<NetworkManager>.Instance.connectionTimeout, Singleton<NetworkManager>.Instance.timeout, (response, cmd, retry) =>
        {

            // The first-title flag is set to 1 when it is missing or 0, on every successful reply,
            // including replies with no data.
            bool isFirstTitleShow = Singleton<LocalDataManager>.Instance.HasFirstTitleShow();
            if (isFirstTitleShow == false || Singleton<LocalDataManager>.Instance.GetFirstTitleShow() == 0)
            {
                Singleton<LocalDataManager>.Instance.SetFirstTitleShow(1);
            }
            Debug.Log("game_init : " + response.DataAsText);
            // The raw body is saved to HexaGameInit.txt in persistent storage before it is
            // checked, replacing the previous copy.
            System.IO.File.WriteAllText(Application.persistentDataPath + "/HexaGameInit.txt", response.DataAsText);

            if (!IsResponseNull(response.DataAsText))

            {
                // SetAllGameData receives the raw response text, and NowPlayLevel is then reset to
                // 0 so no level stays selected after new data arrives.
                Singleton<GameDataManager>.Instance.SetAllGameData(response.DataAsText, false);

                if (isSendStatusAppEvent == true)
                {
                    Singleton<FacebookManager>.Instance.SendAppEventPlayerState();
                }

                GameGlobalData.NowPlayLevel = 0;
            }
            else
            {
                // 이전 게임 데이터를 가져와라.
                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.MAIN_SCENE)
                {
                    // A reply with no data is handled as a soft failure: the title scene falls
                    // back to the stored data and other scenes get the error popup. onComplete
                    // receives false, and the early return leaves downloadGameInitCompleted
                    // unchanged.
                    Singleton<Login>.Instance.StartWithPreviousGameInitData();
                }
                else
                {
                    PostPopupProcess();
                }

                if (onComplete != null)
                {
                    onComplete(false);
                }

                ShowLoadingAnimation(false);

                return;
            }

            // Reached only with real data, so this flag marks a game init that was fully applied.
            downloadGameInitCompleted = true;

            POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
            POPUP_DEFINE.Clear();
            if (onComplete != null)
            {
                onComplete(true);
            }

            ShowLoadingAnimation(false);
            Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("0-3. Loading Resources Finished");
        },
       OnFailedInitGameData, "8888_GAME_INIT");
    }
                     
    /// <summary>
    /// Handles a request failure for game init; onComplete is not called on this path. Recovery
    /// depends on the scene: the title scene uses the stored init data, in-game returns to the
    /// Lobby, and other scenes go through PostPopupProcess.
    /// </summary>
    private void OnFailedInitGameData(int errorCode)
    {
        Debug.LogErrorFormat("error gameInit : {0}", errorCode);
        ShowLoadingAnimation(false);

        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.MAIN_SCENE)
        {
            Singleton<Login>.Instance.StartWithPreviousGameInitData();
        }
        else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
        {
            SceneManager.LoadScene("Lobby");
        }
        else
        {
            PostPopupProcess();
        }
    }

    /// <summary>
    /// Closes the popup recorded in POPUP_STATE for the lobby or in-game scene, then queues
    /// NET_ERROR_POPUP. In any other scene it returns before queueing, so no error popup appears.
    /// </summary>
    private void PostPopupProcess()
    {
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            if (POPUP_DEFINE.POPUP_STATE == 11)
            {
                PopupSingleton<OptionPopup>.Instance.Close();
            }
            else if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_INFO_POPUP)
            {
                PopupSingleton<LevelInfoPopup>.Instance.Close();
            }
            else if (POPUP_DEFINE.POPUP_STATE == (int)POPUP.LIFE_SHOP)
            {
                PopupSingleton<LifeShopPopup>.Instance.Close();
            }
            else if (POPUP_DEFINE.POPUP_STATE == (int)POPUP.MESSAGE_SHOP)
            {
                PopupSingleton<MessagePopup>.Instance.Close();
            }
            else if (POPUP_DEFINE.POPUP_STATE == RankingPopup.RANKING_POPUP)
            {
                PopupSingleton<RankingPopup>.Instance.OnClose();
            }
        }
        else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
        {
            if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_INFO_POPUP)
            {
                PopupSingleton<LevelInfoPopup>.Instance.Close2();
            }
            else if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP)
            {
                PopupSingleton<InGameLifeShopPopup>.Instance.Close();
            }
            else if (POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.IN_GAME_MESSAGE_POPUP)
            {
                PopupSingleton<InGameMessagePopup>.Instance.Close();
            }
        }
        else
        {
            return;
        }

        POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
    }


    /// <summary>
    /// 버튼 인게임 시작시 BackEnd에 정보 전달
    /// </summary>  
    public void SendGameStart(int gid, List<int> iID, Action _gameStartCallback = null)
    {
        // The move handle is reset first, so an offline or failed start leaves 0 rather than the
        // previous game's value.
        GameGlobalData.gameLevelMoveHandle = 0;

        // Only one start callback is kept: a second call before the reply replaces the first, and
        // each call site nulls it after running it.
        gameStartCallback = _gameStartCallback;

        JSONObject json = new JSONObject();
        json.AddField("cmd", "game_start");
        json.AddField("id", 0);

        JSONObject json2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref json2);
        }
        json2.AddField("gid", gid);

        // A null list becomes four zeros, giving special_ball_1 to special_ball_4 = 0. Example:
        // [3, 0, 5] sends special_ball_1 = 3, special_ball_2 = 0 and special_ball_3 = 5.
        if (iID == null) // 파라미터의 iID가 있는지 한번 확인해 볼 수 있도록 합니다.
        {
            iID = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                iID.Add(0);
            }
        }

        for (int i = 0; i < iID.Count; i++)
        {
            json2.AddField("special_ball_" + (i + 1), iID[i]);
        }

        // crystal is 1 only for challenge play.
        json2.AddField("crystal", GameGlobalData.isChallenge == false ? 0 : 1);

        json.AddField("params", json2);

        // Without connectivity or without an account, only the params object is queued as a
        // game_start trace, and the callback runs at once so play can begin offline.
        if (Application.internetReachability == NetworkReachability.NotReachable || Singleton<LocalDataManager>.Instance.GetCAUID() == "none" || Singleton<LocalDataManager>.Instance.GetCAUID() == "off")
        {
            Singleton<OfflineDataManager>.Instance.AddOfflineData(EnumOfflineDataType.game_start, json2);

            if (gameStartCallback != null) // 게임을 시작할때 이전 데이터를 클리어 시키지 않고 있음. OnFailResponseStartGame -> (AddOfflineData 로 대체 하여 인터넷 없을 시에도 로그인 처리 가능)
            {
                gameStartCallback();
                gameStartCallback = null;
            }
        }
        else
        {
            CallforGameStartByBestHTTP(json.ToString());
        }

    }


    /// <summary>
    /// BestHTTP 버튼 인게임 시작시 BackEnd에 정보 전달
    /// </summary>
    private void CallforGameStartByBestHTTP(string message)
    {
        // Sends game_start with no retries and its own timeouts. The level data is first set from
        // the local level list, so a failed reply still leaves that level to play.
        Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData = levelInfoList[GameGlobalData.NowPlayLevel - 1];
        ServerProxy proxy = new ServerProxy();
        proxy.SendMessage(serverURL, message, 0, GameConstant.NETWORK_GAME_START_CONNECTION_TIMEOUT, GameConstant.NETWORK_GAME_START_TIMEOUT, (response, cmd, retry) => {

            downloadGameInitCompleted = true;

            if (response.DataAsText != null)
            {
                Debug.LogFormat("game start : {0}", response.DataAsText);

                JSONObject jsonG = new JSONObject(response.DataAsText, -2, false, false);

                // A parse problem is reported through SendJsonError or SendJsonListError, but the
                // callback further down still runs.
                if (jsonG == null)
                {
                    SendJsonError(cmd, retry);
                }
                else if (jsonG.list == null)
                {
                    SendJsonListError(cmd, retry);
                }

                if (jsonG != null && jsonG.list != null)
                {
                    for (int i = 0; i < jsonG.list.Count; i++)
                    {
                        // Each element with a gameInfo key is parsed. On success, with a level
                        // selected and a start still pending, the server's level data replaces the
                        // locally set one. move_handle is taken from the reply whether success is
                        // true or not.
                        if (jsonG.list[i].keys.Contains("gameInfo"))
                        {
                            _gameInfo = JsonUtility.FromJson<GameStart_Json>(jsonG.list[i].ToString());
                            if (_gameInfo.success)
                            {
                                if (GameGlobalData.NowPlayLevel > 0 && gameStartCallback != null)
                                {
                                    Debug.Log("game level : " + GameGlobalData.NowPlayLevel);
                                    LevelData loadLevelData = levelInfoList[GameGlobalData.NowPlayLevel - 1];
                                    loadLevelData = _gameInfo.gameInfo;
                                    
                                    Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData = loadLevelData;
                                    
                                    DebugX.Log($"loaded Level{loadLevelData.block_data}");
                                }
                            }
                            GameGlobalData.gameLevelMoveHandle = _gameInfo.move_handle;
                        }
                    }
                }
            }

            // The pending start callback runs after any reply, even when parsing found nothing to
            // apply.
            if (gameStartCallback != null)
            {
                gameStartCallback();
                gameStartCallback = null;
            }
        },
        (errorCode) =>
        {
            // On error the handle goes back to 0 and the callback still runs, so the start goes
            // ahead with the locally set level data.
            GameGlobalData.gameLevelMoveHandle = 0;
            Debug.Log("error");
            ShowLoadingAnimation(false);

            if (gameStartCallback != null)
            {
                gameStartCallback();
                gameStartCallback = null;
            }
        }, "8888_GAME_START");
    }

    /// <summary>
    /// 버튼 인게임 시작시 BackEnd에 정보 전달
    /// </summary>  
    public void SendGameStarttBox(int gid, List<int> iID, Action _gameStartCallback = null)
    {
        // Follows the same flow as SendGameStart for game_start_tbox: tboxID is added, there is no
        // crystal field, and offline it queues a game_start_tbox trace into the same offline
        // queue.
        GameGlobalData.gameLevelMoveHandle = 0;

        tBoxgameStartCallback = _gameStartCallback;

        JSONObject json = new JSONObject();
        json.AddField("cmd", "game_start_tbox");
        json.AddField("id", 0);

        JSONObject json2 = new JSONObject();
        if (Singleton<LocalDataManager>.Instance.GetCAUID() != "none" && Singleton<LocalDataManager>.Instance.GetCAUID() != "off")
        {
            AddDeviceAndVersionAndCAUID(ref json2);
        }
        json2.AddField("gid", gid);
        json2.AddField("tboxID", tboxID);

        if (iID == null) // 파라미터의 iID가 있는지 한번 확인해 볼 수 있도록 합니다.
        {
            iID = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                iID.Add(0);
            }
        }

        for (int i = 0; i < iID.Count; i++)
        {
            json2.AddField("special_ball_" + (i + 1), iID[i]);
        }

        json.AddField("params", json2);

        if (Application.internetReachability == NetworkReachability.NotReachable || Singleton<LocalDataManager>.Instance.GetCAUID() == "none" || Singleton<LocalDataManager>.Instance.GetCAUID() == "off")
        {
            Singleton<OfflineDataManager>.Instance.AddOfflineData(EnumOfflineDataType.game_start_tbox, json2);

            if (tBoxgameStartCallback != null) // 게임을 시작할때 이전 데이터를 클리어 시키지 않고 있음. OnFailResponseStartGame -> (AddOfflineData 로 대체 하여 인터넷 없을 시에도 로그인 처리 가능)
            {
                tBoxgameStartCallback();
                tBoxgameStartCallback = null;
            }
        }
        else
        {
            CallfortBoxGameStartByBestHTTP(json.ToString());
        }

    }
}
