/*
 * Shows the lobby's message box. On open it sets up the GDPR notice, then checks login and friends
 * permission: it shows a guest-login prompt, a permission prompt, or fetches messages from
 * NetworkManager and lists them. The messages live in NetworkManager.messageList, which other code
 * shares. This popup builds at most 20 item objects and lets DynamicScrollRectVertical recycle
 * them through GetReplaceObject for the remaining rows. isTween blocks ShowPopup and Close while a
 * tween runs, and the PopupTween callbacks TweenComp and TweenCompClose clear it. Removing an item
 * slides it out, deletes it from the shared list and rebuilds the rows.
 */
using System.Collections.Generic;
using Dorteria.UnityEngine.UI.Ext;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

public class MessagePopup : PopupSingleton<MessagePopup>, IEventDynamicScrollRect
{
    public GameObject Switch;
    public GameObject Main;
    /// <summary>
    /// True from the start of an open or close tween until its completion callback; ShowPopup and
    /// Close return early while it is set.
    /// </summary>
    private bool isTween;
    public GameObject PrefabItemsMessages;
    public DynamicScrollRectVertical dynamicScrollRect;
    public float ItemHeightSize;
    public float ItemHeightSpacing;

    public GameObject NoMessageText;
    public GameObject GuestLoginObject;

    [Header("FB Permission")] public GameObject goPermission;

    [SerializeField] UIShareButton shareButtonScript;

    [Header("GDPR")]
    [SerializeField] private GameObject goTopGDPRNotice;
    [SerializeField] private Button btnReadMore;
    [SerializeField] private GameObject goGDPRInfo;
    [SerializeField] private Button btnPolicyLink;
    [SerializeField] private Button btnGDPRClose;

    [Header("TEST")]
    [SerializeField] private GameObject goTestRoot;
    [SerializeField] private Button btnDelete;
    [SerializeField] private Text txtStatus;

    /// <summary>
    /// Event names passed to SendAppEventPolicyUpdate when the GDPR info panel opens, when its
    /// policy link is clicked and when the panel closes.
    /// </summary>
    private static readonly string APPEVT_POPUP_OPEN = "Privacy Policy Update Popup Opened";
    private static readonly string APPEVT_POPUP_URL_LINK = "Privacy Policy Update Popup URL Clicked";
    private static readonly string APPEVT_POPUP_CLOSE = "Privacy Policy Update Popup URL Closed";

    protected MessagePopup()
    {
    }

    private void InitPopup()
    {
        InitGDPR();
    }
    

    void Awake() {
        // Registers the sharing callback once per component, before any share can finish.
        shareButtonScript.SetAfterSharingAction(OnAfterSharingAction);
    }

    private void OnAfterSharingAction (NativeShare.SharingResult result) 
    {
        Debug.LogFormat("호출 결과 : {0}", result);
        // Only the Copy and SaveImage share results close the popup; any other result leaves it
        // open.
        if(result == NativeShare.SharingResult.Copy || result == NativeShare.SharingResult.SaveImage) {
            Close();
        }
    }

    /// <summary>
    /// Item objects currently under the scroll content, in message order; Callback searches it for
    /// the row to animate, and it is emptied whenever the rows are rebuilt.
    /// </summary>
    public List<GameObject> listObj = new List<GameObject>();
    /// <summary>
    /// Rebuilds the view from the shared list: it clears the old rows and instantiates one item for
    /// each of the first min(20, count) messages. It then hands the scroll rect the full count so
    /// it can recycle those objects. With 50 messages, 20 objects are made and the scroll rect lays
    /// out 50 rows.
    /// </summary>
    private void LoadMessageList()
    {
        //리스트 초기화
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
        
        for (var i = 0; i < Mathf.Min(20, Singleton<NetworkManager>.Instance.messageList.Count); i++)
        {
            var itemObj = Instantiate(PrefabItemsMessages);
            itemObj.transform.SetParent(dynamicScrollRect.content.transform, false);

            var info = itemObj.GetComponent<MessageItem>();
            info.SetItem(Singleton<NetworkManager>.Instance.messageList[i]);
            listObj.Add(itemObj);
        }

        dynamicScrollRect.Init(this, 0, listObj, 0, Singleton<NetworkManager>.Instance.messageList.Count,
            ItemHeightSize, ItemHeightSpacing, 1, 0f, 0f, ItemHeightSize, false);
    }

