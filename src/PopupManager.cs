/*
 * Closes at most one lobby popup, chosen by the given state number; in any other scene, or for a
 * number with no case, the call does nothing. The ids come from several enums and constant classes
 * that name the same values, e.g. POPUP.LIFE_FULL and POPUP_DEFINE.IN_GAME_LIFEFULL_POPUP are both
 * 27.
 */
using UnityEngine;

/// <summary>Closes the lobby popup whose state number is given (back key, Facebook login).</summary>
public class PopupManager : Singleton<PopupManager>
{
    protected PopupManager() { }

    public void ClosePopup(int state)
    {
        if (GameGlobalData.CURRENT_SCENE != GameGlobalData.LOBBY_SCENE) return;
        // C# rejects two case labels with the same value, so a new case using an alias such as
        // POPUP_DEFINE.COIN_SHOP_POPUP (3, like PACKAGE_COINSHOP_POPUP) will not compile.
        switch (state)
        {
            case POPUP_DEFINE.LEVEL_INFO_POPUP: PopupSingleton<LevelInfoPopup>.Instance.Close(); break;
            case POPUP_DEFINE.PACKAGE_COINSHOP_POPUP: PopupSingleton<PackageCoinShop>.Instance.Close(); break;
            case (int)POPUP.LIFE_SHOP: PopupSingleton<LifeShopPopup>.Instance.Close(); break;
            case (int)POPUP.MESSAGE_SHOP: PopupSingleton<MessagePopup>.Instance.Close(); break;
            case 11: PopupSingleton<OptionPopup>.Instance.Close(); break;
            // RankingPopup.RANKING_POPUP is 12; its OnClose simply calls Close.
            case RankingPopup.RANKING_POPUP: PopupSingleton<RankingPopup>.Instance.OnClose(); break;
            case 65: PopupSingleton<MothersDayWelcomePopup>.Instance.Close(); break;
            case 68: PopupSingleton<NoticePopup>.Instance.Close(); break;
            case 71: PopupSingleton<GachaPopup>.Instance.Close(); break;
            // ORDER.ITEM_SHOP is 9 and ORDER.COIN_RECOMMEND is 42, cast to int to match the
            // switch.
            case (int)POPUP_DEFINE.ORDER.ITEM_SHOP: PopupSingleton<LobbyItemShopPopup>.Instance.Close(); break;
            case (int)POPUP_DEFINE.ORDER.COIN_RECOMMEND: PopupSingleton<LobbyItemRecommedPopup>.Instance.Close(); break;
            case (int)POPUP.LIFE_FULL: PopupSingleton<LifeFullPopup>.Instance.Close(); break;
            case PopupList.PopupIndex.FREELIFE: PopupSingleton<FreeLifePopup>.Instance.Close(); break;
            case PopupList.PopupIndex.FBLOGINSUC: PopupSingleton<FBLoginSuccessPopup>.Instance.Close(); break;
            case POPUP_DEFINE.ASK_LIFE_POPUP: PopupSingleton<AskLifePopup>.Instance.Close(); break;
            case POPUP_DEFINE.AD_REWARD_POPUP: PopupSingleton<AdRewardPopup>.Instance.Close(); break;
            case POPUP_DEFINE.AD_EXHAUSTED_POPUP: PopupSingleton<AdExhaustedPopup>.Instance.Close(); break;
            case POPUP_DEFINE.QUIT_POPUP: PopupSingleton<QuitPopup>.Instance.Close(); break;
            case POPUP_DEFINE.POPUP_PLAY_REVIEW: PopupSingleton<ReviewPopup>.Instance.OnCloseClick(); break;
            case POPUP_DEFINE.POPUP_SORRY: PopupSingleton<ReviewSorryPopup>.Instance.OnCloseClick(); break;
            case (int)POPUP_NUMBER.CONTEST: PopupSingleton<TrophyContestPopup>.Instance.OnClose(); break;
            // State 47 is handled by the MiniMap singleton rather than a PopupSingleton.
            case 47: Singleton<MiniMap>.Instance.OnCloseButtonClick(); break;
        }
    }
}
