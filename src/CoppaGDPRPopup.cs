using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 타이틀의 개인정보 처리 동의 팝업: 생년과 월을 받고, 수락하면 CoppaGDPRChecker 가 동의를 처리한다.
/// </summary>
public class CoppaGDPRPopup : PopupSingleton<CoppaGDPRPopup>
{
	public GameObject Switch;
	public GameObject Main;
	public InputField inputYear;
	public InputField inputMonth;

	public override void ShowPopup()
	{
		Switch.SetActive(true);
		GetComponent<PopupTween>().ShowPopup();
	}

	public void OnClickAccept()
	{
		int year, month;
		if (!int.TryParse(inputYear.text, out year) || !int.TryParse(inputMonth.text, out month) || month < 1 || month > 12)
			return;
		Singleton<CoppaGDPRChecker>.Instance.Accept(year, month);
	}

	public void Close()
	{
		Switch.SetActive(false);
	}
}
