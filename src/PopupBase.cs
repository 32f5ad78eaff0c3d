using System;
using UnityEngine;

/// <summary>
/// Common show/close steps of the simple popups, in either scene: the popup blocker of the scene
/// (Lobby.PopupBlocker or GameManager.popUpBlocker), POPUP_DEFINE.POPUP_STATE, the Switch object and the
/// PopupTween. A popup opened over another gives the screen back to it on close; the blocker is hidden
/// on close only when no popup is left on screen or waiting.
/// </summary>
public class PopupBase<T> : PopupSingleton<T> where T : MonoBehaviour
{
	public GameObject Switch;
	protected bool isTween;
	private Action onClosed;
	private int prevState;

	protected GameObject Root
	{
		get { return Switch != null ? Switch : gameObject; }
	}

	protected bool IsShowing
	{
		get { return Root.activeSelf; }
	}

	protected bool Open(int state, Action closed = null)
	{
		if (isTween)
			return false;
		isTween = true;
		onClosed = closed;
		SetBlocker(true);
		prevState = POPUP_DEFINE.POPUP_STATE == state ? 0 : POPUP_DEFINE.POPUP_STATE;
		POPUP_DEFINE.POPUP_STATE = state;
		Root.SetActive(true);
		GetComponent<PopupTween>().ShowPopup(() => isTween = false);
		return true;
	}

	public virtual void Close()
	{
		if (isTween || !IsShowing)
			return;
		isTween = true;
		GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	protected virtual void TweenCompClose()
	{
		isTween = false;
		Root.SetActive(false);
		POPUP_DEFINE.POPUP_STATE = prevState;
		if (prevState == 0 && POPUP_DEFINE.IsEmpty())
			SetBlocker(false);
		Action closed = onClosed;
		onClosed = null;
		if (closed != null)
			closed();
	}

	protected static void SetBlocker(bool on)
	{
		if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
		{
			Singleton<Lobby>.Instance.PopupBlocker.SetActive(on);
			Singleton<Lobby>.Instance.SetTopUIDepth(on ? 0 : 1);
		}
		else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
		{
			Singleton<GameManager>.Instance.popUpBlocker.SetActive(on);
		}
	}
}
