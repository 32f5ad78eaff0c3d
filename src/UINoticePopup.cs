using UnityEngine;
using UnityEngine.UI;

/// <summary>The widgets of NoticePopup: OK button, notice picture, its loading mark and the reward line.</summary>
public class UINoticePopup : MonoBehaviour
{
	public Button BtnOK;
	public RawImage imgNotice;
	public GameObject goLoading;
	public Text txtReward;

	public void SetupUI(ref NoticeInfo_Json info)
	{
		txtReward.text = info.reward_1_num > 0 ? "x" + info.reward_1_num : string.Empty;
	}

	public void RefreshTexture()
	{
		imgNotice.texture = null;
	}

	public void SetTexture(Texture2D texture)
	{
		imgNotice.texture = texture;
	}

	public void SetActiveLoading(bool active)
	{
		goLoading.SetActive(active);
	}
}
