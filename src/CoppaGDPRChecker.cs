using System;
using Dorteria.GDPR;
using UniRx;
using UnityEngine;

/// <summary>
/// 처음 실행할 때 개인정보 처리 동의를 받는다. 타이틀의 동의 팝업에서 생년월을 받고 수락하면 set_coppa 로 보내고,
/// 동의는 PlayerPrefs(SavePPKey = 1)에 남고, 서버에는 다음 game_init 때 올라간다.
/// </summary>
public class CoppaGDPRChecker : Singleton<CoppaGDPRChecker>
{
	public static readonly string SavePPKey = "GDPR_ACCEPTED_PP";

	private bool isAccepted = false;
	private Action onAccepted;
	private CoppaGDPRPopup popup;

	public void Initialize()
	{
		isAccepted = PlayerPrefs.GetInt(SavePPKey, 0) == 1;
	}

	public void CheckCoppaGDPR(Action onAccepted)
	{
		if (!isAccepted && PlayerPrefs.GetInt(SavePPKey, 0) != 1)
		{
			this.onAccepted = onAccepted;
			popup = PopupSingleton<CoppaGDPRPopup>.Instance;
			popup.ShowPopup();
			return;
		}
		isAccepted = true;
		if (onAccepted != null)
			onAccepted();
	}

	/// <summary>동의 팝업의 수락. set_coppa 는 ca_uid 를 싣기 때문에 ca_uid 가 없으면 인증이 끝난 뒤 보낸다</summary>
	public void Accept(int year, int month)
	{
		string caUID = Singleton<LocalDataManager>.Instance.GetCAUID();
		if (caUID != "none" && caUID != "off")
			Singleton<NetworkManager>.Instance.SendSetCoppa(year, month, null);
		else
			Singleton<NetworkManager>.Instance.authFinishNotification
				.Where(_ => Singleton<NetworkManager>.Instance.CheckAuthSuccessed).First()
				.Subscribe(_ => Singleton<NetworkManager>.Instance.SendSetCoppa(year, month, null));

		PlayerPrefs.SetInt(SavePPKey, 1);
		GameGlobalData.uploadGDPR_Status = GDPR_STATUS.ACCEPTED;
		GameGlobalData.UploadGDPR = true;
		CheckCoppaGDPR(onAccepted);
	}

	/// <summary>동의 확인에 쓴 팝업을 정리한다 (띄운 팝업이 없으면 할 일 없음)</summary>
	public void DestroyPopups()
	{
		if (popup != null)
			popup.Close();
		popup = null;
	}
}
