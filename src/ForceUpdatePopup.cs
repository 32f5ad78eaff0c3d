/*
 * Shows and hides the update prompt built from the server's forceUpdate data. ShowPopup raises the
 * current scene's input blocker, fills the texts through InitPopup and starts the open tween.
 * Close plays the close tween, and TweenCompClose then lowers the blocker, resets POPUP_STATE and
 * calls the handler that was passed to ShowPopup. When force is 1 the close control is hidden, so
 * the prompt can only be left through UpdateButton, which opens the update link. Each step sends
 * an app event tagged FORCE or CHOISE, and the isTween flag makes ShowPopup and Close ignore calls
 * while a tween is running.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.UI;

public class ForceUpdatePopup : Singleton<ForceUpdatePopup>
{
    public GameObject Switch;
    public GameObject Main;
    /// <summary>
    /// True from the start of an open or close tween until its completion callback runs. While it
    /// is set, ShowPopup and Close return at once, so a second tap cannot restart a tween half way
    /// through.
    /// </summary>
    private bool isTween = false;

    public Text titleText, desText;
    public Text txtButton;

    public GameObject CloseObject;

    [Header("STRING_ID")]
    [SerializeField] string strID_Button;

	protected ForceUpdatePopup()
    {
    }

    void InitPopup()
    {
        // With no forceUpdate data, the title, message and close control keep whatever the prefab
        // holds, and only the button label is set.
        if (Singleton<NetworkManager>.Instance.forceUpdate != null)
        {
            Singleton<LocaleManager>.Instance.SetString(titleText, Singleton<NetworkManager>.Instance.forceUpdate.title);
            Singleton<LocaleManager>.Instance.SetString(desText, Singleton<NetworkManager>.Instance.forceUpdate.message);

            // A force value of 1 is a mandatory update. Hiding CloseObject also blocks the Escape
            // key, because Login.Update checks that object before calling Close. Any other value
            // lets the player dismiss the prompt.
            if (Singleton<NetworkManager>.Instance.forceUpdate.force == 1)
            {
                CloseObject.SetActive(false);
                Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("FORCE", "NULL");
            }
            else
            {
                CloseObject.SetActive(true);
                Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("CHOISE", "NULL");
            }
        }

        Singleton<LocaleManager>.Instance.SetString(txtButton, strID_Button);
    }

    /// <summary>
    /// Stored by ShowPopup and run after the close tween finishes. Login passes moveToLobby here,
    /// so the title flow carries on once the prompt is dismissed.
    /// </summary>
    Action onCloseHandler;
    public void ShowPopup(Action onClose = null)
    {
        if (isTween)
        {
            return;
        }

        onCloseHandler = onClose;

        // Login.Update reads this state to decide which popup the Escape key should close.
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.UPDATE_FORCE;

        if(GameGlobalData.CURRENT_SCENE == GameGlobalData.MAIN_SCENE)
        {
            Singleton<Login>.Instance.Blocker.SetActive(true);
        }
        else if(GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        }

        InitPopup();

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

        // Records that the player dismissed the prompt instead of updating.
        GameGlobalData.updateUserCanceled = true;

        if (Singleton<NetworkManager>.Instance.forceUpdate.force == 1)
        {
            Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("FORCE", "CLOSE");
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("CHOISE", "CLOSE");
        }

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    void TweenCompClose()
    {
        // The blocker is lowered in the same scene branch that raised it in ShowPopup. In any
        // other scene, neither method touches a blocker.
        if(GameGlobalData.CURRENT_SCENE == GameGlobalData.MAIN_SCENE)
        {
            Singleton<Login>.Instance.Blocker.SetActive(false);
        }
        else if(GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }

        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.ZERO;

        // Runs after isTween and POPUP_STATE are reset, so a handler that reopens this popup is
        // not turned away by the isTween guard.
        if (onCloseHandler != null)
        {
            onCloseHandler();
        }
    }

    public void UpdateButton()
    {
        AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK);

        if (Singleton<NetworkManager>.Instance.forceUpdate.force == 1)
        {
            Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("FORCE", "OPEN");
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventUpdatePopup("CHOISE", "OPEN");
        }

        // The popup stays open after the link is opened; nothing here closes it.
        if(Singleton<NetworkManager>.Instance.forceUpdate != null)
        {
            Application.OpenURL(Singleton<NetworkManager>.Instance.forceUpdate.link);
        }
    }
}
