/*
 * Asks the player to confirm quitting. ShowPopup raises the Lobby or in-game blocker, sets
 * POPUP_STATE and plays the open tween. Close plays the close tween, and it lowers the blocker
 * only when POPUP_DEFINE.IsEmpty reports no other popup. OKBUTTON also closes the popup; in the
 * in-game scene it then shows the loading popup in place of quitting, and elsewhere it calls
 * Application.Quit. The isTween flag drops requests while a tween is running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class QuitPopup : PopupSingleton<QuitPopup>
{
    public GameObject Switch;
    public GameObject Main;
    private bool isTween = false;

	protected QuitPopup()
    {
    }

    void InitPopup()
    {
    }

    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }

        if(GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        }
        else if(GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        }

        InitPopup();
        
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.QUIT_POPUP;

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
        {
            return;
        }

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.ZERO;
        // Another popup may still need the blocker, so it is lowered only when IsEmpty reports
        // that no popup remains.
        if (POPUP_DEFINE.IsEmpty())
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            {
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
            }
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            {
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
            }
        }
    }

    public void OKBUTTON()
    {
        if (isTween)
        {
            return;
        }

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose1);
    }

    /// <summary>
    /// Leaves the blocker as it is, since the app either quits or moves on to the loading popup.
    /// </summary>
    public void TweenCompClose1()
    {
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.ZERO;
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
        {
           PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(false);
        }
        else {
            Application.Quit();
        }
    }
}
