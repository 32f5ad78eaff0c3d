/*
 * Shows a localized notice that ads are unavailable and blocks the scene underneath while it is
 * open. ShowPopup and Close set isTween, and only the tween callbacks clear it, so calls made
 * during an animation are dropped. On close, the scene blocker is released only when POPUP_DEFINE
 * reports no queued popups, and the caller's callback runs last.
 */
using System;
using UnityEngine;

public class AdExhaustedPopup : PopupSingleton<AdExhaustedPopup>
{
	public GameObject Switch;
	public GameObject Main;

	public UnityEngine.UI.Text desc;

    [Header("STRING_ID"), SerializeField]
    private string strID_desc;

    private bool isTween;
    private System.Action OnCloseHandler;

    protected AdExhaustedPopup() { }

    // Use this for initialization
    void InitPopup()
    {
        Singleton<LocaleManager>.Instance.SetString(desc, strID_desc);
    }

    /// <summary>
    /// OnClose replaces any earlier handler. A call made while a tween runs returns before storing
    /// it, so that caller is never notified.
    /// </summary>
    public void ShowPopup(System.Action OnClose = null)
    {
        if (this.isTween)
        {
            return;
        }

        OnCloseHandler = OnClose;
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
        else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);

        InitPopup();

        this.isTween = true;
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.AD_EXHAUSTED_POPUP;
        Switch.SetActive(true);
        GetComponent<PopupTween>().ShowPopup(OnShowCompleted);
    }

    public void OnShowCompleted()
    {
        this.isTween = false;
    }
    public void Close()
    {
        if (isTween) return;

        isTween = true;

        GetComponent<PopupTween>().ClosePopup(OnCloseCompleted);
    }
    public void OnCloseCompleted()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;

        // Another queued popup still needs the blocker, so it stays up unless the queue is empty.
        if (POPUP_DEFINE.IsEmpty() == true)
        {
            if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
            else if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
                Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
        }

        if (OnCloseHandler != null)
            OnCloseHandler();
    }
}
