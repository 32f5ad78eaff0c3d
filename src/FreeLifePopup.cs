/*
 * Grants free-life time and then shows a popup. Each ShowPopup that passes the tween guard calls
 * InitPopup before the open tween. InitPopup adds time to LifeManager, records the grant with
 * NetworkManager and LocalDataManager, and sends an app event carrying the user's game level.
 * Closing works the same way as in the other popups: a guarded close tween, then the popup state
 * is cleared and the blocker lowered if nothing else is open.
 */
using Network.Api;
using UnityEngine;
using UnityEngine.UI;

public class FreeLifePopup : PopupSingleton<FreeLifePopup>
{
    [SerializeField]
    public GameObject Switch;
    [SerializeField]
    public GameObject Main;

    private bool isTween = false;

	protected FreeLifePopup()
    { }

    private void InitPopup()
    {
        // The grant is GameConstant.ONE_HOUR, or INFINITY_LIFE_DEV on a dev build.
        int inf = GameConstant.ONE_HOUR;
        if (Singleton<Version_TP>.Instance.isDevVersion == true) { inf = GameConstant.INFINITY_LIFE_DEV;}
    
        // When free-life mode is already on (isFreeLife == 1), the grant only extends
        // freeFeedTime. Otherwise the life tick is reinitialized first, then the flag is set, and
        // only then is the grant added.
        if (Singleton<LifeManager>.Instance.isFreeLife == 1)
        {
            Singleton<LifeManager>.Instance.freeFeedTime += inf;
        }
        else
        {
            Singleton<LifeManager>.Instance.InitLifeTick();
            Singleton<LifeManager>.Instance.isFreeLife = 1;
            Singleton<LifeManager>.Instance.freeFeedTime += inf;
        }
        


        Singleton<NetworkManager>.Instance.SetEarnFreeLifeForFirstZeroLife();
        Singleton<LocalDataManager>.Instance.SetFreeLifeUp(1);
        Singleton<FacebookManager>.Instance.SendAppEventFreeLife(0, 
            Singleton<NetworkManager>.Instance.userInfo.game_level.ToString(), "NULL");
    }

    public void ShowPopup()
    {
        // This guard returns before InitPopup, so a second tap during a running tween does not
        // grant time again.
        if (isTween)
            return;

        Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);

        InitPopup();

        isTween = true;

        POPUP_DEFINE.POPUP_STATE = PopupList.PopupIndex.FREELIFE;

        Switch.SetActive(true);
        this.GetComponent<PopupTween>().ShowPopup(() => TweenComp());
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
        this.GetComponent<PopupTween>().ClosePopup(() => TweenCompClose());
    }
    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
        if (POPUP_DEFINE.IsEmpty())
        {
            Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
        }

    }



}
