/*
 * Introduces the share function and offers a login. Awake links UIShareButton so a finished share
 * closes the popup, and fills in the localized description. ShowPopup and Close run PopupTween
 * animations guarded by isTween. POPUP_DEFINE.POPUP_STATE is SHARE_INTRO_POPUP while the popup is
 * open and returns to NONE once the close tween ends. LoginButton closes the popup and queues a
 * network-needed popup when offline; otherwise it starts a login.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareIntroPopup : PopupSingleton<ShareIntroPopup>
{
    public GameObject Switch;
    public GameObject Main;

    bool isTween = false;

    [SerializeField]
    UIShareButton shareButtonScript;

    [SerializeField]
    Text txtDesc;

    protected ShareIntroPopup() { }

    private void Awake()
    {
        shareButtonScript.SetAfterSharingAction(OnAfterSharingAction);
        Singleton<LocaleManager>.Instance.UpdateFont(txtDesc);
        txtDesc.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Share_Function_Introduce");
        
        // 한국어 또는 일어인 경우 라인 간격 추가.
        if (Singleton<LocaleManager>.Instance.LocaleCode == LocaleManager.LOCALE_CODE.ko 
            || Singleton<LocaleManager>.Instance.LocaleCode == LocaleManager.LOCALE_CODE.ja)
        {
            txtDesc.lineSpacing = 1.0f;
        }
        else
        {
            // Every other locale uses the tighter 0.75 spacing.
            txtDesc.lineSpacing = 0.75f;
        }

    }

    private void OnAfterSharingAction(NativeShare.SharingResult result)
    {
        Debug.LogFormat("호출 결과 : {0}", result);
        // Close returns early while a tween is running, so a share result that arrives
        // mid-animation leaves the popup open.
        this.Close();
    }

    public new void ShowPopup()
    {
        if (isTween)
            return;

        // Popup Opened
        Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-0. Share Introduce Popup Opened");

        GameUtils.ShowPopupBlocker(true);

        isTween = true;
        Switch.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_TYPE.SHARE_INTRO_POPUP;
        GetComponent<PopupTween>().ShowPopup(TweenComp);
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

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_TYPE.NONE;

        if (POPUP_DEFINE.IsEmpty())
            GameUtils.ShowPopupBlocker(false);
    }

    public void LoginButton()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            this.Close();
            // With no connection, the popup closes and a network-needed popup is queued instead of
            // trying to log in.
            POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_TYPE.NETWORK_NEED_POPUP);
        }
        else
        {
            // 페이스북 소셜 이벤트 수집
            Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN(GameGlobalData.FBLoginAppEventString, 1);

            Singleton<FacebookManager>.Instance.CallFBLogin(null);
        }
    }
}
