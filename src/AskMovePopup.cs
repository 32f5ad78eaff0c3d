/*
 * Opens and closes a lobby popup that has no content setup of its own, raising the lobby blocker
 * while it is open. isTween is set before each tween and cleared in its callback, so repeated Show
 * or Close calls during an animation are dropped.
 */
using UnityEngine;
using UnityEngine.UI;

public class AskMovePopup : PopupSingleton<AskMovePopup>
{
	public GameObject Switch;
		public GameObject Main;

    private bool isTween;
    protected AskMovePopup() { }

    // Use this for initialization
    void InitPopup()
    {
    }

    public void ShowPopup()
    {
        if (isTween)
            return;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    public void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;
        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);
        // The blocker is released only when POPUP_DEFINE reports nothing queued.
        if (POPUP_DEFINE.IsEmpty() == true)
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
    }
}
