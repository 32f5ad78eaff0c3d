/*
 * Shows and hides a popup through PopupTween, switching the lobby's PopupBlocker on at open and
 * off at close only when POPUP_DEFINE reports nothing else pending; isTween makes ShowPopup and
 * Close ignore calls while an animation runs.
 */
using UnityEngine;

public class SendMovePopup : PopupSingleton<SendMovePopup>
{
    public GameObject Switch;
    public GameObject Main;

    bool isTween = false;

    protected SendMovePopup() { }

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

        if (POPUP_DEFINE.IsEmpty())
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
    }
}
