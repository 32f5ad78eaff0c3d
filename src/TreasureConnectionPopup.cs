/*
 * Popup whose closing can depend on connectivity. ShowPopup records idx, turns on GameManager's
 * popup blocker, sets the state to TREASURECONNECTION, shows Switch and plays the open tween. When
 * the close tween completes, it hides Switch, resets the state and clears the blocker if no popups
 * remain.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TreasureConnectionPopup : PopupSingleton<TreasureConnectionPopup>
{
    public GameObject Switch;
    public GameObject Main;

    private bool isTween = false;
    private int idx = 0;

    private void InitPopup()
    {

    }

    public void ShowPopup(int _idx = 0)
    {
        // Ignored while a tween runs. isTween is then held true until TweenComp fires.
        if (isTween)
            return;
        idx = _idx;
        isTween = true;
        Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
        InitPopup();

        isTween = true;

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.STATE.TREASURECONNECTION;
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

        // With idx 1 the popup cannot close while offline; ShowPopup(1) runs again instead. Once
        // online, it closes the same way as any other idx.
        if (idx == 1)
        {
            if(Application.internetReachability == NetworkReachability.NotReachable)
            {
                ShowPopup(1);
                return;
            }
            else
            {
                if (Singleton<NetworkManager>.Instance.treasureResult != null)
                {
                    if (Singleton<NetworkManager>.Instance.treasureResult.rewardInfo.Count > 0)
                    {
                    }
                }
            }
        }

        isTween = true;
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.STATE.NONE;
        // The blocker is hidden only if POPUP_DEFINE reports no remaining popups after the state
        // reset.
        if (POPUP_DEFINE.IsEmpty())
            Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);

    }
}
