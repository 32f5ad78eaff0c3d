/*
 * Lists the player's invitable friends in a recycling vertical scroll list with a check box per
 * friend, and sends app requests to the checked ones. ShowPopup resets the list and raises the
 * scene's blocker. It then either requests the friend list, or, without friends permission, shows
 * a permission panel whose OK handlers ask for the permission and then request the list.
 * LoadInviteFriendsList fills invitableFriends and the toggleInvitableFriends map (id to checked
 * state), builds up to twenty row objects and hands them to dynamicScrollRect, which calls
 * GetReplaceObject to rebind a row to another index. OnToggleChanged and OnToggleSelectAll keep
 * the check-all toggle, the map and the invite button in step, and OnPressButtonInvite reads the
 * map.
 */
using Dorteria.UnityEngine.UI.Ext;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class InGameInvitePopup : PopupSingleton<InGameInvitePopup>, IEventDynamicScrollRect
{
    //-----------------------------------
    // Attribute
    //-----------------------------------
    public GameObject Switch;
    public GameObject Main;

    //-----------------------------------
    // Variable
    //-----------------------------------

    private bool isTween = false;

    public GameObject PrefabItemsInviteFriends;
    public DynamicScrollRectVertical dynamicScrollRect;
    public Button buttonInvite;
    public Toggle toggleCheckAll;
    public float ItemHeightSize;
    public float ItemHeightSpacing;
    /// <summary>
    /// Friend records in display order; index i here is the index that GetReplaceObject receives.
    /// </summary>
    private List<FB_Friends_Data> invitableFriends = new List<FB_Friends_Data>();
    /// <summary>
    /// False from ShowPopup until LoadInviteFriendsList finishes; while it is false, the toggle
    /// handlers update the map but skip scanning the row toggles.
    /// </summary>
    private bool isReadyFriendList = false;
    public RectTransform contents;
    private List<string> invitableFriendsUID = new List<string>();
    /// <summary>
    /// Checked state per friend id, covering every friend and not only the rows that currently
    /// exist; this is what OnPressButtonInvite reads.
    /// </summary>
    private Dictionary<string, bool> toggleInvitableFriends = new Dictionary<string, bool>();
    /// <summary>
    /// Row objects passed to dynamicScrollRect.Init; there are at most twenty.
    /// </summary>
    public List<GameObject> listObj = new List<GameObject>();

    [Header("FB Permission")]
    public GameObject goPermisson;

    //-----------------------------------
    // Override Function
    //-----------------------------------


    //-----------------------------------
    // Member Function
    //-----------------------------------
    protected InGameInvitePopup() { }
    private void InitPopup()
    {

    }
    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }

        // Each opening starts from an empty list scrolled to the top, with check-all on and the
        // invite button enabled.
        contents.anchoredPosition = new Vector2(0, 0);
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
        invitableFriends.Clear();
        toggleInvitableFriends.Clear();
        toggleCheckAll.isOn = true;
        buttonInvite.interactable = true;
        if(GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        }
        else
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        }
        isTween = true;
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_INVITE_POPUP;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
        // Reset here so the row scans in the toggle handlers stay off until the new list has
        // loaded.
        isReadyFriendList = false;
        if (Singleton<FacebookManager>.Instance.Permission_User_Friends)
        {
            dynamicScrollRect.gameObject.SetActive(true);
            goPermisson.SetActive(false);
            toggleCheckAll.gameObject.SetActive(true);
            buttonInvite.gameObject.SetActive(true);
            Singleton<FacebookManager>.Instance.CallAPI_invitable_friends((friendsListResult) =>
            {
                LoadInviteFriendsList(friendsListResult);
            });
        }
        else
        {
            dynamicScrollRect.gameObject.SetActive(false);
            goPermisson.SetActive(true);
            toggleCheckAll.gameObject.SetActive(false);
            buttonInvite.gameObject.SetActive(false);
        }
    }

    public void OnClickPermissionOK()
    {
        string facebookPermissionLocation = GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE ? GameConstant.FACEBOOK_PERMISSION_PATTERN_InviteButton_Lobby : GameConstant.FACEBOOK_PERMISSION_PATTERN_InviteButton_InGame;
        // The permission location string is chosen by scene. On true, the popup switches from the
        // permission panel to the list, as ShowPopup does when permission is already held; on
        // false, the panel stays.
        Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions(facebookPermissionLocation)
        .Subscribe(earned =>
        {
            if (earned == true)
            {
                dynamicScrollRect.gameObject.SetActive(true);
                goPermisson.SetActive(false);
                toggleCheckAll.gameObject.SetActive(true);
                buttonInvite.gameObject.SetActive(true);
                Singleton<FacebookManager>.Instance.CallAPI_invitable_friends((friendsListResult) =>
                {
                    LoadInviteFriendsList(friendsListResult);
                });
            }
        });
    }

    public void TweenComp()
    {
        isTween = false;
    }
    public void Close()
    {
        if (isTween)
        {
            return;
        }
        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false,false);

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }
    public void TweenCompClose()
    {
        // The rows, lists and map are dropped after each close, and OnDisable does the same, so no
        // row or check state carries into the next opening.
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
        invitableFriends.Clear();
        toggleInvitableFriends.Clear();
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.NONE_POPUP;
        if (POPUP_DEFINE.IsEmpty())
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
            }
            else
            {
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
            }
        }
    }
    private void OnDisable()
    {
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
        invitableFriends.Clear();
        toggleInvitableFriends.Clear();
    }
    private void LoadInviteFriendsList(FB_Friends friendsList)
    {
        // Clearing comes before the input checks, so a missing or empty result leaves an empty
        // list rather than the previous one.
        dynamicScrollRect.RemoveAllListObjects();
        listObj.Clear();
        invitableFriends.Clear();
        toggleInvitableFriends.Clear();
        if (friendsList == null)
        {
            return;
        }
        if (friendsList.data == null)
        {
            return;
        }
        if (friendsList.data.Length == 0)
        {
            return;
        }
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a
        // result arriving after destruction stops here.
        if (this == null)
        {
            return;
        }

        for (int i = 0; i < friendsList.data.Length; ++i)
        {
            invitableFriends.Add(friendsList.data[i]);
            // Every friend starts with the check-all state, which ShowPopup turned on. Ids must be
            // distinct, because Dictionary.Add throws on a repeated key.
            toggleInvitableFriends.Add(invitableFriends[i].id, toggleCheckAll.isOn);
        }

        GameUtils.Shuffle<FB_Friends_Data>(invitableFriends);

        // Only the first twenty friends get row objects, while Init receives the full count: with
        // 35 friends, 20 rows exist and Init is given 20 rows and the count 35.
        for (int i = 0; i < Mathf.Min(20, invitableFriends.Count); ++i)
        {
            var instance = Instantiate(PrefabItemsInviteFriends);
            // Passing false keeps the prefab's local values, so the row lays out in the content's
            // local space.
            instance.transform.SetParent(dynamicScrollRect.content.transform, false);
            if (!toggleInvitableFriends.ContainsKey(invitableFriends[i].id))
            {
                continue;
            }

            instance.GetComponent<InviteListItem>().SetItem(invitableFriends[i], OnToggleChanged, toggleInvitableFriends[invitableFriends[i].id]);
            listObj.Add(instance);
        }
        dynamicScrollRect.Init(this,
            0,
            listObj,
            0,
            invitableFriends.Count,
            ItemHeightSize,
            ItemHeightSpacing,
            1,
            0.0f,
            0.0f,
            ItemHeightSize);
        isReadyFriendList = true;

    }

    /// <summary>
    /// Rebinds a recycled row to the friend at index and restores that friend's saved check state
    /// from the map, so a row scrolled back into view shows the earlier choice.
    /// </summary>
    public GameObject GetReplaceObject(GameObject replaceObj, int index)
    {
        InviteListItem item = replaceObj.GetComponent<InviteListItem>();
        item.SetItem(invitableFriends[index], OnToggleChanged, toggleInvitableFriends[invitableFriends[index].id]);
        if (toggleInvitableFriends.ContainsKey(item.userID))
        {
            item.toggleCheck.isOn = toggleInvitableFriends[item.userID];
        }
        return replaceObj;
    }

    /// <summary>
    /// Each row's toggle calls this with the row's user id, and the map is updated first so the
    /// choice survives row recycling. Unchecking clears check-all and disables Invite when no row
    /// toggle is on. Checking enables Invite and turns check-all on when no row toggle is off. The
    /// scans see only existing row objects, at most twenty, not the whole map.
    /// </summary>
    public void OnToggleChanged(string userID, bool toggle)
    {
        if (toggleInvitableFriends.ContainsKey(userID))
        {
            toggleInvitableFriends[userID] = toggle;
        }

        if (toggle == false)
        {
            toggleCheckAll.isOn = false;
            if (isReadyFriendList)
            {
                bool anyChecked = false;
                // The true argument includes inactive children, so hidden rows count too.
                foreach (var element in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
                {
                    if (element.isOn == true)
                    {
                        anyChecked = true;
                    }
                }
                if (anyChecked == false)
                {
                    buttonInvite.interactable = false;
                }
            }
        }
        if (toggle == true)
        {
            buttonInvite.interactable = true;
            if (isReadyFriendList)
            {
                bool anyUnchecked = false;
                foreach (var element in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
                {
                    if (element.isOn == false)
                    {
                        anyUnchecked = true;
                    }
                }
                if (anyUnchecked == false)
                {
                    toggleCheckAll.isOn = true;
                }
            }
        }
    }

    public void OnToggleSelectAll()
    {
        // Ignored during a tween or while a network call is in progress; in that case the map is
        // left unchanged.
        if (isTween || Singleton<NetworkManager>.Instance.isNetWorking)
        {
            return;
        }

        if (isReadyFriendList)
        {
            // Keys are copied first so the map is not written while its Keys collection is being
            // enumerated.
            List<string> keyList = new List<string>(toggleInvitableFriends.Keys);
            foreach (string key in keyList)
            {
                toggleInvitableFriends[key] = toggleCheckAll.isOn;
            }
            // The rows are then set to match, and Invite is enabled exactly when check-all is on.
            foreach (var element in dynamicScrollRect.GetComponentsInChildren<Toggle>(true))
            {
                element.isOn = toggleCheckAll.isOn;
            }

            buttonInvite.interactable = toggleCheckAll.isOn;
        }
    }

    public void OnPressButtonInvite()
    {
        if (isTween || Singleton<NetworkManager>.Instance.isNetWorking)
        {
            return;
        }
        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK);

        invitableFriendsUID.Clear();
        // Collects checked ids in map order and stops at GameConstant.MAX_SENDTO_USER_SIZE: with a
        // cap of 3 and five checked ids, three are added and the loop breaks at the fourth.
        foreach (string Key in toggleInvitableFriends.Keys)
        {
            if (toggleInvitableFriends[Key])
            {
                if (invitableFriendsUID.Count < GameConstant.MAX_SENDTO_USER_SIZE)
                {
                    invitableFriendsUID.Add(Key);
                }
                else
                {
                    break;
                }
            }
        }
        
        // With nothing checked, no request is sent and the popup stays open.
        if (invitableFriendsUID.Count == 0)
        {
            return;
        }

        string[] arrayTemp = new string[invitableFriendsUID.Count];
        for (int i = 0; i < invitableFriendsUID.Count; ++i)
        {
            arrayTemp[i] = invitableFriendsUID[i];
        }

        Singleton<FacebookManager>.Instance.CallAPI_AppRequest(arrayTemp,
            Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Message_Box_Invite_Friends_Api_Script"),
            Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Message_Box_Invite_Friends_Api_Script"),
            GameConstant.FB_SENDTYPE_INVITE,
            CallBackAppRequest);
    }
    /// <summary>
    /// Closes the popup whatever bResult is.
    /// </summary>
    private void CallBackAppRequest(bool bResult)
    {
        Close();
    }

    public void OnPermissionOkClick()
    {
        // Same steps as OnClickPermissionOK.
        string facebookPermissionLocation = GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE ? GameConstant.FACEBOOK_PERMISSION_PATTERN_InviteButton_Lobby : GameConstant.FACEBOOK_PERMISSION_PATTERN_InviteButton_InGame;
        Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions(facebookPermissionLocation)
        .Subscribe(earned =>
        {
            if (earned == true)
            {
                dynamicScrollRect.gameObject.SetActive(true);
                goPermisson.SetActive(false);
                toggleCheckAll.gameObject.SetActive(true);
                buttonInvite.gameObject.SetActive(true);
                Singleton<FacebookManager>.Instance.CallAPI_invitable_friends((friendsListResult) =>
            {
                LoadInviteFriendsList(friendsListResult);
            });
            }
        });
    }
}
