/*
 * Shows a welcome-back reward popup with a claim button. Claiming requests the reward from
 * NetworkManager and plays a coin effect toward the lobby coin counter. After closeDelay seconds
 * it adds the reward to the local coin total and closes. isTween stays true from the claim until
 * that delay ends, so Close and further claims do nothing in the meantime.
 */
using System;
using UnityEngine;
using UniRx;

public class MothersDayWelcomePopup : PopupSingleton<MothersDayWelcomePopup> {

    [SerializeField] private GameObject Switch;
    [SerializeField] private PopupTween tween;
    [SerializeField] private UIWelcomebackPopup ui;

    [SerializeField] private float closeDelay = 2.0f;

    private bool isTween;

    protected MothersDayWelcomePopup() {}

    public void ShowPopup() {
        if (isTween)
            return;

        POPUP_DEFINE.POPUP_STATE = 65;

        InitPopup();

        Switch.SetActive(true);
        GameUtils.ShowPopupBlocker(true);

        isTween = true;
        tween.ShowPopup(OnShowTweenCompleted);
    }


    private void InitPopup() {
        // Only the first click made while no tween runs is taken, and the subscription then ends.
        ui.BtnClaim.OnClickAsObservable()
            .Where(_ => !isTween)
            .First()
            .Subscribe(_ => OnClickClaim());
    }
    private void OnClickClaim()
    {
        if(isTween)
        {
            return;
        }
        isTween = true;

        // The server response is only logged; the local coin total is raised after the delay
        // whatever the server returns.
        Singleton<NetworkManager>.Instance.ReqSetWelcomebackReward()
            .Subscribe(a => {
                Debug.Log(a);
            });

        Singleton<GoodsEarnManager>.Instance.ShowEarnEffect(transform, Goods.Type.COIN, Singleton<NetworkManager>.Instance.welcomeback.reward_1_num, 1.0f,
            ui.RewardPosition, Singleton<Lobby>.Instance.CoinPos.position, 0.1f, Singleton<LocalDataManager>.Instance.@var.EarnAroundTime, Singleton<LocalDataManager>.Instance.@var.EarnMoveToTime);

        Observable.Timer(TimeSpan.FromSeconds(closeDelay))
        .Subscribe(_ =>
        {
            Singleton<NetworkManager>.Instance.userInfo.coin += Singleton<NetworkManager>.Instance.welcomeback.reward_1_num;

            // Cleared before Close, which returns early while isTween is set.
            isTween = false;
            Close();
        });
    }
    private void OnShowTweenCompleted()
    {
        isTween = false;
    }

    public void Close()
    {
        if (isTween)
            return;

        isTween = true;
        tween.ClosePopup(OnCloseTweenCompleted);
    }

    private void OnCloseTweenCompleted()
    {
        POPUP_DEFINE.POPUP_STATE = 0;

        isTween = false;
        Switch.SetActive(false);

        // The blocker is hidden only when POPUP_DEFINE holds no other popup.
        if(POPUP_DEFINE.IsEmpty())
            GameUtils.ShowPopupBlocker(false);
    }
}
