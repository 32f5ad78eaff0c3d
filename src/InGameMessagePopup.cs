/*
 * Shows the in-game message box popup and fills a scrolling list with messages held in
 * NetworkManager.messageList. ShowPopup raises the popup blocker, sets POPUP_STATE, prepares the
 * GDPR notice and tweens the popup in. It then branches on Facebook login and friends permission,
 * and fetches messages only when both are present. At most 20 item objects are built; the scroll
 * rect gets the full message count and rebinds objects through GetReplaceObject. Callback removes
 * a handled message from the shared list and then either closes the popup or rebuilds the list.
 * isTween rejects show and close calls while a tween is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DG.Tweening;
using Dorteria.UnityEngine.UI.Ext;

using NativeShare;
using System;
using UniRx;

/// <summary>
/// Implements IEventDynamicScrollRect so that dynamicScrollRect, given this object in Init, can
/// call back into GetReplaceObject.
/// </summary>
public class InGameMessagePopup : PopupSingleton<InGameMessagePopup>, IEventDynamicScrollRect
{
	/// <summary>
	/// Root that is activated when showing starts and deactivated only once the close tween
	/// completes.
	/// </summary>
	public GameObject Switch;
	public GameObject Main;
	/// <summary>
	/// True from the start of a show or close tween until its completion callback, so repeated taps
	/// cannot start overlapping tweens.
	/// </summary>
	private bool isTween;

	public GameObject PrefabItemsMessages;
	public DynamicScrollRectVertical dynamicScrollRect;

	public Button buttonInvite;
	public Toggle toggleCheckAll;

	/// <summary>
	/// ItemHeightSize and ItemHeightSpacing are passed to dynamicScrollRect.Init as the item height
	/// and gap; ItemHeightSize is passed a second time as a later argument.
	/// </summary>
	public float ItemHeightSize;
	public float ItemHeightSpacing;

	public GameObject NoMessageText;

	public GameObject GuestLoginObject;

	/// <summary>
	/// Item objects currently parented under the scroll content, in message order; Callback
	/// searches this list to find the object it animates.
	/// </summary>
	public List<GameObject> listObj = new List<GameObject>();
	
	[Header("FB Permission")]
	public GameObject goPermission;

    // 친구 초대 스크립트 컴포넌트
    [SerializeField] private UIShareButton shareButtonScript;

    #region GDPR 

    [Header("GDPR")]
    [SerializeField] private GameObject goTopGDPRNotice;
    [SerializeField] private Button btnReadMore;
    
    [SerializeField] private GameObject goGDPRInfo;
    [SerializeField] private Button btnPolicyLink;
    [SerializeField] private Button btnGDPRClose;

    /// <summary>
    /// Event names passed to SendAppEventPolicyUpdate when the GDPR info is opened, its policy link
    /// is clicked, or it is closed.
    /// </summary>
    private static readonly string APPEVT_POPUP_OPEN = "Privacy Policy Update Popup Opened";
    private static readonly string APPEVT_POPUP_URL_LINK = "Privacy Policy Update Popup URL Clicked";
    private static readonly string APPEVT_POPUP_CLOSE = "Privacy Policy Update Popup URL Closed";

    [Header("TEST")]
    [SerializeField] private GameObject goTestRoot;
    [SerializeField] private Button btnDelete;
    [SerializeField] private Text txtStatus;

    #endregion

    protected InGameMessagePopup (){}
    
    private void Awake()
    {
        // Registers the after-share handler once per component; the handler closes the popup
        // whatever the sharing result is.
        shareButtonScript.SetAfterSharingAction(OnAfterSharingAction);
    }

    private void OnAfterSharingAction(SharingResult result)
    {
        Debug.LogFormat("호출 결과 : {0}", result);
        Close();
    }

    private void InitPopup()
    {
        InitGDPR();
    }


    /// <summary>
    /// Rebuilds the list from scratch: old objects are removed, and items are created for the first
    /// min(20, count) messages. For example, 35 messages give 20 objects, while Init is told the
    /// total is 35.
    /// </summary>
    void LoadMessageList()
    {
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
		for (int i = 0; i < Mathf.Min(20, Singleton<NetworkManager>.Instance.messageList.Count); i++) // 20 ~
        {
            GameObject obj = Instantiate(PrefabItemsMessages);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the new parent.
            obj.transform.SetParent(dynamicScrollRect.content.transform, false);
            obj.GetComponent<MessageItem>().SetItem(Singleton<NetworkManager>.Instance.messageList[i] );
            listObj.Add(obj);
        }
        dynamicScrollRect.Init(this, 0, listObj, 0, Singleton<NetworkManager>.Instance.messageList.Count, ItemHeightSize, ItemHeightSpacing, 1, 0f, 0f, ItemHeightSize, false);
    }
    /// <summary>
    /// Rebinds an existing item object to the message at index; index must be within messageList or
    /// the indexer throws.
    /// </summary>
    public GameObject GetReplaceObject(GameObject replaceObj, int index)
    {
		MessageItem rt = replaceObj.GetComponent<MessageItem> ();
		rt.SetItem (Singleton<NetworkManager>.Instance.messageList [index]);
        return replaceObj;
    }


    public void ShowPopup()
	{		
		if (isTween)
			return;

		Singleton<GameManager>.Instance.popUpBlocker.SetActive (true);

		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_MESSAGE_POPUP;

		// GDPR panels are set before the tween starts, so they already have their final visibility
		// when the popup appears.
		InitPopup ();

		isTween = true;
		Switch.SetActive(true);
		GetComponent<PopupTween> ().ShowPopup (TweenComp);

		// Hidden here and decided only when the server response arrives in GetMessageFromServer.
		NoMessageText.SetActive (false);

		//최초 로그인 체크
		if (!Singleton<FacebookManager>.Instance.isFBLogin) {
			GuestLoginObject.SetActive (true);
			goPermission.SetActive (false);

			Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN ("Message_Box", 0);
		} else {
			GuestLoginObject.SetActive (false);
			
			//권한체크
			if (Singleton<FacebookManager>.Instance.Permission_User_Friends) {
				GameGlobalData.isShowMessage = true;
				
				GetMessageFromServer ();

			} else {
				goPermission.SetActive (true);
			}
		}
    }

    public void TweenComp()
    {
        isTween = false;
    }

	public void Close() {
		if (isTween)
			return;

		isTween = true;
		GetComponent<PopupTween> ().ClosePopup (TweenCompClose);
	}

	public void TweenCompClose()
    {
        isTween = false;
		Switch.SetActive (false);
		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

		// The blocker is lowered only when POPUP_DEFINE reports no other pending popups, so a
		// queued popup keeps the screen blocked.
		if (POPUP_DEFINE.IsEmpty())
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
		}
	}

	/// <summary>
	/// msg must belong to one of the objects in listObj, or Find returns null and the call fails.
	/// The item slides 1000 units left over 0.5 s before its message is removed.
	/// </summary>
	public void Callback(MessageItem msg) {
        listObj.Find(item => item.GetComponent<MessageItem>() == msg).transform.DOLocalMoveX(-1000, 0.5f).OnComplete(() => {
			Singleton<NetworkManager>.Instance.messageList.Remove(msg.message);

			// Removing the last message clears the list and closes the popup instead of rebuilding
			// an empty list.
			if (Singleton<NetworkManager>.Instance.messageList.Count <= 0) {
				dynamicScrollRect.RemoveAllListObjects();
				listObj.Clear();
				Close();
				return;
			}

			// The whole list is rebuilt, so the remaining messages take the freed positions.
			LoadMessageList();
		});
	}

	/// <summary>
	/// Closes this popup and adds this popup's id, followed by another popup id, to POPUP_DEFINE.
	/// </summary>
	public void ShowAlertMessage()
	{
		Close ();

		POPUP_DEFINE.Add (POPUP_DEFINE.IN_GAME_MESSAGE_POPUP);
		POPUP_DEFINE.Add (23); 
	}
	public void FBLoginButton(){
		AudioManager.PlayEffect (SoundCommon.BUTTON_CLICK);

		//인터넷 끊김 체크
		if (Application.internetReachability == NetworkReachability.NotReachable) {		
			Close ();
			POPUP_DEFINE.Add (POPUP_DEFINE.IN_GAME_MESSAGE_POPUP);
			POPUP_DEFINE.Add (POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
		} else {

			//로그인
			Singleton<FacebookManager>.Instance.SendAppEventFBLOGIN ("Message_Box", 1);

			// A null callback means this popup does not react to the login result.
			Singleton<FacebookManager>.Instance.CallFBLogin (null);
		}
	}

	/// <summary>
	/// Hides the permission prompt and shows the loading animation until the list request answers.
	/// An empty list shows NoMessageText, and LoadMessageList then builds zero items.
	/// </summary>
	void GetMessageFromServer()
	{
		goPermission.SetActive (false);

		Singleton<NetworkManager>.Instance.ShowLoadingAnimation (true);
		Singleton<NetworkManager>.Instance.GetMessageList(this.gameObject, caller => {
			Singleton<NetworkManager>.Instance.ShowLoadingAnimation (false);
			if (Singleton<NetworkManager>.Instance.messageList.Count > 0) {
				NoMessageText.SetActive (false);
			} else {
				NoMessageText.SetActive (true);
			}
			LoadMessageList();
		});
	}

	public void OnPermissionOkClick()
	{
		// Messages are fetched only when the permission request emits true; a false result leaves
		// the permission prompt on screen.
		Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions("MessagePopup")
			.Subscribe(earned =>
			{
				if (earned == true)
				{
					GetMessageFromServer();
				}
			});
    }


    #region GDPR

    /// <summary>
    /// Runs on every ShowPopup. When acceptance is already stored, both GDPR panels are hidden;
    /// otherwise the top notice is shown and the button handlers are wired.
    /// </summary>
    private void InitGDPR()
    {
        goTestRoot.SetActive(Singleton<Version_TP>.Instance.isDevVersion);
        if (Singleton<Version_TP>.Instance.isDevVersion)
        {
            TEST_UpdateStatus();
            // Dev-only test button that deletes the stored acceptance and refreshes the status
            // text.
            btnDelete.OnClickAsObservable() 
                .Subscribe(_ => { 
                                    TEST_RemoveAcceptedPPKey();
                                    TEST_UpdateStatus();
                                });
        }

        // 이미 GDPR 수락되어있으면 Popup 모두 비활성화
        if (IsAcceptedGDPR())
        {
            SetActiveGDPRTopNotice(false);
            SetActiveGDPRInfo(false);
        }
        // GDPR 수락 전이면 최상단 Notice 활성화
        else
        {
            SetActiveGDPRTopNotice(true);
            SetActiveGDPRInfo(false);

            // 읽어보자!
            btnReadMore.OnClickAsObservable() 
                .First()
                .Subscribe(_ => {
                                    SetActiveGDPRTopNotice(false);
                                    SetActiveGDPRInfo(true);
                                    SaveAceptedPP();
                                    TEST_UpdateStatus();

                                    // Log : 팝업 열림
                                    if (Application.internetReachability != NetworkReachability.NotReachable) Singleton<NetworkManager>.Instance.UploadGDPRStatus(Dorteria.GDPR.GDPR_STATUS.ACCEPTED);
                                    Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_OPEN);
                                    
                               });

            // Policy Link
            btnPolicyLink.OnClickAsObservable()
                         .Subscribe(_ => {
                                            Application.OpenURL(GameConstant.urlPolicy);
                                            Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_URL_LINK);
                                        });

            // Policy GDPR Info Close
            btnGDPRClose.OnClickAsObservable()
                        .First()
                        .Subscribe(_ => { 
                                            Singleton<FacebookManager>.Instance.SendAppEventPolicyUpdate(APPEVT_POPUP_CLOSE);
                                            SetActiveGDPRInfo(false); 
                                        });
        }
    }


    public void SetActiveGDPRTopNotice(bool bActive) {
        goTopGDPRNotice.SetActive(bActive);
    }

    public void SetActiveGDPRInfo(bool bActive) {
        goGDPRInfo.SetActive(bActive);
    }

    /// <summary>
    /// Acceptance is the int 1 stored under CoppaGDPRChecker.SavePPKey; a missing key reads as 0,
    /// which means not accepted.
    /// </summary>
    public bool IsAcceptedGDPR() {
        return (PlayerPrefs.GetInt(CoppaGDPRChecker.SavePPKey, 0) == 1);
    }

    private void SaveAceptedPP() {
        PlayerPrefs.SetInt(CoppaGDPRChecker.SavePPKey, 1);
    }

    // TEST
    private void TEST_RemoveAcceptedPPKey() {
        // After deletion, IsAcceptedGDPR returns false, so the next ShowPopup shows the top notice
        // again.
        PlayerPrefs.DeleteKey(CoppaGDPRChecker.SavePPKey);
    }

    private void TEST_UpdateStatus() {
        // Shows the current stored acceptance state in the dev-only test panel.
        txtStatus.text = IsAcceptedGDPR() ? "Accepted" : "Not Accept";
    }


    #endregion
}
