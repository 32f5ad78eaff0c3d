/*
 * Shows the coin reward for sharing and lets the player claim it once. ShowPopup tweens the popup
 * in, sets the POPUP_DEFINE state and brings the coin display forward, in the lobby or in game.
 * TweenCompClose undoes these steps. OnClickClaimButton asks NetworkManager for the reward. On
 * success it flies coins from the reward text to the coin display; on either outcome it closes the
 * popup. NetworkManager.receiveHWShareReward stops repeat claims.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShareRewardPopup : PopupSingleton<ShareRewardPopup>
{
    public GameObject Switch;
    public GameObject Main;
    /// <summary>
    /// 보상 코인 갯수 표시 Text Component.
    /// </summary>
    public Text textRewardCoinCount;

    bool isTween = false;

    protected ShareRewardPopup() { }

    private void Awake()
    {
        // The count is read once in Awake, so a later change to share_function_coin_reward is not
        // shown.
        textRewardCoinCount.text = GameGlobalData.share_function_coin_reward.ToString();
    }

    public new void ShowPopup()
    {
        if (isTween)
            return;

        GameUtils.ShowPopupBlocker(true);

        isTween = true;
        Switch.SetActive(true);
        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_TYPE.SHARE_REWARD_POPUP;
        GetComponent<PopupTween>().ShowPopup(TweenComp);

        // 코인 UI 활성화 및 우선순위 조정
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
            Lobby.Instance.SetTopUIDepth(0);
        else
            GameManager.Instance.CoinUI.SetActive(true);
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
        GetComponent<PopupTween>().ClosePopup(TweenCompClose);
    }

    public void TweenCompClose()
    {
        isTween = false;
        Switch.SetActive(false);

        POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_TYPE.NONE;

        if (POPUP_DEFINE.IsEmpty())
            GameUtils.ShowPopupBlocker(false);

        // 코인 UI 비활성 및 우선순위 초기화
        if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
        {
            // In the lobby the blocker is also switched off here, whatever the check above
            // decided, and the top UI depth goes back to 1.
            Lobby.Instance.PopupBlocker.SetActive(false);
            Lobby.Instance.SetTopUIDepth(1);
        }
        else
        {
            GameManager.Instance.CoinUI.SetActive(false);
        }
    }

    /// <summary>
    /// 보상 받기 버튼 터치 시 실행됩니다.
    /// </summary>
    public void OnClickClaimButton()
    {
        // 이미 클릭되어 보상 요청한 경우, return;
        if (Singleton<NetworkManager>.Instance.receiveHWShareReward > 0)
            return;

        Singleton<NetworkManager>.Instance.ShowLoadingAnimation(true, true);
        Singleton<NetworkManager>.Instance.ClaimShareReward(
            (ret) =>
            {
                // 보상 이펙트.
                int coinAmount = 1;

                // Each flying coin stands for 10 reward coins: a reward of 150 gives 15 coins in
                // the effect. Integer division drops the remainder, so a reward under 10 gives 0.
                coinAmount = GameGlobalData.share_function_coin_reward / 10;

                // The emission time is computed from the scaled coin count, not from the full
                // reward.
                float totalTime = GoodsEarnManager.Instance.GetTotalEmissionTime(coinAmount);

                if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
                {
                    GoodsEarnManager.Instance.ShowEarnEffect
                    (
                        Lobby.Instance.CoinPos,
                        Goods.Type.COIN,
                        coinAmount,
                        LocalDataManager.Instance.var.EarnCoinScaleLobby,
                        textRewardCoinCount.transform.position,
                        Lobby.Instance.CoinPos.position,
                        totalTime,
                        LocalDataManager.Instance.var.EarnAroundTime,
                        LocalDataManager.Instance.var.EarnMoveToTime
                    );
                }
                else
                {
                    GoodsEarnManager.Instance.ShowEarnEffect
                    (
                        GameManager.Instance.CoinPos,
                        Goods.Type.COIN,
                        coinAmount,
                        LocalDataManager.Instance.var.EarnCoinScaleInGame,
                        textRewardCoinCount.transform.position,
                        GameManager.Instance.CoinPos.position,
                        totalTime,
                        LocalDataManager.Instance.var.EarnAroundTime,
                        LocalDataManager.Instance.var.EarnMoveToTime
                    );
                }

                Debug.LogFormat("요청 성공 : {0}", ret);

                Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
                // 버튼을 한번만 클릭하도록 변수 세팅
                Singleton<NetworkManager>.Instance.receiveHWShareReward = 1;
                //보상 팝업 비활성.
                Invoke("Close", 2.0f);
            },
            (ret) =>
            {
                Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
                //보상 팝업 비활성.
                Close();
                Debug.LogFormat("요청 실패 : {0}", ret);
            }
            );
    }
}
