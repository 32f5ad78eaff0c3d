using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's selling screens: item shop, booster offer, coin shop, reward ads and gacha.</summary>
public class ShopTests
{
    /// <summary>A guest of this level and coins, signed in with the server stand-in and in the lobby.</summary>
    static Play InLobby(int level = 6, int coin = 500)
    {
        var play = new Play();
        play.Run(2f);
        bool authed = false, loaded = false;
        new ServerProxy().SendCheckAuth(ok => authed = ok);
        Until(play, () => authed);
        play.Server.State.game_level = level;
        play.Server.State.coin = coin;
        Singleton<NetworkManager>.Instance.SendGameInit(string.Empty, false, 0, ok => loaded = ok);
        Until(play, () => loaded);
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        POPUP_DEFINE.POPUP_STATE = 0;
        SceneManager.LoadSceneNow("Lobby");
        if (UnityEngine.Object.FindObjectOfType<Lobby>(true) == null)
            Wire.Make<Lobby>("Lobby");
        play.Run(1f);
        return play;
    }

    static void Until(Play play, Func<bool> done, float seconds = 10f)
    {
        for (float t = 0; t < seconds && !done(); t += 0.1f)
            play.Run(0.1f);
        Assert.True(done(), "timed out");
    }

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

    static UserInfo_Jons User => Singleton<NetworkManager>.Instance.userInfo;

    static int Count(int iid)
    {
        var item = User.myItemList.Find(x => x.iid == iid);
        return item == null ? 0 : item.item_cnt;
    }

    static bool Shown(Component popup) => popup.transform.Find("Switch").gameObject.activeSelf;

    [Fact]
    public void ItemShopBuysABoosterWithCoins()
    {
        using (var play = InLobby(6, 500))
        {
            PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = (int)Goods.Type.UFO;
            POPUP_DEFINE.Add((int)POPUP_DEFINE.ORDER.ITEM_SHOP);
            play.Run(1f);
            var shop = PopupSingleton<LobbyItemShopPopup>.Instance;
            Assert.True(Shown(shop));
            Assert.Equal("270", shop.Item2CoinText.text);
            int before = Count(6);
            Click("ItemShopBuy2");
            Until(play, () => !Shown(shop));
            Assert.Equal(230, User.coin);
            Assert.Equal(before + 5, Count(6));
            Assert.Equal(230, play.Server.State.coin);
        }
    }
}
