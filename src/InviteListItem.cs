using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One friend row of the ask-life and invite lists: the friend's id and a toggle that reports
/// (userID, isOn) to the popup.
/// </summary>
public class InviteListItem : MonoBehaviour
{
	public Toggle toggleCheck;
	public Text txtName;
	public string userID;

	private Action<string, bool> onToggle;

	private void Awake()
	{
		toggleCheck.onValueChanged.AddListener(OnValueChanged);
	}

	public void SetItem(FB_Friends_Data friend, Action<string, bool> toggleChanged, bool isOn, int popupType = POPUP_DEFINE.IN_GAME_INVITE_POPUP)
	{
		onToggle = null;
		userID = friend.id;
		txtName.text = string.IsNullOrEmpty(friend.name) ? friend.id : friend.name;
		toggleCheck.isOn = isOn;
		onToggle = toggleChanged;
	}

	private void OnValueChanged(bool isOn)
	{
		if (onToggle != null)
			onToggle(userID, isOn);
	}
}
