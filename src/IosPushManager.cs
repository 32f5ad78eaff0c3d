using UnityEngine;

/// <summary>
/// iOS 푸시 권한을 물을 때를 정한다: 기회가 온 첫 순간에 한 번만. iOS 기기가 아니면 묻지 않는다.
/// </summary>
public class IosPushManager : Singleton<IosPushManager>
{
	private const string PP_ASKED = "IOS_PUSH_ASKED";

	private bool isIOS = false;
	// 서버의 푸시 설정 (get_push_setting 응답)
	private string pushSetting = string.Empty;

	public void Initialize()
	{
		isIOS = Singleton<Version_TP>.Instance.Device_Text == "ios";
	}

	public void UpdateValue(string json)
	{
		pushSetting = json;
	}

	private bool AskOnce()
	{
		if (!isIOS || PlayerPrefs.GetInt(PP_ASKED, 0) != 0)
			return false;
		PlayerPrefs.SetInt(PP_ASKED, 1);
		return true;
	}

	public bool CheckNoMoreHeartPushAsking()
	{
		return AskOnce();
	}

	public bool CheckLevelClearPushAsking(int level)
	{
		return AskOnce();
	}

	/// <summary>마지막 레벨을 깼을 때</summary>
	public bool CheckLastLevelClearPushAsking(int level)
	{
		NetworkManager network = Singleton<NetworkManager>.Instance;
		return network.levelInfoList != null && level == network.levelInfoList.Count && AskOnce();
	}
}
