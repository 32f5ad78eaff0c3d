/*
 * Runs the lobby options popup. Opening it plays a tween and fills the toggles, the version label
 * and the ID labels from global settings and services. From it the player can switch music,
 * effects and hints, log in or out of Facebook, reach support and change language; listed accounts
 * can also reveal a cheat panel. ShowPopup runs InitPopup and UpdateLocaleText, and TweenComp
 * releases the isTween lock; Close runs the closing tween, then TweenCompClose resets POPUP_STATE
 * and lowers the lobby blocker once the popup queue is empty. While isTween is set, every guarded
 * handler and the open and close calls return at once, and a language change holds it until the
 * new locale reports back.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using Tadpole.NetworkModule.MessagePack;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class OptionPopup : PopupSingleton<OptionPopup>
{
    public GameObject Switch;
    public GameObject Main;
    private bool isTween;

    public GameObject SoundOnObject;
    public GameObject SoundOffObject;

    public GameObject EffectOnObject;
    public GameObject EffectOffObject;

    public GameObject HintOnObject;
    public GameObject HintOffObject;

    public Text VersionText;
    public Text CA_UidText;
    public Text FB_UidText;

    public Text FaceBookText;

    public GameObject presentObj;

    [Header("LanguagePopup")]
    public GameObject languagePopup;
    public List<Toggle> langToggles = new List<Toggle>();
    public List<LocaleManager.LOCALE_CODE> langCodes = new List<LocaleManager.LOCALE_CODE>();
    public List<GameObject> listLocks = new List<GameObject>();
    public List<GameObject> listCheck = new List<GameObject>();
    [Header("STRING_ID")]
    [SerializeField] private string strID_FBLogin;
    [SerializeField] private string strID_FBLogout;
    public GameObject txtComingSoon;

    public GameObject GoogleLoginObj;
    public GameObject GoogleLogOutObj;

    [SerializeField] private UIShareButton shareButtonScript;

    public GameObject TestButton;

    protected OptionPopup() { }

    private string[] TelviLixUID = new string[] { 
    "1000001",
    "1000002",
    "1000003",
    "1000004",
    "1000005",
    "1000006",
    "1000007",
    "1000008",
    "1000009",
    "1000010"
    };

    private void InitTestButton()
    {
        // Only accounts whose ca_uid is an exact match in TelviLixUID get the test button, and the
        // touch count starts again each time the popup opens.
        if(isTelvilixMember(Singleton<NetworkManager>.Instance.userInfo.ca_uid))
        {
            testTouchCount=0;
            TestButton.SetActive(true);
        } else {
            TestButton.SetActive(false);
        }
    }
        /// <summary>
        /// 테스트 멤버 인지 아이디 체크
        /// </summary>
    private bool isTelvilixMember(string uid)
    {
        for (int i = 0; i < TelviLixUID.Length; i++)
        {
            if (TelviLixUID[i] == uid) return true;
        }
        return false;
    }
      
    /// <summary>
    /// Counts taps on TestButton; InitTestButton sets it back to 0 each time the popup opens for a
    /// listed account.
    /// </summary>
    private int testTouchCount = 0;
    public void ClickTestTouch()
    {        
        testTouchCount+=1;
        
        // Fires on the fifth tap: taps one to four only count, the fifth makes the count 5, which
        // passes > 4, toggles the cheat panel and resets the count to 0.
        if(testTouchCount>4)
        {
            testTouchCount = 0;
            // 테스트 버튼
            if (!Singleton<Lobby>.Instance.CheatGameObj.activeSelf)
            {
                // Enabling builds a new SRDebugger.Init object under the GameStart object and adds
                // the debugger init component; the disabling branch only hides CheatGameObj and
                // clears the flag.
                GameObject obj = new GameObject("SRDebugger.Init");
                obj.transform.parent = Singleton<GameStart>.Instance.gameObject.transform;
                obj.AddComponent<SRDebugger.SRDebuggerInit>();
                
                Singleton<Lobby>.Instance.CheatGameObj.SetActive(true);
                // isRealServerCheat follows the cheat panel's visibility in both branches.
                GameGlobalData.isRealServerCheat = true;

            }
            else
            {

                Singleton<Lobby>.Instance.CheatGameObj.SetActive(false);
                GameGlobalData.isRealServerCheat = false;

            }
        }
        
        
    }

    private void Awake()
    {
        // Registers the share-result callback once, when the component wakes, so every share
        // started from this popup reports back here.
        shareButtonScript.SetAfterSharingAction(OnAfterSharingAction);
    }

    private void OnAfterSharingAction(NativeShare.SharingResult result)
    {
        Debug.LogFormat("호출 결과 : {0}", result);

        // Only a completed share or a saved result closes the popup; any other result leaves it
        // open. Close still returns early if a tween is running.
        if (result == NativeShare.SharingResult.Shared ||
            result == NativeShare.SharingResult.Saved)
        {
            Close();
        }
    }

    private void InitPopup()
    {
        // The language sub-panel always starts hidden, and its toggles are re-marked from the
        // current locale on every open.
        languagePopup.SetActive(false);
        ToggleLanguageButton();

        InitTestButton();

        // For music, effects and hints, the Off object is shown while the setting is enabled and
        // the On object while it is disabled; the six toggle handlers below keep the same pairing.
        if (GameGlobalData.isBGM)
        {
            SoundOnObject.SetActive(false);
            SoundOffObject.SetActive(true);
        }
        else
        {
            SoundOnObject.SetActive(true);
            SoundOffObject.SetActive(false);
        }

        if (GameGlobalData.isEffect)
        {
            EffectOnObject.SetActive(false);
            EffectOffObject.SetActive(true);
        }
        else
        {
            EffectOnObject.SetActive(true);
            EffectOffObject.SetActive(false);
        }

        if (GameGlobalData.isHint)
        {
            HintOnObject.SetActive(false);
            HintOffObject.SetActive(true);
        }
        else
        {
            HintOnObject.SetActive(true);
            HintOffObject.SetActive(false);
        }

        // Logged-out players see presentObj and log the login app event with 0; FacebookButton
        // logs the same event with 1 when a login is started.
        if (!Singleton<FacebookManager>.Instance.isFBLogin)
        {
            presentObj.SetActive(true);
            Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Lobby_Option", 0);
        }
        else
        {
            presentObj.SetActive(false );
        }

        VersionText.text = Singleton<Version_TP>.Instance.versionString;

        // The CA UID label reads from LocalDataManager, while the test-button check reads
        // userInfo.ca_uid.
        CA_UidText.text = "CA UID : " + Singleton<LocalDataManager>.Instance.GetCAUID();

        // The FB UID shows only when userInfo has an fb_uid and FacebookManager reports a login;
        // an fb_uid kept after logout still gives an empty label.
        if (Singleton<NetworkManager>.Instance.userInfo.fb_uid != null)
        {
            FB_UidText.text = "FB UID : " + Singleton<NetworkManager>.Instance.userInfo.fb_uid;

            if (!Singleton<FacebookManager>.Instance.isFBLogin)
                FB_UidText.text = string.Empty;
        }
        else FB_UidText.text = string.Empty;

        // Both Google login objects are hidden on every open, and nothing in this class shows
        // them.
        GoogleLoginObj.SetActive(false);
        GoogleLogOutObj.SetActive(false);
    }

    public void ShowPopup()
    {
        // A tap during the open or close tween, or during a pending language change, is dropped.
        if (isTween)
            return;

		Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-1. Lobby Option Popup Opened");
		
        Singleton<Lobby>.Instance.SetTopUIDepth(1);
        
        // 11 is the POPUP_STATE this popup sets; the offline branches below queue the same 11
        // ahead of the network error popup.
        POPUP_DEFINE.POPUP_STATE = 11;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        // InitPopup runs before the tween starts, so the popup animates in with its final state
        // already drawn.
        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);

        // Logs the hint setting at open time: KEEP-OFF when hints are off, KEEP-ON when they are
        // on. The hint buttons log ON and OFF when the setting changes.
        if (!GameGlobalData.isHint)
        {
            Singleton<FacebookManager>.Instance.SendAppEventOptionPopup("KEEP-OFF");
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventOptionPopup("KEEP-ON");
        }

        UpdateLocaleText();
    }
    private void UpdateLocaleText()
    {
        #region Update Locale
        // The Facebook label offers login while logged out and logout while logged in; a null
        // FaceBookText skips the update.
        if (!Singleton<FacebookManager>.Instance.isFBLogin)
        {
            if (FaceBookText != null)
                Singleton<LocaleManager>.Instance.SetString(FaceBookText, strID_FBLogin);
        }
        else
        {
            if (FaceBookText != null)
                Singleton<LocaleManager>.Instance.SetString(FaceBookText, strID_FBLogout);
        }
        #endregion Update Locale
    }
    public void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;

        isTween = true;

        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    /// <summary>
    /// Runs when the closing tween ends: it frees the lock, hides the root, resets POPUP_STATE to 0
    /// and lowers the lobby blocker only if no popup is waiting.
    /// </summary>
    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = 0;
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }

    }

    /// <summary>
    /// Turns music on: shows SoundOffObject, sets isBGM, stores 0 and starts the lobby music.
    /// Stored values are 0 for enabled and 1 for disabled, for music, effects and hints alike.
    /// </summary>
    public void SoundOffButton()
    {
        if (isTween)
            return;

        SoundOnObject.SetActive(false);
        SoundOffObject.SetActive(true);

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        GameGlobalData.isBGM = true;
        Singleton<LocalDataManager>.Instance.SetBgmData(0);
        AudioManager.PlayBGM(SoundCommon.LOBBY_BGM, true);
    }

    /// <summary>
    /// Turns music off: sets isBGM false, stores 1 and stops all audio through
    /// AudioManager.StopAll, after the click effect has been started.
    /// </summary>
    public void SoundOnButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        SoundOnObject.SetActive(true);
        SoundOffObject.SetActive(false);

        GameGlobalData.isBGM = false;
        Singleton<LocalDataManager>.Instance.SetBgmData(1);

        AudioManager.StopAll();
    }

    /// <summary>
    /// Enables effects (isEffect true, stored 0); EffectOnButton below does the reverse and stores
    /// 1. Neither starts or stops any sound beyond the click.
    /// </summary>
    public void EffectOffButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        EffectOnObject.SetActive(false);
        EffectOffObject.SetActive(true);

        GameGlobalData.isEffect = true;
        Singleton<LocalDataManager>.Instance.SetEffectData(0);
    }

    public void EffectOnButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        EffectOnObject.SetActive(true);
        EffectOffObject.SetActive(false);

        GameGlobalData.isEffect = false;
        Singleton<LocalDataManager>.Instance.SetEffectData(1);
    }

    /// <summary>
    /// Enables hints, logs ON and stores 0; HintOnButton disables them, logs OFF and stores 1.
    /// </summary>
    public void HintOffButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        HintOnObject.SetActive(false);
        HintOffObject.SetActive(true);

        GameGlobalData.isHint = true;
        Singleton<FacebookManager>.Instance.SendAppEventOptionPopup("ON");
        Singleton<LocalDataManager>.Instance.SetHintData(0);
    }

    public void HintOnButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        HintOnObject.SetActive(true);
        HintOffObject.SetActive(false);

        GameGlobalData.isHint = false;
        Singleton<FacebookManager>.Instance.SendAppEventOptionPopup("OFF");
        Singleton<LocalDataManager>.Instance.SetHintData(1);
    }

    public void FacebookButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        // Offline taps close the popup, then queue 11 followed by the network error popup; the
        // same block appears in both support buttons.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();

            POPUP_DEFINE.Add(11);
            POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);

        }
        else
        {
            // Logged out: logs the login event with 1 and starts login with no callback, leaving
            // the popup open. Logged in: sets fbLogoutFlag before calling logout, hides the
            // loading animation and closes.
            if (!Singleton<FacebookManager>.Instance.isFBLogin)
            {
                Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Lobby_Option", 1);
                Singleton<FacebookManager>.Instance.CallFBLogin(null);
            }
            else
            {
                Singleton<NetworkManager>.Instance.fbLogoutFlag = true;
                Singleton<FacebookManager>.Instance.CallFBLogout();
                Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

                Close();
            }
        }
        
    }

    public void HelpMessageButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();

            POPUP_DEFINE.Add(11);
            POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);

        }
        else
        {
            CustomerSupportManager.ShowSupportRequest();
        }
    }

    public void FAQMessageButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();

            POPUP_DEFINE.Add(11);
            POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);

        }
        else
        {
            CustomerSupportManager.ShowHelpCenter();
        }
    }
    /// <summary>
    /// Only plays the click; no credits view is opened here.
    /// </summary>
    public void CreditButton()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    }

    public void OnLanguageButtonClick()
    {
        if (isTween)
            return;

        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
        languagePopup.SetActive(true);
    }
    public void OnLanguagePopupClose()
    {
        if (isTween)
            return;

        languagePopup.SetActive(false);
    }

    /// <summary>
    /// idx indexes listLocks and langCodes alike, so both lists must follow the same order as
    /// langToggles; a tap on a locked entry is ignored.
    /// </summary>
    public void OnLanguageSelect(int idx)
    {
        if (isTween)
            return;

        if (listLocks[idx].gameObject.activeSelf)
            return;

        // Takes the isTween lock and shows loading until OnLangChange runs; until then every
        // guarded button, Close and ShowPopup do nothing.
        isTween = true;
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);

        LocaleManager.LOCALE_CODE code = langCodes[idx];

        // Toggles are reset while the old locale is still current, then re-marked in OnLangChange
        // once the new one is active.
        ToggleLanguageButton();
        // Subscribing before ChangeLocale lets OnLangChange catch the change even if it is
        // reported during that call.
        Singleton<LocaleManager>.Instance.SubscribeLocaleChange(OnLangChange);
        Singleton<LocaleManager>.Instance.ChangeLocale(code, false);
    }
    /// <summary>
    /// Ends a language change. It hides loading, frees the lock and unsubscribes, so each selection
    /// gets one callback, then refreshes the toggles and the Facebook label. The lock is cleared
    /// before OnLanguagePopupClose, which would otherwise return without hiding the panel.
    /// </summary>
    private void OnLangChange()
    {
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
        isTween = false;

        Singleton<LocaleManager>.Instance.UnsubscribeLocaleChange(OnLangChange);
        ToggleLanguageButton();
        UpdateLocaleText();
        OnLanguagePopupClose();
    }
    /// <summary>
    /// Loops over langCodes.Count, so langToggles needs at least that many entries. Every toggle is
    /// made interactable and off, then the one whose code equals the current locale is turned on;
    /// if none matches, all stay off.
    /// </summary>
    private void ToggleLanguageButton()
    {
        txtComingSoon.SetActive(false);

        for (int i = 0; i < langCodes.Count; ++i)
        {
            langToggles[i].interactable = true;
            langToggles[i].isOn = false;
            if (langCodes[i] == Singleton<LocaleManager>.Instance.LocaleCode)
                langToggles[i].isOn = true;
        }
    }
}
