/*
 * Shows and hides a treasure-end popup through the PopupTween component, with isTween dropping any
 * call made while an open or close animation runs. Closing resets the popup state, lowers the
 * lobby blocker only when POPUP_DEFINE.IsEmpty holds, then calls the lobby's treasure box handler.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class TreasureEndPopup : PopupSingleton<TreasureEndPopup>
{

	public GameObject Switch;
	public GameObject Main;
	private bool isTween = false;

	protected TreasureEndPopup ()
	{
	}

	void InitPopup ()
	{
	}

	public void ShowPopup ()
	{
		if (isTween)
			return;
	
		Lobby.Instance.PopupBlocker.SetActive (true);

		InitPopup ();

		isTween = true;
		Switch.SetActive (true);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.TREASURE_END;
		GetComponent<PopupTween> ().ShowPopup (TweenComp);
	}

	public void TweenComp ()
	{
		isTween = false;
	}

	public void Close ()
	{
		if (isTween)
			return;
		
		isTween = true;

		GetComponent<PopupTween> ().ClosePopup (TweenCompClose);

  
	}

	public void TweenCompClose ()
	{
		isTween = false;
		Switch.SetActive (false);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.NONE;
		if (POPUP_DEFINE.IsEmpty ())
			Lobby.Instance.PopupBlocker.SetActive (false);
		
		Lobby.Instance.CilckTreasureBoxButton ();
	}
}
