/*
 * Shows a connection notice on the title screen when a Facebook login is tried offline. ShowPopup
 * raises its own Blocker and sets POPUP_STATE, and the close tween's callback undoes both. The
 * isTween flag drops show and close requests while a tween is running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LogInConnectionLostPopup : Singleton<LogInConnectionLostPopup>
{
    public GameObject Switch;
    public GameObject Main;
    private bool isTween = false;

    protected LogInConnectionLostPopup()
    {
    }

    public GameObject Blocker;
    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }
        Blocker.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.CONNECTION_POPUP;
        isTween = true;
        Switch.SetActive(true);

        GetComponent<PopupTween>().ShowPopup(TweenComp);
    }

    void TweenComp()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
        {
            return;
        }
        

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    void TweenCompClose()
    {
        Blocker.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
        isTween = false;
        Switch.SetActive(false);

        // Clears Login.checkNetwork once the notice is gone.
        Singleton<Login>.Instance.checkNetwork = false;
    }
}
