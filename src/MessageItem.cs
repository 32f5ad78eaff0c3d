using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One inbox row: the message's sender and an accept button. Accepting a message takes what it gives
/// (a life for a life gift, message_type 1; the server gives the rest) and hands the row back to the
/// inbox popup of the scene, which removes it.
/// </summary>
public class MessageItem : MonoBehaviour
{
	public MessageInfo message;
	public Text txtSender;
	public Button btnAccept;

	private void Awake()
	{
		btnAccept.onClick.AddListener(OnClickAccept);
	}

	public void SetItem(MessageInfo info)
	{
		message = info;
		txtSender.text = string.IsNullOrEmpty(info.name) ? info.sender : info.name;
	}

	public void OnClickAccept()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Singleton<NetworkManager>.Instance.ClaimMessage(message.mid);
		if (message.message_type == 1)
			Singleton<LifeManager>.Instance.AddLife1();
		if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
			PopupSingleton<MessagePopup>.Instance.Callback(this);
		else
			PopupSingleton<InGameMessagePopup>.Instance.Callback(this);
	}
}
