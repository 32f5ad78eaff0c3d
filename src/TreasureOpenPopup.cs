/*
 * Shows a treasure-open popup with the PopupTween component and offers two ways to close it, with
 * isTween dropping any call made while an animation runs. Close only resets the popup state. The
 * OK path through Close1 also clears POPUP_DEFINE and sets the treasure map flag, and it calls the
 * lobby's treasure box handler once the tween ends.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class TreasureOpenPopup : PopupSingleton<TreasureOpenPopup>
{

	public GameObject Switch;
	public GameObject Main;

	private bool isTween = false;
	public Text timeText;

	protected TreasureOpenPopup ()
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
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.TREASURE_OPEN;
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
	}

	public void OKButton(){
		// The flag below is set even when Close1 returns early because a tween is still running.
		Close1 ();
		GameGlobalData.isTreasureMap = true;
	}

	public void Close1 ()
	{
		if (isTween)
			return;
		
		POPUP_DEFINE.Clear ();
		isTween = true;

		GetComponent<PopupTween> ().ClosePopup (TweenCompClose1);

  
	}

	public void TweenCompClose1 ()
	{
		isTween = false;
		Switch.SetActive (false);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.NONE;
		POPUP_DEFINE.Clear ();
		if (POPUP_DEFINE.IsEmpty ())
			Lobby.Instance.PopupBlocker.SetActive (false);

		Lobby.Instance.CilckTreasureBoxButton ();
	}
}
