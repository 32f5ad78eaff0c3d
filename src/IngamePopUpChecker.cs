/*
 * Drives the in-game popup queue from OnUpdate: when no popup is on screen and POPUP_DEFINE still
 * holds entries, it takes the next id and opens the matching popup singleton, with network and
 * before-popup checks on the shop, invite and starter pack entries. In the same call it handles
 * the Escape key by closing whichever popup POPUP_DEFINE reports as displayed. The class keeps no
 * state of its own and relies on POPUP_DEFINE and GameGlobalData for everything it decides.
 */
using UnityEngine;

public class IngamePopUpChecker : MonoBehaviour, IController, IUpdateController
{
    /// <summary>
    /// The IController lifecycle hooks are left empty; all work happens in OnUpdate.
    /// </summary>
    public void Init()
    {
    }

    public void LevelStart()
    {
    }

    public void LevelFinish()
    {
    }

    /// <summary>
    /// At most one queued id is taken per call, and only when POPUP_DEFINE reports nothing
    /// displayed and the queue is not empty.
    /// </summary>
    public void OnUpdate()
    {
        if (!POPUP_DEFINE.IsDisplayed() && !POPUP_DEFINE.IsEmpty())
        {
            // An id that matches no branch below, or matches an empty one, opens no popup in this
            // call.
            int _name = POPUP_DEFINE.GetNextPopup();
            if (_name == POPUP_DEFINE.ITEM_SHOP_POPUP)
            {
                // Each branch opens one popup singleton; LevelInfoPopup is the only one given an
                // argument, the level now being played.
                PopupSingleton<ItemShopPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.LEVEL_INFO_POPUP)
            {
                PopupSingleton<LevelInfoPopup>.Instance.ShowPopup(GameGlobalData.NowPlayLevel);
            }
            else if (_name == POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP)
            {
                PopupSingleton<InGameLifeShopPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_MESSAGE_POPUP)
            {
                PopupSingleton<InGameMessagePopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_ASK_LIFE_POPUP)
            {
                PopupSingleton<InGameAskLifePopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.PACKAGE_COINSHOP_POPUP)
            {
                // Without network the coin shop entry opens the connection-lost popup instead.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    PopupSingleton<InGameConnectionLostPopup>.Instance.ShowPopup();
                }
                else
                {
                    // When before-popups exist, the first pass only pushes them and sets
                    // specialPkgWhere to COIN_STORE. The coin shop opens on a later
                    // PACKAGE_COINSHOP_POPUP entry that finds IsBeforePopupsPushed already set,
                    // and that pass resets the flag, so the next visit goes through the
                    // before-popups again.
                    if (GameGlobalData.showBeforeCoinshop.IsBeforePopupExist())
                    {
                        if (GameGlobalData.showBeforeCoinshop.IsBeforePopupsPushed == false)
                        {
                            GameGlobalData.showBeforeCoinshop.PushBeforePopups();

                            // 인게임에서 가는 패키지 Where 표시
                            GameGlobalData.specialPkgWhere = GameGlobalData.eSpecialPkgWhere.COIN_STORE;
                        }
                        else
                        {
                            GameGlobalData.showBeforeCoinshop.ResetPushBeforePopupFlag();
                            PopupSingleton<PackageCoinShop>.Instance.ShowPopup();
                        }
                    }
                    else
                    {
                        PopupSingleton<PackageCoinShop>.Instance.ShowPopup();
                    }
                }
            }
            else if (_name == POPUP_DEFINE.COIN_SHOP_AD_POPUP)
            {
                PopupSingleton<CoinShopADPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP)
            {
                PopupSingleton<InGameConnectionLostPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.LEVEL_FAIL_POPUP)
            {
                PopupSingleton<LevelFailPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.LEVEL_CLEAR_POPUP)
            {
                PopupSingleton<LevelClearPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_INVITE_POPUP)
            {
                // Offline, the invite popup is not shown: LevelInfoPopup is closed with Close2,
                // and LEVEL_INFO_POPUP then IN_GAME_CONNECTION_LOST_POPUP are added to
                // POPUP_DEFINE in that order.
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    PopupSingleton<LevelInfoPopup>.Instance.Close2();
                    POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
                    POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP);


                }
                else
                {
                    PopupSingleton<InGameInvitePopup>.Instance.ShowPopup();
                }
            }
            else if (_name == POPUP_DEFINE.CONTINUE_POPUP)
            {
                PopupSingleton<ContinuePopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_LIFEFULL_POPUP)
            {
                PopupSingleton<InGameLifeFullPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.IN_GAME_FREELIFE_POPUP)
            {
                PopupSingleton<InGameFreeLifePopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.GUESS_WHAT_POPUP)
            {

            }
            else if (_name == POPUP_DEFINE.INGAME_STARTERPACK_POPUP)
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    PopupSingleton<InGameConnectionLostPopup>.Instance.ShowPopup();
                }
                else
                {
                    // Online, the starter pack still opens only when GameUtils.IgnoreStartPack
                    // returns false; otherwise this id opens nothing.
                    if (GameUtils.IgnoreStartPack() == false)
                    {
                        PopupSingleton<InGameStarterPackPopup>.Instance.ShowPopup();
                    }
                }
            }
            else if (_name == POPUP_DEFINE.ADREWARD_SHOP_POPUP)
            {
                PopupSingleton<AdRewardPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.ADREWARD_EXHAUSTED_POPUP)
            {
                PopupSingleton<AdExhaustedPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.TREASUREBOX_LEVELINFO_POPUP)
            {
                PopupSingleton<TreasureBoxLevelInfoPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.TREASURE_BOX_REWARD_POPUP || POPUP_DEFINE.TREASURE_BOX_ALARM == _name || POPUP_DEFINE.TREASUER_BOX_ALARM == _name)
            {

            }
            else if (_name == POPUP_DEFINE.ASK_PUSH_POPUP)
            {
                PopupSingleton<AskPushPopup>.Instance.ShowPopup();


            }
            else if (_name == POPUP_DEFINE.INVITE_FRIENDS_POPUP)
            {
                PopupSingleton<InviteFriendsPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.SHARE_POPUP)
            {
                PopupSingleton<ShareRewardPopup>.Instance.ShowPopup();
            }
            else if (_name == POPUP_DEFINE.OPTIMOVE_TARGETING_POPUP)
            {
                PopupSingleton<OptimoveTargetingPopup>.Instance.ShowPopup();
            }

        }

        //KeyCode.Escape is Android back key code
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Back presses are ignored entirely while NetworkManager reports a request in
            // progress.
            if (Singleton<NetworkManager>.Instance.isNetWorking)
                return;

            // Only the popup reported as current is closed; ids without a close branch here, or
            // with an empty one, stay open.
            if (POPUP_DEFINE.IsDisplayed())
            {
                int _name = POPUP_DEFINE.GetNowPopupState();
                if (_name == POPUP_DEFINE.ITEM_SHOP_POPUP)
                {
                    PopupSingleton<ItemShopPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.LEVEL_INFO_POPUP)
                {
                    PopupSingleton<LevelInfoPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP)
                {
                    PopupSingleton<InGameLifeShopPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_MESSAGE_POPUP)
                {
                    PopupSingleton<InGameMessagePopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_ASK_LIFE_POPUP)
                {
                    PopupSingleton<InGameAskLifePopup>.Instance.Close();

                }
                else if (_name == POPUP_DEFINE.PACKAGE_COINSHOP_POPUP)
                {
                    PopupSingleton<PackageCoinShop>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.COIN_SHOP_AD_POPUP)
                {
                    PopupSingleton<CoinShopADPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_CONNECTION_LOST_POPUP)
                {
                    PopupSingleton<InGameConnectionLostPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.LEVEL_FAIL_POPUP)
                {
                    PopupSingleton<LevelFailPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.LEVEL_CLEAR_POPUP)
                {
                    PopupSingleton<LevelClearPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_INVITE_POPUP)
                {
                    PopupSingleton<InGameInvitePopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.CONTINUE_POPUP)
                {

                }
                else if (_name == POPUP_DEFINE.IN_GAME_LIFEFULL_POPUP)
                {
                    PopupSingleton<InGameLifeFullPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IN_GAME_FREELIFE_POPUP)
                {
                    PopupSingleton<InGameFreeLifePopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.GUESS_WHAT_POPUP)
                {

                }
                else if (_name == POPUP_DEFINE.INGAME_STARTERPACK_POPUP)
                {
                    PopupSingleton<InGameStarterPackPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.ADREWARD_SHOP_POPUP)
                {
                    PopupSingleton<AdRewardPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.ADREWARD_EXHAUSTED_POPUP)
                {
                    PopupSingleton<AdExhaustedPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.TREASURE_BOX_SELECT_POPUP)
                {

                }
                else if (_name == POPUP_DEFINE.TREASUREBOX_LEVELINFO_POPUP)
                {
                    PopupSingleton<TreasureBoxLevelInfoPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.TREASURE_BOX_REWARD_POPUP || _name == POPUP_DEFINE.TREASURE_BOX_ALARM)
                {

                }
                else if (_name == POPUP_DEFINE.TREASUER_BOX_CONNECTION_POPUP)
                {
                    PopupSingleton<TreasureConnectionPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.IAP_FAIL_POPUP)
                {
                    // IAPFailPopup and AskPushPopup are closed through OnClose rather than Close.
                    PopupSingleton<IAPFailPopup>.Instance.OnClose();
                }
                else if (_name == POPUP_DEFINE.ASK_PUSH_POPUP)
                {
                    PopupSingleton<AskPushPopup>.Instance.OnClose();
                }
                else if (_name == POPUP_DEFINE.INVITE_FRIENDS_POPUP)
                {
                    PopupSingleton<InviteFriendsPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.SHARE_POPUP)
                {
                    PopupSingleton<ShareRewardPopup>.Instance.Close();
                }
                else if (_name == POPUP_DEFINE.OPTIMOVE_TARGETING_POPUP)
                {
                    PopupSingleton<OptimoveTargetingPopup>.Instance.Close();
                }
            }
        }
    }
}
