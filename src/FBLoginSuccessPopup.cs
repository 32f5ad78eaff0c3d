/*
 * Shows a popup and resets cached league ranking data when league data is included. ShowPopup
 * raises the lobby popup blocker, records this popup in POPUP_DEFINE.POPUP_STATE and plays the
 * open tween; in the lobby scene it also calls DecreaseViewCount. Close plays the close tween, and
 * TweenCompClose hides the popup, clears the state and lowers the blocker if
 * POPUP_DEFINE.IsEmpty() reports true.
 */
using UnityEngine;
using UnityEngine.UI;

public class FBLoginSuccessPopup : PopupSingleton<FBLoginSuccessPopup>
{
    [SerializeField]
    public GameObject Switch;
    [SerializeField]
    public GameObject Main;
    /// <summary>
    /// True from the start of an open or close tween until its completion callback runs; while it
    /// is set, ShowPopup and Close return at once, so repeated taps cannot start overlapping
    /// tweens.
    /// </summary>
    private bool isTween = false;
    protected FBLoginSuccessPopup()
    { }

    private void InitPopup()
    {
     
    }

    public void ShowPopup()
    {
        if (isTween)
            return;

        if (Singleton<NetworkManager>.Instance.includeLeague)
        {
            Singleton<NetworkManager>.Instance.renewalRankData = true;

            Singleton<NetworkManager>.Instance.getLeagueDataLastTime = 0;
        }   
        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        InitPopup();

        isTween = true;

        POPUP_DEFINE.POPUP_STATE = PopupList.PopupIndex.FBLOGINSUC;

        Switch.SetActive(true);
        this.GetComponent<PopupTween>().ShowPopup(() => TweenComp());

        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            Singleton<Lobby>.Instance.DecreaseViewCount(GameConstant.POPUP_FB_LOGIN_SUCCESS);
        }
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
        this.GetComponent<PopupTween>().ClosePopup(()=>TweenCompClose());
    }
    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
        // The blocker is lowered only when IsEmpty() is true after this popup's state has been
        // reset to POPUP_NONE.
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }
    }
}
