/*
 * Opens a popup that grants free lives and records the grant. ShowPopup raises the game blocker
 * and calls InitPopup before the tween starts, so the grant happens as the popup appears, not when
 * it closes. InitPopup extends the LifeManager's free period, notifies the server and sends an
 * analytics event tagged by lifeLocation. Close and TweenCompClose only hide the panel, and they
 * lower the blocker once POPUP_DEFINE reports it is empty.
 */
using System;
using UnityEngine;

public class InGameFreeLifePopup : PopupSingleton<InGameFreeLifePopup>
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
    // 1 In Game, 2 Lobby
    public int lifeLocation = 1;

    //-----------------------------------
    // Override Function
    //-----------------------------------


    //-----------------------------------
    // Member Function
    //-----------------------------------
    protected InGameFreeLifePopup() { }
    private void InitPopup()
    {
        // When a free period is already running, the hour is added to the remaining freeFeedTime;
        // otherwise the tick is reset and the flag set first. Both branches end one ONE_HOUR
        // further on.
        if (Singleton<LifeManager>.Instance.isFreeLife == 1)
        {
            Singleton<LifeManager>.Instance.freeFeedTime += GameConstant.ONE_HOUR;
        }
        else
        {
            Singleton<LifeManager>.Instance.InitLifeTick();
            Singleton<LifeManager>.Instance.isFreeLife = 1;
            Singleton<LifeManager>.Instance.freeFeedTime += GameConstant.ONE_HOUR;
        }

        // On a dev build this overwrites the total just computed, so the added hour has no effect
        // there.
        if (Singleton<Version_TP>.Instance.isDevVersion)
            Singleton<LifeManager>.Instance.freeFeedTime = GameConstant.INFINITY_LIFE_DEV;

        // 무제한 하트 보상
        Singleton<NetworkManager>.Instance.SetEarnFreeLifeForFirstZeroLife();

        // Any value other than 1, including the 2 used for the lobby, sends code 1.
        if (lifeLocation == 1)
        {            
            Singleton<FacebookManager>.Instance.SendAppEventFreeLife(3, Singleton<NetworkManager>.Instance.userInfo.game_level.ToString(), "NULL");
        }
        else
        {
            Singleton<FacebookManager>.Instance.SendAppEventFreeLife(1, Singleton<NetworkManager>.Instance.userInfo.game_level.ToString(), "NULL");
        }
    }
    public void ShowPopup()
    {
        // The guard only blocks while a tween runs, so each accepted call grants another hour: two
        // openings add two hours.
        if (isTween)
        {
            return;
        }       

        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        InitPopup();

        isTween = true;
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_FREE_Life_POPUP;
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
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
        }        
    }
}
