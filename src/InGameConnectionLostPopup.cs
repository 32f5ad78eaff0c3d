/*
 * Shows a modal connection-lost notice over whichever scene is active and can run a caller's
 * action once it has closed. ShowPopup raises the lobby or game blocker, records the popup state,
 * enables Switch and starts the show tween with TweenComp as its completion callback. Close starts
 * the close tween with TweenCompClose, which hides the panel, clears the state, lowers the blocker
 * when nothing else is pending and then runs the stored action. Both entry points share the
 * isTween flag, so neither acts while a tween started by the other is still pending.
 */
using System;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Modal notice shown when the connection drops, in game and in the lobby (each scene's blocker);
/// the optional callback runs only after the close tween finishes.
/// </summary>
public class InGameConnectionLostPopup : PopupSingleton<InGameConnectionLostPopup>
{
    //-----------------------------------
    // Attribute
    //-----------------------------------
    public GameObject Switch;
    public GameObject Main;

    //-----------------------------------
    // Variable
    //-----------------------------------
    private bool isTween = false;
    /// <summary>
    /// Set by each ShowPopup that passes the tween guard, and null when no action is given; it is
    /// invoked at the end of TweenCompClose and not cleared afterwards, so it stays until the next
    /// opening replaces it.
    /// </summary>
    private Action OnCloseHandler;
    //-----------------------------------
    // Override Function
    //-----------------------------------
    

    //-----------------------------------
    // Member Function
    //-----------------------------------
    protected InGameConnectionLostPopup() { }
    private void InitPopup()
    {
       
    }
    public void ShowPopup(Action OnClose = null)
    {
        if (isTween)
        {
            return;
        }

        OnCloseHandler = OnClose;

        isTween = true;
        // TweenCompClose repeats this scene test, so the blocker raised here is the one lowered
        // there.
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        else
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        InitPopup();
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP;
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
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.NONE_POPUP;
        // When IsEmpty() returns false the blocker stays up for whatever POPUP_DEFINE still holds.
        if (POPUP_DEFINE.IsEmpty())
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
            else
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
        }

        if(OnCloseHandler != null)
        {
            OnCloseHandler();
        }
    }
}
