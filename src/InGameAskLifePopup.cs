/*
 * Opening resets the friend list and disables sending until the Facebook friends callback fills
 * friendIds; the button turns on only when at least one id came back. Sending checks reachability,
 * shows the loading animation, asks up to 50 of those ids for a life and closes once the request's
 * callback returns.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Asks Facebook friends for lives during a level (popup 15): loads the friends who play, then sends
/// them all a life request (at most 50 per request).
/// </summary>
public class InGameAskLifePopup : PopupBase<InGameAskLifePopup>
{
	public Text txtFriendCount;
	public Button buttonSend;

	private readonly List<string> friendIds = new List<string>();

	protected InGameAskLifePopup() { }

	public override void ShowPopup()
	{
		if (!Open(POPUP_DEFINE.IN_GAME_ASK_LIFE_POPUP))
			return;
		friendIds.Clear();
		txtFriendCount.text = "0";
		buttonSend.interactable = false;
		Singleton<FacebookManager>.Instance.CallAPI_game_friends(friends =>
		{
			// Cleared again inside the callback, so a reply replaces the list rather than adding
			// to ids already there.
			friendIds.Clear();
			if (friends != null && friends.data != null)
				foreach (FB_Friends_Data friend in friends.data)
					friendIds.Add(friend.id);
			txtFriendCount.text = friendIds.Count.ToString();
			buttonSend.interactable = friendIds.Count > 0;
		});
	}

	public void OnPressButtonSend()
	{
		// Presses while the popup is tweening, with no friends, or during another network call do
		// nothing.
		if (isTween || friendIds.Count == 0 || Singleton<NetworkManager>.Instance.isNetWorking)
			return;
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		// Offline, the popup closes and queues the connection lost popup instead of sending.
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Close();
			POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);
			return;
		}
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);
		// Only the first 50 ids go out: with 120 friends, ids 50 to 119 get no request.
		Singleton<FacebookManager>.Instance.CallAPI_AppRequest(
			friendIds.GetRange(0, Mathf.Min(50, friendIds.Count)).ToArray(),
			Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Message_Box_Life_Reques_Api_Script"),
			Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Message_Box_Life_Reques_Api_Script"),
			GameConstant.FB_SENDTYPE_REQUEST_LIFE,
			result =>
			{
				// The popup closes whatever the result holds; the result itself is not checked.
				Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
				Close();
			});
	}
}
