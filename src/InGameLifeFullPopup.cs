/*
 * Shows a plain full-lives notice in the game scene. ShowPopup raises the game blocker, records
 * the popup state and starts the show tween with TweenComp as its completion callback. Close
 * starts the close tween with TweenCompClose, which hides the panel, clears the state and lowers
 * the blocker only when POPUP_DEFINE.IsEmpty() is true. isTween blocks both entry points until the
 * pending tween's callback runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class InGameLifeFullPopup : PopupSingleton<InGameLifeFullPopup>
{
    //-----------------------------------
    // Attribute
    //-----------------------------------
    public GameObject Switch;
    public GameObject Main;

    //-----------------------------------
    // Variable
    //-----------------------------------
    // is Tween
    private bool isTween = false;    

    //-----------------------------------
    // Override Function
    //-----------------------------------


    //-----------------------------------
    // Member Function
    //-----------------------------------
    protected InGameLifeFullPopup() { }
    private void InitPopup()
    {              
    }
    public void ShowPopup()
    {
        if (isTween)
        {
            return;
        }       

        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        InitPopup();

        isTween = true;
        Switch.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.IN_GAME_Life_Full_POPUP;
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
        // When IsEmpty() is false, the blocker stays up for whatever POPUP_DEFINE still holds.
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
        }        
    }
}
