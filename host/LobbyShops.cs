/*
 * Adds the lobby's shop, ad and gacha popups to the same Canvas that LobbyScene made. It first
 * makes sure the spawn pools and prefabs these popups use exist, gives ImageManager placeholder
 * sprite arrays and creates the InAppManager singleton. Each popup is made with Wire.Make and
 * passed through Popup, which adds a PopupTween and moves the content under its Switch, leaving a
 * child named blocker at the root. Buttons are then attached with Wire.Button. The gacha popup is
 * also rearranged with Nest into the nested layout its fields describe, and it gets its arrays of
 * child images.
 */
using PathologicalGames;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Part of the "Lobby" scene: its Shops popups' objects (item shop, booster offer, coin shop, ads, gacha).</summary>
public static class LobbyShops
{
    public static void Build()
    {
        // GameObject.Find returns the active "Canvas" made by LobbyScene.Build; when none is
        // found, a plain object of that name is created instead.
        Transform root = Shared("Canvas");
        // The pools and sprite arrays are set up before any popup is made.
        Pools();
        Images();
        // The store lists its products before a shop opens (in the game InAppManager starts with the first scene).
        _ = Singleton<InAppManager>.Instance;

        // The lambda tells Popup which field holds this popup's switch object.
        var shop = Popup(Wire.Make<LobbyItemShopPopup>("LobbyItemShopPopup", root), shop0 => shop0.Switch);
        shop.ItemImage = new Sprite[0];
        // Three fromPosition children (fromPosition0..2) become the item shop's start points.
        shop.fromPositions = Wire.Children<Transform>(shop.transform, "fromPosition", 3).ToArray();
        // Buttons 1 to 3 pass their item number to BuyItem.
        Wire.Button(shop.Switch, "BuyItem1", () => shop.BuyItem(1));
        Wire.Button(shop.Switch, "BuyItem2", () => shop.BuyItem(2));
        Wire.Button(shop.Switch, "BuyItem3", () => shop.BuyItem(3));
        Wire.Button(shop.Switch, "Close", shop.Close);

        var rec = Popup(Wire.Make<LobbyItemRecommedPopup>("LobbyItemRecommedPopup", root), r => r.Switch);
        // The three blank sprites are stored in the order move3, UFO, turtle.
        rec.itemImage = new[] { Sprite.Blank("item_move3"), Sprite.Blank("item_ufo"), Sprite.Blank("item_turtle") };
        rec.fromPositions = Wire.Children<Transform>(rec.transform, "fromPosition", 1).ToArray();
        Wire.Button(rec.UseButtonObj, "ItemUseButton", rec.ItemUseButton);
        Wire.Button(rec.BuyButtonObj, "ItemBuyButton", rec.ItemBuyButton);
        Wire.Button(rec.Switch, "Close", rec.Close);

        var coinShop = Popup(Wire.Make<PackageCoinShop>("PackageCoinShop", root), c => c.Switch);
        // The coin shop's Content object gets a RectTransform.
        coinShop.Content.AddComponent<RectTransform>();
        // The row prefabs are made here and stored in the coin shop's prefab fields.
        coinShop.PrefabItemsPackageItem = Row<PackageItem>("PackageItem");
        coinShop.PrefabItemsCoinItem = Row<CoinItem>("CoinItem");
        coinShop.PrefabItemsMoreButton = EngineLoop.Prefab(() =>
        {
            var more = new GameObject("MoreButton");
            more.AddComponent<RectTransform>();
            more.AddComponent<Button>();
            return more;
        });
        Wire.Button(coinShop.Switch, "Close", coinShop.Close);

        var starter = Popup(Wire.Make<StarterPackPopup>("StarterPackPopup", root), s => s.Switch);
        Wire.Button(starter.Switch, "OnClickBuy", starter.OnClickBuy);
        Wire.Button(starter.Switch, "Close", starter.Close);

        var iapFail = Popup(Wire.Make<IAPFailPopup>("IAPFailPopup", root), p => p.Switch);
        Wire.Button(iapFail.Switch, "OnClose", iapFail.OnClose);

        var coinAd = Popup(Wire.Make<CoinShopADPopup>("CoinShopADPopup", root), p => p.Switch);
        Wire.Button(coinAd.Switch, "OnShowAdButtonClick", coinAd.OnShowAdButtonClick);
        Wire.Button(coinAd.Switch, "Close", coinAd.Close);

        var adReward = Popup(Wire.Make<AdRewardPopup>("AdRewardPopup", root), p => p.Switch);
        // Three string fields on the ad reward popup are set by name to its reward description
        // keys.
        Wire.Set(adReward, "strID_Reward_Item", "Popup_Description_AD_Reward_Item");
        Wire.Set(adReward, "strID_Reward_Heart", "Popup_Description_AD_Reward_Heart");
        Wire.Set(adReward, "strID_Reward_Coin", "Popup_Description_AD_Reward_Coin");
        // The ShowAdRe button goes under ReShowObj, not under the switch, so it shows and hides
        // with that object.
        Wire.Button(adReward.ReShowObj, "ShowAdRe", adReward.ShowAdRe);
        Wire.Button(adReward.Switch, "Close", adReward.Close);

        var adExhausted = Popup(Wire.Make<AdExhaustedPopup>("AdExhaustedPopup", root), p => p.Switch);
        Wire.Button(adExhausted.Switch, "Close", adExhausted.Close);

        // After Popup, all the gacha content sits under its switch. The Nest calls then build the
        // inner hierarchy, and hiding a parent later hides all its nested parts.
        var gacha = Popup(Wire.Make<GachaPopup>("GachaPopup", root), g => g.Switch);
        // The popup's parts as the scene nests them: the machines under Main, the draw's capsules and results under RewradObject.
        Nest(gacha.Main, gacha.CoinText, gacha.FreeButtonObject, gacha.FreeTimeObject, gacha.MainCoinButtonObject, gacha.MainFreeButtonObject,
            gacha.MainCoustumeButtonObject, gacha.MainSaleButtonObject, gacha.TutorialObject);
        Nest(gacha.FreeTimeObject, gacha.FreeTimeText);
        Nest(gacha.MainSaleButtonObject, gacha.MainoriginCoinText, gacha.MainSalecoinText, gacha.MainsaleRateText);
        Nest(gacha.RewradObject, gacha.BlueRewardAniObject, gacha.GoldRewardAniObject, gacha.RewardResultObject, gacha.OneRewardObject,
            gacha.ThreeRewardObject, gacha.TouchTextObject, gacha.TutorialObject_1, gacha.TutorialObject_2, gacha.TutorialCostumeObject);
        Nest(gacha.BlueRewardAniObject, gacha.NormalOpenAniBallUpImage, gacha.NormalOpenAniBallDownImage);
        Nest(gacha.OneRewardObject, gacha.NormalIdleBallObject);
        Nest(gacha.NormalIdleBallObject, gacha.NormalIdleBallUpImage, gacha.NormalIdleBallDownImage);
        Nest(gacha.RewardResultObject, gacha.goBtnJotceCloset, gacha.goBtnPlay, gacha.goBtnPremium, gacha.ResultCostumeButtonObject,
            gacha.FreeResultButtonObject, gacha.NormalResultButtonObject, gacha.ExplaneCoinText);
        Nest(gacha.NormalResultButtonObject, gacha.coinText, gacha.saleCoinObject);
        Nest(gacha.saleCoinObject, gacha.originCoinText, gacha.saleRateText);
        // Hiding RewradObject also hides the capsule animations, the result buttons and the
        // tutorials nested under it above.
        gacha.RewradObject.SetActive(false);
        gacha.InfoObject.SetActive(false);
        // Eight free item images and eight coin item images are made under Main.
        gacha.freeItemImage = Wire.Children<Image>(gacha.Main.transform, "freeItemImage", 8).ToArray();
        gacha.coinItemImage = Wire.Children<Image>(gacha.Main.transform, "coinItemImage", 8).ToArray();
        gacha.GoldOpenAniBallUpImage = Wire.Children<Image>(gacha.GoldRewardAniObject.transform, "GoldOpenAniBallUpImage", 3).ToArray();
        gacha.GoldOpenAniBallDownImage = Wire.Children<Image>(gacha.GoldRewardAniObject.transform, "GoldOpenAniBallDownImage", 3).ToArray();
        // Three gold capsule objects (GoldIdleBallObject0..2) are made under ThreeRewardObject;
        // the loop below fills their image arrays.
        gacha.GoldIdleBallObject = Wire.Children<GameObject>(gacha.ThreeRewardObject.transform, "GoldIdleBallObject", 3).ToArray();
        gacha.GoldIdleBallUpImage = new Image[3];
        gacha.GoldIdleBallDownImage = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            // A copy of the index, so each capsule's lambda passes its own number from 0 to 2.
            int idx = i;
            // The child names include the capsule's index: capsule 2, for example, gets
            // GoldIdleBallUpImage2 and GoldIdleBallDownImage2.
            gacha.GoldIdleBallUpImage[i] = (Image)Wire.Child(gacha.GoldIdleBallObject[i].transform, "GoldIdleBallUpImage" + i, typeof(Image));
            gacha.GoldIdleBallDownImage[i] = (Image)Wire.Child(gacha.GoldIdleBallObject[i].transform, "GoldIdleBallDownImage" + i, typeof(Image));
            // A capsule is tapped on itself; it hides once opened.
            Wire.Button(gacha.GoldIdleBallObject[i], "ClickCapculeBall" + idx, () => gacha.ClickCapculeBall(idx));
        }
        // The single normal capsule uses number 3, after the three gold capsules 0..2.
        Wire.Button(gacha.NormalIdleBallObject, "ClickCapculeBall3", () => gacha.ClickCapculeBall(3));
        gacha.CostumeButtonFX = Wire.Children<GameObject>(gacha.Main.transform, "CostumeButtonFX", 2).ToArray();
        foreach (GameObject main in new[] { gacha.MainCoinButtonObject, gacha.MainSaleButtonObject, gacha.MainFreeButtonObject })
            main.AddComponent<Animator>();
        Wire.Button(gacha.FreeButtonObject, "OnClickFreeButton", gacha.OnClickFreeButton);
        Wire.Button(gacha.MainCoinButtonObject, "OnClickCoinButton", gacha.OnClickCoinButton);
        // The sale button and the free main button both call OnClickCoinButton, like the coin
        // button.
        Wire.Button(gacha.MainSaleButtonObject, "OnClickCoinButton", gacha.OnClickCoinButton);
        Wire.Button(gacha.MainFreeButtonObject, "OnClickCoinButton", gacha.OnClickCoinButton);
        Wire.Button(gacha.Main, "OnClickClosetButton", gacha.OnClickClosetButton);
        Wire.Button(gacha.Main, "OnClickInfoButton", gacha.OnClickInfoButton);
        Wire.Button(gacha.Main, "OnClickFreeGachaInfo", gacha.OnClickFreeGachaInfo);
        Wire.Button(gacha.Main, "OnClickCoinGachaInfo", gacha.OnClickCoinGachaInfo);
        Wire.Button(gacha.InfoObject, "CloseInfo", gacha.CloseInfo);
        Wire.Button(gacha.RewardResultObject, "CloseRewardObject", gacha.CloseRewardObject);
        Wire.Button(gacha.goBtnPlay, "PlayGame", gacha.PlayGame);
        // GachaMoreBuntton receives 0 from the normal result button and 1 from the free result
        // button.
        Wire.Button(gacha.NormalResultButtonObject, "GachaMoreBuntton0", () => gacha.GachaMoreBuntton(0));
        Wire.Button(gacha.FreeResultButtonObject, "GachaMoreBuntton1", () => gacha.GachaMoreBuntton(1));

