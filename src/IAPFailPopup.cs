using UnityEngine.UI;

/// <summary>Tells that a coin purchase failed, in the store (IAP) or on the game server (GameServer).</summary>
public class IAPFailPopup : PopupBase<IAPFailPopup>
{
	public enum FailType { IAP, GameServer }

	public Text txtDesc;
	public string strID_IAP = "Popup_Description_IAP_Fail";
	public string strID_GameServer = "Popup_Description_IAP_Fail_Server";

	protected IAPFailPopup() { }

	public void ShowPopup(FailType type)
	{
		if (Open(POPUP_DEFINE.IAP_FAIL_POPUP))
			txtDesc.text = Singleton<LocaleManager>.Instance.GetStr(type == FailType.IAP ? strID_IAP : strID_GameServer);
	}

	public void OnClose()
	{
		Close();
	}
}
