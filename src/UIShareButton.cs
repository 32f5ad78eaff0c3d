using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Share button of the option, inbox and share-intro popups: shares the game image through NativeShareManager
/// and then runs the action the popup set.
/// </summary>
public class UIShareButton : MonoBehaviour
{
	public Button button;
	public Texture2D shareTexture;
	public string strID_Title = "Common_Title_Share_Function_Normal_01";
	public string strID_Desc = "Common_Description_Share_Function_Normal_01";

	private Action<NativeShare.SharingResult> afterSharing;

	private void Awake()
	{
		if (button == null)
			button = GetComponent<Button>();
		if (button != null)
			button.onClick.AddListener(OnClickShare);
	}

	public void SetAfterSharingAction(Action<NativeShare.SharingResult> action)
	{
		afterSharing = action;
	}

	public void OnClickShare()
	{
		AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
		Singleton<NativeShareManager>.Instance.ShareTexture(OnShared, shareTexture, strID_Title, strID_Desc);
	}

	private void OnShared(NativeShare.SharingResult result)
	{
		if (afterSharing != null)
			afterSharing(result);
	}
}