        // The info popup is not passed through Popup. Its "Switch" child is looked up by name, its
        // other children are moved under it, its blocker is hidden and its tween field is set by
        // hand.
        var gachaInfo = Wire.Make<GachaInfoPopup>("GachaInfoPopup", root);
        Under(gachaInfo.transform, gachaInfo.transform.Find("Switch").gameObject, "blocker");
        Hide(gachaInfo, "blocker");
        Wire.Set(gachaInfo, "tween", gachaInfo.gameObject.AddComponent<PopupTween>());
        Wire.Button(gachaInfo.transform.Find("Switch").gameObject, "OnCloseClick", gachaInfo.OnCloseClick);
    }

    /// <summary>The scene's object named name (made by another part of the scene, or here).</summary>
    static Transform Shared(string name)
    {
        GameObject go = GameObject.Find(name);
        return go != null ? go.transform : new GameObject(name).transform;
    }

    /// <summary>The spawn pools these popups use, made (or given the missing prefabs) when the scene has none.</summary>
    static void Pools()
    {
        Pool("NetWorkPool");
        SpawnPool goods = Pool(GameConstant.POOL_GOODS);
        foreach (string fx in new[] { "FX_CoinPackage1", "FX_CoinPackage2", "FX_CoinPackage3", "FX_CoinPackage4", "FX_CoinPackage5" })
            Prefab(goods, fx, null);
        foreach (string g in new[] { GameConstant.PREFAB_GOODS, GameConstant.GOODS_PREFAB_COIN, GameConstant.GOODS_PREFAB_HEART, GameConstant.GOODS_PREFAB_MEDAL })
            Prefab(goods, g, typeof(Goods));
        Prefab(goods, GameConstant.GOODS_PREFAB_ACQUIRE, null);
        Prefab(goods, GameConstant.GOODS_PREFAB_ACQUIRE_S, null);
        SpawnPool stage = Pool("PoolManager_Stage");
        Prefab(stage, "FX_GachaBallCardIdle", typeof(GachaBallCard));
        Prefab(stage, "FX_GachaBallOpen", typeof(GachaBallItem));
    }

    /// <summary>The sprite lists of ImageManager these popups read (the manager is found, or made here), blank placeholders.</summary>
    public static void Images()
    {
        // FindObjectOfType with true also finds an inactive manager; only when none is found is
        // the singleton instance used.
        ImageManager images = Object.FindObjectOfType<ImageManager>(true) ?? Singleton<ImageManager>.Instance;
        images.earnItemImage = Blanks(images.earnItemImage, "earnItem", 16);
        images.TreasureRewardIconImage = Blanks(images.TreasureRewardIconImage, "TreasureRewardIcon", 16);
        images.GachaBallUpImage = Blanks(images.GachaBallUpImage, "GachaBallUp", 3);
        images.GachaBallDownImage = Blanks(images.GachaBallDownImage, "GachaBallDown", 3);
    }

    /// <summary>
    /// An array with at least count entries is kept as it is. Any other array is replaced, not
    /// extended: 20 earnItem sprites are kept, while 10 are replaced by 16 blanks,
    /// earnItem0..earnItem15.
    /// </summary>
    static Sprite[] Blanks(Sprite[] set, string name, int count)
    {
        if (set != null && set.Length >= count)
            return set;
        Sprite[] list = new Sprite[count];
        for (int i = 0; i < count; i++)
            list[i] = Sprite.Blank(name + i);
        return list;
    }

    static SpawnPool Pool(string name)
    {
        // Returns the existing pool of that name, or creates and registers a new one.
        return PoolManager.Pools.TryGetValue(name, out SpawnPool pool) ? pool : PoolManager.Pools.Create(name);
    }

    /// <summary>
    /// Does nothing when the pool already has a prefab of that name, so repeated builds or pools
    /// shared with LobbyScene are not filled twice.
    /// </summary>
    static void Prefab(SpawnPool pool, string name, System.Type component)
    {
        if (pool.prefabs.ContainsKey(name))
            return;
        GameObject prefab = EngineLoop.Prefab(() =>
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (component != null)
                Wire.Fill(go.AddComponent(component));
            if (go.GetComponent<GachaBallItem>() is GachaBallItem ball)
            {
                // A gacha ball item gets 3 blank ball sprites and 23 blank reward sprites.
                ball.ballSprites = Blanks(null, "GachaBall", 3);
                ball.rewardSprites = Blanks(null, "GachaReward", 23);
            }
            if (name == GameConstant.GOODS_PREFAB_HEART)
                go.AddComponent<Canvas>();
            return go;
        });
        pool.CreatePrefabPool(new PrefabPool(prefab.transform));
    }

    /// <summary>A popup as the scene holds it: active, its contents under its Switch, which is hidden, with its PopupTween.</summary>
    static T Popup<T>(T popup, System.Func<T, GameObject> switchOf) where T : Component
    {
        // The tween is added every time, without checking for an existing one as LobbyScene's
        // Finish does.
        popup.gameObject.AddComponent<PopupTween>();
        Under(popup.transform, switchOf(popup), "blocker");
        return popup;
    }

    static void Under(Transform popup, GameObject switchObject, string keep)
    {
        // The children are copied first, because reparenting while enumerating the Transform would
        // change the set being walked.
        var children = new System.Collections.Generic.List<Transform>();
        foreach (Transform child in popup)
            children.Add(child);
        foreach (Transform child in children)
            if (child.gameObject != switchObject && child.name != keep)
                child.SetParent(switchObject.transform, false);
        switchObject.SetActive(false);
    }

    /// <summary>Puts each part (a GameObject or a component's object) under parent.</summary>
    static void Nest(GameObject parent, params Object[] parts)
    {
        foreach (Object part in parts)
            (part is GameObject go ? go.transform : ((Component)part).transform).SetParent(parent.transform, false);
    }

    static void Hide(Component c, string child)
    {
        // Finds the named child under c's transform and deactivates it.
        c.transform.Find(child).gameObject.SetActive(false);
    }

    /// <summary>A shop row prefab with its component and texts.</summary>
    static GameObject Row<T>(string name) where T : Component
    {
        return EngineLoop.Prefab(() =>
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            // The row is inactive while its component is added and filled, so the component's
            // Awake runs only after Wire.Fill, when the row is reactivated.
            go.SetActive(false);
            Wire.Fill(go.AddComponent<T>());
            go.SetActive(true);
            return go;
        });
    }
}
