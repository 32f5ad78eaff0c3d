/*
 * Opens and closes a trophy contest popup through the assigned popupTween, with isTween dropping
 * calls made during an animation. Unlike the treasure popups, it never touches the lobby blocker.
 * OnGo marks crystal access as coming from the contest and queues the coming-soon popup before
 * closing, and both close paths end by resetting the popup state.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Spine.Unity;

public class TrophyContestPopup : PopupSingleton<TrophyContestPopup>
{
	public GameObject Switch;
	public UITrophyContest uiTrophyContest;

	public PopupTween popupTween;
	private bool isTween = false;

	protected TrophyContestPopup (){	}

	public void ShowPopup(){
		if (isTween)
			return;
		
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.CONTEST;
		InitPopup ();
		isTween = true;
		Switch.SetActive (true);
		popupTween.ShowPopup (TweenComp);
	}

	public void TweenComp(){
		isTween = false;
	}

	void InitPopup(){
	}

	public void OnClose ( ){	
		if (isTween)
			return;
		
		isTween = true;
		popupTween.ClosePopup (OnTweenCloseComplete);
	}

	void OnTweenCloseComplete(){
		isTween = false;
		Switch.SetActive (false);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.NONE;
	}

	public void OnGo ( ){		
		if (isTween)
			return;
		
		isTween = true;
		GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.CONTEST;
		POPUP_DEFINE.Add((int)(POPUP_NUMBER.COMPETITION_COMING_SOON));
		popupTween.ClosePopup (OnTweenGoComplete);
	}

	void OnTweenGoComplete(){
		isTween = false;
		Switch.SetActive (false);
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.NONE;
	}


}
