/*
 * Lets the player pick Facebook friends and send them a life request. When the friends permission
 * is held, ShowPopup resets the list and requests the friends. LoadInviteFriendsList stores each
 * friend with a check state keyed by id, shuffles them and builds up to 20 row objects for the
 * scroll view, which refills rows through GetReplaceObject. Row toggles and the check-all toggle
 * keep the dictionary, the check-all state and the invite button in agreement. A send covers up to
 * 50 checked ids; the callback then removes them and rebuilds the list, or closes when no one is
 * left.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using Dorteria.UnityEngine.UI.Ext;

public class AskLifePopup : PopupSingleton<AskLifePopup>, IEventDynamicScrollRect
{
	public GameObject Switch;
	public GameObject Main;

	//스크롤.
	public GameObject PrefabItemsInviteFriends;
	public DynamicScrollRectVertical dynamicScrollRect;
	public Button buttonInvite;
	public Toggle toggleCheckAll;
	public float ItemHeightSize;
	public float ItemHeightSpacing;
	/// <summary>
	/// False while the list is being built or rebuilt. Toggle handlers scan rows and apply
	/// check-all only once it is true.
	/// </summary>
	private bool isReadyFriendList = false;
	public RectTransform contents;

	private List<FB_Friends_Data> invitableFriends = new List<FB_Friends_Data>();
	private List<string> invitableFriendsUID = new List<string>();
	/// <summary>
	/// Check state per friend id. It holds every loaded friend, including those without a row
	/// object, and it is what the invite reads.
	/// </summary>
	private Dictionary<string, bool> toggleInvitableFriends = new Dictionary<string, bool>();

	//콘텐츠.
	public List<GameObject> listObj = new List<GameObject>();

    [Header("FB Permission")]
    public GameObject goPermisson;
    public Animator ButtonAni;

    private bool isTween;
    protected AskLifePopup() { }

    // Use this for initialization
    void InitPopup()
    {
    }

    public void ShowPopup()
    {
        if (isTween)
            return;

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.ASK_LIFE_POPUP;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);

		//내 친구 한명에게 보내기.
		{
			// Scroll position, rows and check states are reset on each opening, with everyone
			// checked and the invite button live, before any list arrives.
			isReadyFriendList = false;
			contents.anchoredPosition = new Vector2(0, 0);

			dynamicScrollRect.RemoveAllListObjects();
			listObj.Clear();
			invitableFriends.Clear();
			toggleInvitableFriends.Clear();
			toggleCheckAll.isOn = true;
			buttonInvite.interactable = true;
			ButtonAni.enabled = true;

			UpdateUIByFriendsPermission();

            // Without the permission only goPermisson shows, and the list waits for
            // OnClickPermissionOK.
            if (Singleton<FacebookManager>.Instance.Permission_User_Friends)
    			Singleton<FacebookManager>.Instance.CallAPI_game_friends(LoadInviteFriendsList);
		}
    }

    void UpdateUIByFriendsPermission()
    {
        dynamicScrollRect.gameObject.SetActive(Singleton<FacebookManager>.Instance.Permission_User_Friends);
        toggleCheckAll.gameObject.SetActive(Singleton<FacebookManager>.Instance.Permission_User_Friends);
        buttonInvite.gameObject.SetActive(Singleton<FacebookManager>.Instance.Permission_User_Friends);
        goPermisson.SetActive(!Singleton<FacebookManager>.Instance.Permission_User_Friends);
    }

    public void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;
        // Hides any loading animation left by a pending invite.
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    /// <summary>
    /// The friend data is dropped on close, so the next opening loads a fresh list.
    /// </summary>
    public void TweenCompClose()
    {
		dynamicScrollRect.RemoveAllListObjects();
		listObj.Clear();
		invitableFriends.Clear();
		toggleInvitableFriends.Clear();

		POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;


        isTween = false;
        Switch.SetActive(false);
        if (POPUP_DEFINE.IsEmpty() == true)
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
    }

	void OnDisable()
	{
		dynamicScrollRect.RemoveAllListObjects();
		listObj.Clear();
		invitableFriends.Clear();
		toggleInvitableFriends.Clear();
	}

	void LoadInviteFriendsList(FB_Friends friendsList)
	{
		dynamicScrollRect.RemoveAllListObjects();
		listObj.Clear();
		invitableFriends.Clear();
		toggleInvitableFriends.Clear();

		// A missing or empty list shows nothing. These checks come after the clearing, so an
		// earlier list never remains. this == null is Unity's test for a destroyed object and
		// stops a response that arrives after the popup is gone.
		if (friendsList == null) return;
		if (friendsList.data == null) return;
		if (friendsList.data.Length == 0) return;
		if (this == null) return;

		for (int i = 0; i < friendsList.data.Length; i++)
		{
			invitableFriends.Add(friendsList.data[i]);
			toggleInvitableFriends.Add(invitableFriends[i].id, toggleCheckAll.isOn);
		}
		// The dictionary is keyed before the shuffle, so only the display order changes and id
		// lookups still hold.
		GameUtils.Shuffle(invitableFriends);

		{
			// At most 20 rows are instantiated. With 35 friends, 20 rows are built, the scroll
			// view is given invitableFriends.Count (35), and rows are reused through
			// GetReplaceObject.
			for (int i = 0; i < Mathf.Min(20, invitableFriends.Count); i++)
			{
				GameObject obj = Instantiate(PrefabItemsInviteFriends);
				obj.transform.SetParent(dynamicScrollRect.content.transform, false);
				if(toggleInvitableFriends.ContainsKey(invitableFriends[i].id) == true)
				{
					obj.GetComponent<InviteListItem>().SetItem(invitableFriends[i], OnToggleChanged, toggleInvitableFriends[invitableFriends[i].id], POPUP_DEFINE.ASK_LIFE_A_FRIEND_POPUP);
					listObj.Add(obj);
				}
			}
			dynamicScrollRect.Init(this, 0, listObj, 0, invitableFriends.Count, ItemHeightSize, ItemHeightSpacing, 1, 0, 0, ItemHeightSize, false);
		}
		isReadyFriendList = true;
	}

	/// <summary>
	/// Rebinds a recycled row to the friend at index and restores its saved check state, so checks
	/// survive scrolling.
	/// </summary>
	public GameObject GetReplaceObject(GameObject replaceObj, int index)
	{
		InviteListItem inviteListItem = replaceObj.GetComponent<InviteListItem>();
		inviteListItem.SetItem(invitableFriends[index], OnToggleChanged, toggleInvitableFriends[invitableFriends[index].id], POPUP_DEFINE.ASK_LIFE_A_FRIEND_POPUP);

		if(toggleInvitableFriends.ContainsKey(inviteListItem.userID) == true)
			inviteListItem.toggleCheck.isOn = toggleInvitableFriends[inviteListItem.userID];

		return replaceObj;
	}

	/// <summary>
	/// Only the built rows, at most 20, are scanned, not the whole dictionary. Unchecking clears
	/// check-all and disables invite when no built row is checked; checking enables invite and sets
	/// check-all when every built row is checked.
	/// </summary>
	public void OnToggleChanged(string userID, bool toggle)
	{
		if(toggleInvitableFriends.ContainsKey(userID) == true)
			toggleInvitableFriends[userID] = toggle;

		if (toggle == false)
		{
			//개별선택이면 하나라도 체크가 풀려있으면 All체크 풀린 상태.
			toggleCheckAll.isOn = false;

			//한개도 체크안되어 있으면 초대하기 버튼 비활성화.
			if (isReadyFriendList == true)
			{
				bool nextCheck = false;
				foreach (Toggle toggleTmp in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
				{
					if (toggleTmp.isOn == true)
						nextCheck = true;
				}

				if (nextCheck == false)
				{
					buttonInvite.interactable = false;
					ButtonAni.enabled = false;
				}
			}
		}

		if (toggle == true)
		{
			buttonInvite.interactable = true;
			ButtonAni.enabled = true;
			if (isReadyFriendList == true)
			{
				bool nextCheck = false;
				foreach (Toggle toggleTmp in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
				{
					if (toggleTmp.isOn == false)
						nextCheck = true;
				}

				if (nextCheck == false)
					toggleCheckAll.isOn = true;
			}
		}
	}

	//선택해제.
	public void OnToggleSelectAll()
	{
		if (isTween)
			return;

		// Ignored until the list is ready. Every friend, with or without a row, takes the
		// check-all value, and the invite button follows it.
		if (isReadyFriendList == true)
		{
			// The keys are copied first because assigning through the indexer while enumerating
			// Keys makes the enumerator throw.
			List<string> keys = new List<string>(toggleInvitableFriends.Keys);
			foreach (string key in keys)
			{
				toggleInvitableFriends[key] = toggleCheckAll.isOn;
			}
			
			foreach (Toggle toggleTmp in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
			{
				toggleTmp.isOn = toggleCheckAll.isOn;
			}

			buttonInvite.interactable = toggleCheckAll.isOn;
			ButtonAni.enabled = toggleCheckAll.isOn;
		}
	}

	public void OnPressButtonInvite()
	{
		// A running tween or a request in flight blocks a second send.
		if (isTween || Singleton<NetworkManager>.Instance.isNetWorking == true)
			return;
		
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);

		// When offline, the popup closes and a network error popup is queued instead.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
			return;
		}

		invitableFriendsUID.Clear();
		// Ids are taken in dictionary order and collection stops at 50. With 70 checked, only the
		// first 50 are sent; the rest stay checked for the next send.
		foreach (var tmp in toggleInvitableFriends.Keys)
		{
			if (toggleInvitableFriends[tmp] == true)
			{
				if (invitableFriendsUID.Count < 50)
					invitableFriendsUID.Add(tmp);
				else
					break;
			}
		}
		if (invitableFriendsUID.Count == 0)
			return;

		string[] param = new string[invitableFriendsUID.Count];
		for (int i = 0; i < invitableFriendsUID.Count; i++)
		{
			param[i] = invitableFriendsUID[i];
		}

		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);
		Singleton<FacebookManager>.Instance.CallAPI_AppRequest(
			param,
			Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Message_Box_Life_Reques_Api_Script"),
			Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Message_Box_Life_Reques_Api_Script"),
			GameConstant.FB_SENDTYPE_REQUEST_LIFE,
			CallBackAppRequest
			);
	}

	void CallBackAppRequest(bool bResult)
	{
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);

		isReadyFriendList = false;

		// Each sent id is removed from both the list and the dictionary. An id no longer in the
		// list, as after a close cleared it, is passed over.
		int i = 0;
		while (invitableFriendsUID.Count > i)
		{
			for (int j = 0; j < invitableFriends.Count; j++)
			{
				if (invitableFriendsUID[i] == invitableFriends[j].id)
				{
					invitableFriends.RemoveAt(j);
					toggleInvitableFriends.Remove(invitableFriendsUID[i]);
					break;
				}
			}
			i++;
		}

		// Once every friend has been sent a request, the popup closes rather than show an empty
		// list.
		if (invitableFriends.Count <= 0)
		{
			Close();
			return;
		}

		dynamicScrollRect.RemoveAllListObjects();
		listObj.Clear();

		// The rows are rebuilt the same way as on load; with 25 friends left, 20 rows are made.
		for (i = 0; i < Mathf.Min(20, invitableFriends.Count); i++)
		{
			GameObject obj = Instantiate(PrefabItemsInviteFriends);
			if (obj)
			{
				obj.transform.SetParent(dynamicScrollRect.content.transform, false);
				if(toggleInvitableFriends.ContainsKey(invitableFriends[i].id) == true)
				{
					obj.GetComponent<InviteListItem>().SetItem(invitableFriends[i], OnToggleChanged, toggleInvitableFriends[invitableFriends[i].id], POPUP_DEFINE.ASK_LIFE_A_FRIEND_POPUP);
					listObj.Add(obj);
				}
			}
		}

		dynamicScrollRect.Init(this, 0, listObj, 0, invitableFriends.Count, ItemHeightSize, ItemHeightSpacing, 1, 0, 0, ItemHeightSize, false);
		isReadyFriendList = true;
	}

	//FB 정책 체크.
	public void OnClickPermissionOK()
	{
        // The login placement names the current scene. On success the controls are shown and the
        // friend list loads as in ShowPopup; otherwise nothing changes.
        string placement = GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE ? "AskLife_Lobby" : "AskLife_InGame";
        Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions(placement).Subscribe(earned =>
        {
            if(earned)
            {
                UpdateUIByFriendsPermission();
    			Singleton<FacebookManager>.Instance.CallAPI_game_friends(LoadInviteFriendsList);
            }
        });
	}
}
