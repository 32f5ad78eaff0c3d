using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's selling screens: item shop, booster offer, coin shop, reward ads and gacha.</summary>
public class ShopTests
{
    /// <summary>A guest of this level and coins, signed in with the server stand-in and in the lobby.</summary>
    static Play InLobby(int level = 6, int coin = 500, Action<GameServerStandIn.PlayerState> player = null)
    {
        var play = new Play();
        play.Run(2f);
        Singleton<AdManager>.Instance.InitAdMobMediation(); // as the title screen does
        bool authed = false, loaded = false;
        new ServerProxy().SendCheckAuth(ok => authed = ok);
        Until(play, () => authed);
        // These edits must land before SendGameInit; the client's user info is filled from the
        // game init reply, so edits made afterwards would reach only the server side.
        play.Server.State.game_level = level;
        play.Server.State.coin = coin;
        play.Server.State.notices_read.Add(1);   // the welcome notice is read: no entry popup before the shop's
        // The optional hook runs after the defaults, so a test can override them or set more
        // fields, for example moving reg_time back.
        player?.Invoke(play.Server.State);
        Singleton<NetworkManager>.Instance.SendGameInit(string.Empty, false, 0, ok => loaded = ok);
        Until(play, () => loaded);
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        POPUP_DEFINE.POPUP_STATE = 0;
        SceneManager.LoadSceneNow("Lobby");
        // The search includes inactive objects. A Lobby is made only when the loaded scene brings
        // none, so lobby code that looks one up still finds it.
        if (UnityEngine.Object.FindObjectOfType<Lobby>(true) == null)
            Wire.Make<Lobby>("Lobby");
        play.Run(1f);
        return play;
    }

