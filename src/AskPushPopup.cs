using System;
using UnityEngine.UI;

/// <summary>Asks the player to allow push notices, when out of lives or after a level clear.</summary>
public class AskPushPopup : PopupBase<AskPushPopup>
{
	public enum Type { NO_MORE_LIFE, LEVEL_CLEAR, LAST_LEVEL_CLEAR }

	public Type popupType;
	public Text txtDesc;
	public string[] strID_Desc = { "Popup_Description_Push_No_Life", "Popup_Description_Push_Level_Clear", "Popup_Description_Push_Last_Level" };

	protected AskPushPopup() { }

	public void ShowPopup(Action onClose = null)
	{
		if (Open(POPUP_DEFINE.ASK_PUSH_POPUP, onClose))
			txtDesc.text = Singleton<LocaleManager>.Instance.GetStr(strID_Desc[(int)popupType]);
	}

	public void OnClickOK()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Close();
	}

	public void OnClose()
	{
		Close();
	}
}
