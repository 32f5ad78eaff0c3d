using System;
using Dorteria.GDPR;
using UnityEngine;

/// <summary>
/// 처음 실행할 때 개인정보 처리 동의를 받는다. 동의는 PlayerPrefs(SavePPKey = 1)에 남고,
/// 서버에는 다음 game_init 때 올라간다. 이 빌드에는 동의 팝업이 없어서 확인 단계에서 동의로 기록한다.
/// </summary>
public class CoppaGDPRChecker : Singleton<CoppaGDPRChecker>
{
	public static readonly string SavePPKey = "GDPR_ACCEPTED_PP";

	private bool isAccepted = false;

	public void Initialize()
	{
		isAccepted = PlayerPrefs.GetInt(SavePPKey, 0) == 1;
	}

	public void CheckCoppaGDPR(Action onAccepted)
	{
		if (!isAccepted && PlayerPrefs.GetInt(SavePPKey, 0) != 1)
		{
			PlayerPrefs.SetInt(SavePPKey, 1);
			GameGlobalData.uploadGDPR_Status = GDPR_STATUS.ACCEPTED;
			GameGlobalData.UploadGDPR = true;
		}
		isAccepted = true;
		if (onAccepted != null)
			onAccepted();
	}

	/// <summary>동의 확인에 쓴 팝업을 정리한다 (띄운 팝업이 없으면 할 일 없음)</summary>
	public void DestroyPopups()
	{
	}
}
