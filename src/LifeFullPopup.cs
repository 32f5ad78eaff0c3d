/*
 * Shows and hides a lobby popup through PopupTween. While a tween runs, isTween turns away further
 * show or close calls until the tween's callback clears it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LifeFullPopup : PopupSingleton<LifeFullPopup> {
	public GameObject Switch, Main;

	private bool isTween;

	protected LifeFullPopup () {}

	void InitPopup(){

	}

	public void ShowPopup(){
		if(isTween)
			return;

		Lobby.Instance.PopupBlocker.SetActive(true);

		InitPopup();

		isTween = true;
		Switch.SetActive(true);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP.LIFE_FULL;
		GetComponent<PopupTween>().ShowPopup(TweenComp);
	}

	public void TweenComp(){
		isTween = false;
	}

	public void Close(){
		if(isTween)
			return;

		isTween = true;

		GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	public void TweenCompClose(){
		isTween = false;

		Switch.SetActive(false);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP.NONE;

		// The blocker stays up while POPUP_DEFINE still holds queued popups, so the next popup
		// opens behind it.
		if(POPUP_DEFINE.IsEmpty())
			Lobby.Instance.PopupBlocker.SetActive(false);
	}
}
