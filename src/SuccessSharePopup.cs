/*
 * Popup that offers to share a success image in one of three variants. ShowPopup logs an app event
 * for the ShareType, sets the popup state to HWSHARE, and fills the text and image by using the
 * type as an index into the parallel imgNames and keyValues arrays. Sharing loads ShareImage1.jpg
 * from the app package and hands it to NativeShareManager. When the close tween completes, it
 * resets the state, hides the blocker if no popups remain, and calls the caller's handler. isTween
 * blocks show and close while a tween runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SuccessSharePopup : PopupSingleton<SuccessSharePopup>
{
    [SerializeField] private UIShareSuccessPopup ui;
    [SerializeField] private PopupTween tween;


    private bool isTween = false;
    private Action OnClosePopup = null;

    /// <summary>
    /// Indexed by (int)ShareType, so the order must match the enum: CONTINUOUS_SUCCESS 0,
    /// CONTINUOUS_FAIL 1, NO_MORE_MOVE 2. keyValues follows the same order.
    /// </summary>
    private static string[] imgNames = {
        "img_ShareSuccess_1",
        "img_ShareSuccess_2",
        "img_ShareSuccess_3"
    };

    private static string[] keyValues =
    {
        "Popup_Description_Hardware_Share_Message_Successive_Success",
        "Popup_Description_Hardware_Share_Message_Success_After_Failure",
        "Popup_Description_Hardware_Share_Message_Success_Last_Move"
    };

    /// <summary>
    /// NONE is -1, which would be out of range for both arrays. ShowPopup replaces it with
    /// CONTINUOUS_SUCCESS.
    /// </summary>
    public enum ShareType
    {
        NONE = -1,
        CONTINUOUS_SUCCESS,
        CONTINUOUS_FAIL,
        NO_MORE_MOVE
    }


    public void ShowPopup(ShareType type, int achieveCount, Action OnClosePopupHandler)
    {
        // A call made during an open or close tween is ignored entirely, and its handler is never
        // stored.
        if (isTween)
        {
            return;
        }

        if (type == ShareType.NONE)
        {
            Debug.LogError("Unknown Share type...");
            type = ShareType.CONTINUOUS_SUCCESS;
        }

        if (type == ShareType.CONTINUOUS_SUCCESS)
        {
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-7. Successive Success Popup Opened");
        }
        else if (type == ShareType.CONTINUOUS_FAIL)
        {
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-8. Continuous Failure Popup Opened");
        }
        else if (type == ShareType.NO_MORE_MOVE)
        {
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-9. Move Zero Success Popup Opened");
        }


        // Replaces any earlier handler. It is invoked only when the close tween completes.
        OnClosePopup = OnClosePopupHandler;

        GameUtils.ShowPopupBlocker(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.STATE.HWSHARE;
        // Active first, so InitPopup can start the image load.
        gameObject.SetActive(true);
        InitPopup(type, achieveCount);

        isTween = true;

        tween.ShowPopup(OnShowPopupTweenCompleted);
    }

    public void OnShowPopupTweenCompleted()
    {
        isTween = false;
    }

    private void InitPopup(ShareType type, int achieveCount)
    {
        StartCoroutine(ImageLoad(type));
        // achieveCount fills the format placeholder in the localized text chosen for this type.
        ui.SetDesc(string.Format(Singleton<LocaleManager>.Instance.GetStr(keyValues[(int) type]), achieveCount));

        // Listeners are removed before adding, so opening the popup repeatedly does not stack
        // handlers that would fire more than once per click.
        ui.CloseButton.onClick.RemoveAllListeners();
        ui.CloseButton.onClick.AddListener(OnCloseClick);

        ui.ShareButton.onClick.RemoveAllListeners();
        ui.ShareButton.onClick.AddListener(OnShareClick);
    }

    IEnumerator ImageLoad(ShareType type)
    {
        // Loads Resources/Images/HWShare/<name> asynchronously and polls every frame. If the asset
        // is missing or is not a Texture2D, SetImage receives null.
        var resource = Resources.LoadAsync<Texture2D>($"Images/HWShare/{imgNames[(int) type]}");
        while (!resource.isDone)
        {
            yield return null;
        }

        ui.SetImage(resource.asset as Texture2D);
    }

    private void OnCloseClick()
    {
        Singleton<FacebookManager>.Instance.HardwareShareAppEvent("3. Close Button Click");
        Close();
    }

    private void OnShareClick()
    {
        // When offline, it queues the NETWORK_OFF popup and reports CommunicationError, which
        // closes this popup.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.STATE.NETWORK_OFF);
            OnShareCompleted(NativeShare.SharingResult.CommunicationError);
            return;
        }

        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);
        StartCoroutine(loadImageAndShare());
    }

    IEnumerator loadImageAndShare()
    {

        string path = string.Empty;

        // This is the Android jar:file URL form for the assets folder inside the package, which
        // WWW can read from.
        path = "jar:file://" + Application.dataPath + "!/assets";

        string fullPath = System.IO.Path.Combine(path, "ShareImage1.jpg");

        Debug.Log(">>> fullPath : " + fullPath);

        using (WWW www = new WWW(fullPath))
        {
            do
            {
                yield return null;
            } while (!www.isDone);

            // A load error or a missing texture reports Failed. That hides the loading animation
            // but leaves the popup open.
            if (www.error != null)
            {
                OnShareCompleted(NativeShare.SharingResult.Failed);
                yield break;
            }

            if (www.texture == null)
            {
                OnShareCompleted(NativeShare.SharingResult.Failed);
                yield break;
            }
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("1. Share Button Click");
            // OnShareCompleted is passed as the callback, so the loading animation started in
            // OnShareClick is hidden when the result arrives.
            Singleton<NativeShareManager>.Instance.ShareTexture(OnShareCompleted, www.texture, "Common_Title_Share_Function_Normal_01", "Common_Description_Share_Function_Normal_01");

        }
    }

    private void OnShareCompleted(NativeShare.SharingResult result)
    {
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
        Debug.LogFormat("호출 결과 : {0}", result);

        // Only Saved, Shared and CommunicationError close the popup. Any other result leaves it
        // open.
        if (result == NativeShare.SharingResult.Saved || result == NativeShare.SharingResult.Shared)
        {
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("4. Share Completed");
            Debug.Log("공유 성공");
            Close();
        }
        else if (result == NativeShare.SharingResult.CommunicationError)
        {
            Debug.Log("네트워크 연결 실패 ");
            Close();
        }
    }

    public void Close()
    {
        // Ignored while a tween runs, so Close during the open tween does nothing.
        if (isTween)
        {
            return;
        }

        isTween = true;
        tween.ClosePopup(OnClosePopupTweenCompleted);
    }

    public void OnClosePopupTweenCompleted()
    {
        // The state is reset to NONE before IsEmpty is checked. The blocker is hidden only if no
        // other popup remains, and the handler runs last.
        isTween = false;
        gameObject.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.STATE.NONE;

        if (POPUP_DEFINE.IsEmpty())
        {
            GameUtils.ShowPopupBlocker(false);
        }

        OnClosePopup?.Invoke();
    }
}