    /// <summary>
    /// Called by the scroll rect when it reuses a row for another position; it rebinds the same
    /// object to the message at index instead of creating one, so index must be below
    /// messageList.Count.
    /// </summary>
    public GameObject GetReplaceObject(GameObject replaceObj, int index)
    {
        var info = replaceObj.GetComponent<MessageItem>();
        info.SetItem(Singleton<NetworkManager>.Instance.messageList[index]);
        return replaceObj;
    }

    public void ShowPopup()
    {
        // Ignored while a tween runs, so a second tap cannot restart the opening.
        if (isTween)
            return;
        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        POPUP_DEFINE.POPUP_STATE = (int)POPUP.MESSAGE_SHOP;

        // The GDPR section is set up again on every open.
        InitPopup();

        isTween = true;

        Switch.SetActive(true);

        GetComponent<PopupTween>().ShowPopup(TweenComp);
        NoMessageText.SetActive(false);
        // Guests get no message list: the shared list is cleared and only the login prompt shows.
        if (!Singleton<FacebookManager>.Instance.isFBLogin)
        {
            ClearAllMessageObjects();
            GuestLoginObject.SetActive(true);
            goPermission.SetActive(false);
            Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Message_Box", 0);
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-3. Message Box Popup Opened_Not loged in");
        }
        else
        {
            Singleton<FacebookManager>.Instance.HardwareShareAppEvent("0-4. Message Box Popup Opened_Aleady loged in");
            GuestLoginObject.SetActive(false);
            // Messages are fetched only when the friends permission is granted; otherwise the
            // permission prompt waits for OnPermissionOkClick.
            if (Singleton<FacebookManager>.Instance.Permission_User_Friends)
            {
                GameGlobalData.isShowMessage = true;
                GetMessageFromServer();
            }
            else
            {
                goPermission.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Empties the shared NetworkManager list as well as the displayed rows, so every reader of
    /// messageList sees no messages afterwards.
    /// </summary>
    private void ClearAllMessageObjects()
    {
        Singleton<NetworkManager>.Instance.messageList.Clear();
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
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
    /// Runs after the close tween: hides the popup and resets the popup state. The lobby blocker is
    /// hidden only when POPUP_DEFINE reports no other popup.
    /// </summary>
    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;
        if (POPUP_DEFINE.IsEmpty())
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
    }

    /// <summary>
    /// Takes a row's MessageItem and slides that row 1000 units left over 0.5 s. Only when the
    /// slide ends does it remove the message from the shared list and rebuild the rows the same way
    /// LoadMessageList does; msg must belong to a row in listObj.
    /// </summary>
    public void Callback(MessageItem msg)
    {
        listObj.Find(Item => Item.GetComponent<MessageItem>() == msg).transform.DOLocalMoveX(-1000, 0.5f).OnComplete(
            () =>
            {
                Singleton<NetworkManager>.Instance.messageList.Remove(msg.message);
                dynamicScrollRect.RemoveAllListObjects();
                listObj.Clear();

                // When no messages remain, the popup closes instead of showing an empty list.
                if (Singleton<NetworkManager>.Instance.messageList.Count <= 0)
                {
                    Close();
                    return;
                }

                for (var i = 0; i < Mathf.Min(20, Singleton<NetworkManager>.Instance.messageList.Count); i++)
                {
                    var itemObj = Instantiate(PrefabItemsMessages);
                    itemObj.transform.SetParent(dynamicScrollRect.content.transform, false);

                    var info = itemObj.GetComponent<MessageItem>();
                    info.SetItem(Singleton<NetworkManager>.Instance.messageList[i]);
                    listObj.Add(itemObj);
                }
                dynamicScrollRect.Init(this, 0, listObj, 0, Singleton<NetworkManager>.Instance.messageList.Count,
                    ItemHeightSize, ItemHeightSpacing, 1, 0f, 0f, ItemHeightSize, false);
            });
    }


    public void ShowAlertMessage()
    {
        // Closes this popup and queues two popups through POPUP_DEFINE.Add, MESSAGE_SHOP first.
        Close();

        POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
        POPUP_DEFINE.Add(23);
    }
    public void FBLoginButton()
    {
        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK);

        // Offline, the popup closes and queues the MESSAGE_SHOP and MESSAGE popups; online, it
        // logs the login event and starts FacebookManager's login.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            Close();
            POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
            POPUP_DEFINE.Add((int)POPUP.MESSAGE);
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN("Message_Box", 1);
            Singleton<FacebookManager>.Instance.CallFBLogin();
        }
    }

    /// <summary>
    /// Hides the permission prompt, shows the loading animation and requests the list. The callback
    /// hides loading, shows NoMessageText only for an empty list, and rebuilds the rows from
    /// whatever NetworkManager stored.
    /// </summary>
    private void GetMessageFromServer()
    {
        goPermission.SetActive(false);
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true);

        Singleton<NetworkManager>.Instance.GetMessageList(gameObject, delegate (GameObject caller)
        {
            Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false);

            if (Singleton<NetworkManager>.Instance.messageList.Count > 0)
            {
                NoMessageText.SetActive(false);
            }
            else
            {
                NoMessageText.SetActive(true);
            }

            LoadMessageList();
        });
    }

    public void OnPermissionOkClick() {
        // Messages are fetched only if the returned observable reports the permission was granted;
        // a false result leaves the prompt as it is.
        Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions("MessagePopup")
            .Subscribe(earned => {
            if (earned) {
                GetMessageFromServer();
            }
        });
    }

    /// <summary>
    /// In dev builds this shows a test panel whose delete button clears the stored GDPR acceptance
    /// and refreshes the status text. When the player has not accepted, it shows the top notice and
    /// wires its buttons; when accepted, both the notice and the info panel are hidden.
    /// </summary>
    private void InitGDPR()
    {
        goTestRoot.SetActive(Singleton<Version_TP>.Instance.isDevVersion);
        if(Singleton<Version_TP>.Instance.isDevVersion)
        {
            TEST_UpdateStatus();
            btnDelete.OnClickAsObservable()
                .Subscribe(_ => 
                {
                    TEST_RemoveAcceptedPPKey();
                    TEST_UpdateStatus();
                });
        }

        if (Singleton<Lobby>.Instance.IsAcceptedGDPR())
        {
            SetActiveGDPRTopNotice(false);
            SetActiveGDPRInfo(false);
        }
        else
        {
            SetActiveGDPRTopNotice(true);
            SetActiveGDPRInfo(false);
            // Only the first Read More click counts. It swaps the notice for the info panel,
            // records acceptance locally even when offline, uploads the ACCEPTED status only when
            // a network is reachable, and logs the open event.
            btnReadMore.OnClickAsObservable()
                .First()
                .Subscribe(_ =>
                {
                    SetActiveGDPRTopNotice(false);
                    SetActiveGDPRInfo(true);

                    Singleton<Lobby>.Instance.SaveAceptedPP();
                    TEST_UpdateStatus();

                    if (Application.internetReachability != NetworkReachability.NotReachable)
                    {
                        Singleton<NetworkManager>.Instance.UploadGDPRStatus(Dorteria.GDPR.GDPR_STATUS.ACCEPTED);
                    }

                    Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_OPEN);
                });

            // The policy link has no First, so every click opens the URL and logs an event.
            btnPolicyLink.OnClickAsObservable()
                .Subscribe(_ =>
                {
                    Application.OpenURL(GameConstant.urlPolicy);
                    Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_URL_LINK);
                });

            // Only the first close click is handled; it logs the close event and hides the info
            // panel.
            btnGDPRClose.OnClickAsObservable()
                .First()
                .Subscribe(_ =>
                {
                    Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_CLOSE);
                    SetActiveGDPRInfo(false);
                });
        }
    }

    public void SetActiveGDPRTopNotice(bool bActive)
    {
        goTopGDPRNotice.SetActive(bActive);
    }

    public void SetActiveGDPRInfo(bool bActive)
    {
        goGDPRInfo.SetActive(bActive);
    }

    private void TEST_RemoveAcceptedPPKey()
    {
        // Deleting this PlayerPrefs key makes IsAcceptedGDPR report no acceptance, so the next
        // open shows the notice again.
        PlayerPrefs.DeleteKey(CoppaGDPRChecker.SavePPKey);
    }

    private void TEST_UpdateStatus()
    {
        // Runs in normal builds too, because the Read More handler calls it, so txtStatus must
        // always be assigned.
        txtStatus.text = !Singleton<Lobby>.Instance.IsAcceptedGDPR() ? "Not Accept" : "Accepted";
    }
}