    /// <summary>
    /// Steps the engine 0.1 seconds at a time, for at most the given engine time: 10 seconds by
    /// default, or 100 steps. The last assert checks again, so a condition that turns true on the
    /// final step still passes; anything else fails as "timed out".
    /// </summary>
    static void Until(Play play, Func<bool> done, float seconds = 10f)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f)
            play.Run(0.1f);
        Assert.True(done(), "timed out");
    }

    /// <summary>
    /// Presses the first button with exactly this name that is active in the hierarchy. If there is
    /// none, the test fails instead of going on without the click.
    /// </summary>
    static void Click(string name)
    {
        foreach (Button b in UnityEngine.Object.FindObjectsOfType<Button>(false))
        {
            if (b.name == name && b.gameObject.activeInHierarchy)
            {
                b.Press();
                return;
            }
        }
        Assert.Fail("no active button " + name);
    }

    /// <summary>
    /// The client's copy of the player as the last server reply set it; tests compare it with
    /// play.Server.State to see that both sides agree.
    /// </summary>
    static UserInfo_Jons User => Singleton<NetworkManager>.Instance.userInfo;

    /// <summary>
    /// Returns 0 when the player has no row for the item id, for example after the rows were
    /// removed.
    /// </summary>
    static int Count(int iid)
    {
        var item = User.myItemList.Find(x => x.iid == iid);
        return item == null ? 0 : item.item_cnt;
    }

    /// <summary>
    /// A popup counts as shown when its child named "Switch" is active; a popup without that child
    /// throws here.
    /// </summary>
    static bool Shown(Component popup) => popup.transform.Find("Switch").gameObject.activeSelf;

    [Fact]
    public void ItemShopBuysABoosterWithCoins()
    {
        using (var play = InLobby(6, 500))
        {
            // The shop shows the item chosen here, so it is set before the popup is queued.
            PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = (int)Goods.Type.UFO;
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
            play.Run(1f);
            var shop = PopupSingleton<LobbyItemShopPopup>.Instance;
            Assert.True(Shown(shop));
            Assert.Equal("270", shop.Item2CoinText.text);
            int before = Count(6);
            Click("BuyItem2");
            Until(play, () => !Shown(shop));
            Assert.Equal(230, User.coin);
            Assert.Equal(before + 5, Count(6));
            Assert.Equal(230, play.Server.State.coin);
        }
    }

    [Fact]
    public void ItemShopShortOfCoinsGoesToTheCoinShopAfterTheStarterPack()
    {
        using (var play = InLobby(6, 20))
        {
            PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = (int)Goods.Type.MOVE_3;
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
            play.Run(1f);
            // With 20 coins the item can't be paid for. The starter pack popup comes first,
            // closing it opens the coin shop, and the coins stay at 20.
            Click("BuyItem1");
            play.Run(1.5f);
            Assert.True(Shown(PopupSingleton<StarterPackPopup>.Instance));
            Click("Close");
            play.Run(1.5f);
            Assert.True(Shown(PopupSingleton<PackageCoinShop>.Instance));
            Assert.Equal(20, User.coin);
        }
    }

    [Fact]
    public void RecommendedBoosterIsBoughtAndMarkedForUse()
    {
        using (var play = InLobby(6, 500))
        {
            // Takes away items 6, 7 and 8 and clears all three use flags, so the final assert can
            // only pass if the purchase set one of them.
            User.myItemList.RemoveAll(x => x.iid == 6 || x.iid == 7 || x.iid == 8);
            GameGlobalData.is_use_move_item = GameGlobalData.is_use_ufo_item = GameGlobalData.is_use_turtle_item = false;
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.COIN_RECOMMEND);
            play.Run(1.5f);
            var rec = PopupSingleton<LobbyItemRecommedPopup>.Instance;
            Assert.True(Shown(rec));
            // The price is read from the popup's own text, so the expected coin balance follows
            // whatever the recommendation costs.
            int price = int.Parse(rec.coinText.text);
            Click("ItemBuyButton");
            Until(play, () => !Shown(rec));
            Assert.Equal(500 - price, User.coin);
            Assert.True(GameGlobalData.is_use_move_item || GameGlobalData.is_use_ufo_item || GameGlobalData.is_use_turtle_item);
        }
    }

    /// <summary>
    /// Rows of one kind (coin offers, packages or buttons) under the coin shop's content.
    /// </summary>
    static T[] Rows<T>() where T : Component => PopupSingleton<PackageCoinShop>.Instance.Content.GetComponentsInChildren<T>();

    [Fact]
    public void CoinPurchaseIsRefusedUnpaidAndPaysOnlyWhenTheStorePays()
    {
        using (var play = InLobby(6, 100))
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
            play.Run(1f);
            CoinItem first = Rows<CoinItem>()[0];
            Assert.Equal("60", first.txtCoin.text);
            Assert.Equal("$0.99", first.txtPrice.text);
            Assert.Equal("$1.99", Rows<PackageItem>()[0].txtPrice.text);   // the starter pack, as the catalog sells it
            first.btnBuy.Press();
            play.Run(1f);
            Assert.True(Shown(PopupSingleton<IAPFailPopup>.Instance));
            Assert.Equal(100, User.coin);
            Assert.Equal(100, play.Server.State.coin);
            Click("OnClose");
            play.Run(1f);

            // Arms the store so it pays the next purchase only. The second press then adds the
            // first row's 60 coins (100 + 60 = 160) and counts one payment.
            UnityEngine.Purchasing.StandardPurchasingModule.PayNextPurchaseForTest();
            first.btnBuy.Press();
            Until(play, () => User.coin == 160);
            Assert.Equal(1, User.pay_count);
        }
    }

    [Fact]
    public void MoreButtonShowsEveryPackageAndAPackagePurchaseGivesItsItems()
    {
        using (var play = InLobby(6, 100))
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
            play.Run(1f);
            // Two packages show at first. After the More button there are five packages, and still
            // six coin rows.
            Assert.Equal(2, Rows<PackageItem>().Length);
            Array.Find(Rows<Button>(), b => b.name.StartsWith("MoreButton")).Press();
            play.Run(0.5f);
            PackageItem[] packages = Rows<PackageItem>();
            Assert.Equal(5, packages.Length);
            Assert.Equal(6, Rows<CoinItem>().Length);
            int punch = Count(2);
            UnityEngine.Purchasing.StandardPurchasingModule.PayNextPurchaseForTest();
            // The fifth package takes the balance from 100 to 400, a gain of 300 coins, and adds
            // one of item 2.
            packages[4].btnBuy.Press(); // pid 12
            Until(play, () => User.coin == 400);
            Assert.Equal(punch + 1, Count(2));
        }
    }

    [Fact]
    public void FreePackageNeedsNoPayment()
    {
        using (var play = InLobby(6, 100))
        {
            bool done = false;
            // Package 20 goes through the free path with no store purchase: the balance goes from
            // 100 to 200 and pay_count stays 0.
            Singleton<NetworkManager>.Instance.SendBuyFreePackage(20, () => done = true, () => { });
            Until(play, () => done);
            Assert.Equal(200, User.coin);
            Assert.Equal(0, User.pay_count);
        }
    }

    [Fact]
    public void ClosingTheCoinShopOffersTheCoinAdPastTheServersUnlock()
    {
        // reg_time moves back two days (2 × 86400 seconds), so the player passes both of the coin
        // ad's conditions at level 6.
        using (var play = InLobby(6, 100, p => p.reg_time -= 2 * 86400)) // the ad list's coin ad: level > 5, registered > 0 days
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
            play.Run(1f);
            Click("Close");
            play.Run(1.5f);
            Assert.True(Shown(PopupSingleton<CoinShopADPopup>.Instance));
            Click("OnShowAdButtonClick");
            Until(play, () => Shown(PopupSingleton<AdRewardPopup>.Instance));
            Assert.Equal(130, play.Server.State.coin); // the server's ad_coin_reward
            play.Run(4f);
            Assert.Equal(130, User.coin);
            // A second ad whose report fails brings the reward popup back without its coins again.
            Application.internetReachability = NetworkReachability.NotReachable;
            Click("ShowAdRe");
            play.Run(2f);
            Click("Close");   // the connection-lost popup
            play.Run(4f);
            Assert.True(Shown(PopupSingleton<AdRewardPopup>.Instance));
            Assert.Equal(130, User.coin);
        }
    }

    [Fact]
    public void CoinAdCreditsCoinsAndUsesOneOfTheDaysAds()
    {
        using (var play = InLobby(6, 100))
        {
            // Taken before the ad, so watching one ad can be checked to take exactly one from the
            // day's count.
            int left = Singleton<NetworkManager>.Instance.ad_coin_available_cnt;
            POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_AD_POPUP);
            play.Run(1f);
            Click("OnShowAdButtonClick");
            Until(play, () => Shown(PopupSingleton<AdRewardPopup>.Instance));
            play.Run(4f);
            Assert.Equal(100 + GameGlobalData.ad_coin_reward, User.coin);
            Assert.Equal(left - 1, Singleton<NetworkManager>.Instance.ad_coin_available_cnt);
            Assert.Equal(100 + GameGlobalData.ad_coin_reward, play.Server.State.coin);
            Assert.True(play.Server.State.ad_log >= 2); // action_ad: impression and start
        }
    }

    [Fact]
    public void NoAdToShowOpensAdExhausted()
    {
        using (var play = InLobby(6, 100))
        {
            // The next request gets no fill. The request runs before the popup opens, so the
            // button finds no ad and opens the exhausted popup with no coins paid.
            GoogleMobileAds.Api.RewardBasedVideoAd.NoFillForTest();
            Singleton<AdManager>.Instance.RequestRewardBasedVideo();
            play.Run(0.5f);
            POPUP_DEFINE.Add(POPUP_DEFINE.COIN_SHOP_AD_POPUP);
            play.Run(1f);
            Click("OnShowAdButtonClick");
            play.Run(1.5f);
            Assert.True(Shown(PopupSingleton<AdExhaustedPopup>.Instance));
            Assert.False(Shown(PopupSingleton<AdRewardPopup>.Instance));
            Assert.Equal(100, User.coin);
        }
    }

    [Fact]
    public void FreeAndCoinGachaDrawsGiveTheirRewards()
    {
        using (var play = InLobby(6, 500))
        {
            // The gacha popup needs the server's reward list, so the test waits for it before
            // queueing popup 71.
            Until(play, () => Singleton<NetworkManager>.Instance.gachaRewardItemList != null);
            POPUP_DEFINE.Add(71);
            play.Run(1f);
            var gacha = PopupSingleton<GachaPopup>.Instance;
            Assert.True(gacha.InfoObject.activeSelf); // a first visit starts with the tutorial
            Click("CloseInfo");
            Click("OnClickCoinGachaInfo");
            Assert.True(Shown(PopupSingleton<GachaInfoPopup>.Instance));
            Click("OnCloseClick");
            play.Run(0.5f);
            Assert.False(Shown(PopupSingleton<GachaInfoPopup>.Instance));
            Click("OnClickFreeButton");
            // A free draw gives one reward and restarts the free timer, so the remaining time must
            // be above zero.
            Until(play, () => gacha.RewradObject.activeSelf);
            var won = Singleton<NetworkManager>.Instance.myGachaRewardList;
            Assert.Single(won);
            int remain = Singleton<NetworkManager>.Instance.freeGachaRemaintime;
            Assert.True(remain > 0);
            play.Run(4f);
            Click("ClickCapculeBall3");
            play.Run(1f);
            Assert.True(gacha.RewardResultObject.activeSelf);
            Assert.True(Singleton<NetworkManager>.Instance.freeGachaRemaintime < remain); // the free timer runs down
            Click("CloseRewardObject");
            play.Run(1f);

            int coins = User.coin;
            Click("OnClickCoinButton");
            Until(play, () => User.coin < coins);
            Assert.Equal(3, Singleton<NetworkManager>.Instance.myGachaRewardList.Count);
            play.Run(4f);
            for (int i = 0; i < 3; i++)
                Click("ClickCapculeBall" + i);
            play.Run(1f);
            Assert.True(gacha.RewardResultObject.activeSelf);
            Assert.Equal(play.Server.State.coin, User.coin);
            foreach (var item in User.myItemList)
                Assert.Equal(play.Server.State.items[item.iid], item.item_cnt);
        }
    }

    [Fact]
    public void EveryFifthCoinDrawIsFree()
    {
        // Starts at 5 paid draws, draw sequence 9 and the free draw an hour away. The coin draw
        // then counts as the sixth paid draw, yet the balance stays at 500 or more.
        using (var play = InLobby(6, 500, p => { p.gacha_paid = 5; p.gacha_seq = 9; p.gacha_free_at = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 3600; }))
        {
            Until(play, () => Singleton<NetworkManager>.Instance.gachaRewardItemList != null);
            POPUP_DEFINE.Add(71);
            play.Run(1f);
            var gacha = PopupSingleton<GachaPopup>.Instance;
            // The free button stays hidden while its timer runs.
            Assert.False(gacha.FreeButtonObject.activeSelf); // the free draw waits for its timer
            Assert.False(gacha.MainCoinButtonObject.activeSelf);
            Click("OnClickCoinButton");
            Until(play, () => gacha.RewradObject.activeSelf);
            Assert.Equal(3, Singleton<NetworkManager>.Instance.myGachaRewardList.Count);
            Assert.Equal(6, play.Server.State.gacha_paid);
            Assert.Equal(play.Server.State.coin, User.coin);
            Assert.True(User.coin >= 500);
        }
    }
}
