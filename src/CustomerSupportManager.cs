using UnityEngine;

/// <summary>
/// 고객 지원 창구. 지원 SDK 가 없는 이 빌드에서는 요청을 로그로 남긴다.
/// </summary>
public static class CustomerSupportManager
{
	public static void ShowSupportRequest()
	{
		Debug.Log("[SUPPORT] support request, CA_UID " + Singleton<LocalDataManager>.Instance.GetCAUID());
	}

	public static void ShowHelpCenter()
	{
		Debug.Log("[SUPPORT] help center");
	}
}
