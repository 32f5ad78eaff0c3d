/*
 * Builds the lobby scene entirely in code. It creates a Canvas, the world map's spawn pools, the
 * Lobby component, the mini map, the stage manager and the lobby's popups, then fills their fields
 * and hooks up their buttons. Build must set the static Canvas first, because Popup, LevelInfo and
 * the other helpers parent everything to it. Each popup passes through Finish, which adds a
 * PopupTween, fills empty UI widget fields, moves the content under the type's Switch (or switch)
 * object and hides it, and adds one Button per named method, called through reflection. Build then
 * hands over to LobbyShops and LobbySocial, and adds the life shop only if neither of them made
 * one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Dorteria.UnityEngine.UI.Ext;
using PathologicalGames;
using ToyParty.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>The "Lobby" scene: the world map (stage pool, StageManager, MiniMap), the top bar and the lobby's popups.</summary>
public static class LobbyScene
{
    /// <summary>
    /// Root transform for everything this class builds; it stays unset until Build runs, so the
    /// other public helpers only work after Build.
    /// </summary>
    public static Transform Canvas;

    public static void Build()
    {
        // Assigned before any Make call below, since each of them parents its object to this
        // transform.
        Canvas = new GameObject("Canvas").AddComponent<Canvas>().transform;
        // NetworkManager's loading pool, when scene 0 made none.
        if (!PoolManager.Pools.ContainsKey("NetWorkPool"))
        {
            PoolManager.Pools.Create("NetWorkPool");
        }
        // LobbyShops.Build reuses the "PoolManager_Stage" pool made here and only adds the prefabs
        // it lacks, so these pools must exist first.
        StagePools();
        Lobby lobby = Wire.Make<Lobby>("Lobby", Canvas);
        lobby.PopupBlocker.SetActive(false);
        lobby.LoadingBlocker.SetActive(false);
        lobby.LoadingTextAni.SetActive(false);
        lobby.CheatGameObj.SetActive(false);
        lobby.TreasureMapObject.SetActive(false);
        lobby.TreasureBoxButton.SetActive(false);
        // The treasure box button is wired even though it starts hidden, so the click works once
        // the lobby shows it.
        Wire.OnClick(lobby.TreasureBoxButton, lobby.CilckTreasureBoxButton);
        lobby.GachaTutorialObject.SetActive(false);
        lobby.leagueButton.gameObject.AddComponent<Animator>();

        MiniMap miniMap = Wire.Make<MiniMap>("MiniMap", Canvas, false);
        // The scroll and its Content child are created under the mini map before the mini map is
        // activated below.
        miniMap.dynamicScrollRect = Scroll<DynamicScrollRectVertical>("MiniMapScroll", miniMap.transform);
        // The show curve slides from 400 down to 0 over 0.3 s and the hide curve does the reverse;
        // with the keys' flat tangents, the value at 0.15 s is 200 on both.
        miniMap.curveShow = new AnimationCurve(new Keyframe(0f, 400f), new Keyframe(0.3f, 0f));
        miniMap.curveHide = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 400f));
        miniMap.height = 200f;
        miniMap.scrollToTime = 0.5f;
        miniMap.scrollToSpeed = 2000f;
        // The close and home buttons are placed under this switch object below, so hiding it hides
        // them with it.
        miniMap.@switch.SetActive(false);
        miniMap.blocker.SetActive(false);
        miniMap.gameObject.SetActive(true);
        Wire.OnClick(Button("ShowMap", Canvas), () => miniMap.ShowMap());
        Wire.OnClick(Button("OnCloseButtonClick", miniMap.@switch.transform), miniMap.OnCloseButtonClick);
        // worldPositionStays is false, so the home button keeps its local layout under the switch.
        miniMap.goHomeButton.transform.SetParent(miniMap.@switch.transform, false);
        Wire.OnClick(miniMap.goHomeButton, miniMap.OnHomeButtonClick);
        Wire.OnClick(miniMap.blocker, miniMap.OnBlockerClick);

        StageManager stageManager = Wire.Make<StageManager>("StageManager", Canvas, false);
        stageManager.stageScroll = Scroll<DynamicScrollRect>("StageScroll", stageManager.transform);
        stageManager.stageRectOcclusion = stageManager.stageScroll.gameObject.AddComponent<StageRectOcclusion>();
        // Loads levelball_0 to levelball_9 into the list in order. A sprite that is missing from
        // Resources adds null, so each list index still matches the sprite's number.
        for (int i = 0; i < 10; i++)
        {
            stageManager.levelballSpriteList.Add(Resources.Load<Sprite>("LevelBall/levelball_" + i));
        }
        stageManager.gameObject.SetActive(true);

        LevelInfo();
        LoadingPopup loading = Wire.Make<LoadingPopup>("LoadingPopup", Canvas, false);
        // The loading popup gets 8 hidden tip objects (roading0..roading7) and 3 hidden hard-level
        // variants (hardLevelLoading0..2).
        loading.roading = Children(loading.transform, "roading", 8);
        loading.hardLevelLoadings = Children(loading.transform, "hardLevelLoading", 3);
        Finish(loading);
        OptionPopup option = Wire.Make<OptionPopup>("OptionPopup", Canvas, false);
        // The share button is stored in a private field by name; if that field were absent,
        // GetField would return null and SetValue would throw.
        typeof(OptionPopup).GetField("shareButtonScript", BindingFlags.Instance | BindingFlags.NonPublic)
            .SetValue(option, LobbySocial.ShareButton(option));
        option.TestButton.SetActive(false);
        option.HintOnObject.SetActive(false);
        typeof(OptionPopup).GetField("strID_FBLogin", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(option, "Popup_Button_Option_FB_Login");
        typeof(OptionPopup).GetField("strID_FBLogout", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(option, "Popup_Button_Option_FB_Logout");
        LanguageList(option);
        // Each path becomes a button for a parameterless public method. For example,
        // "SoundOnObject/SoundOffButton" makes a button named SoundOffButton under the GameObject
        // in the public field SoundOnObject. A path without a slash, such as "Close", goes under
        // the popup's switch object.
        Finish(option, "Close", "SoundOnObject/SoundOffButton", "SoundOffObject/SoundOnButton", "EffectOnObject/EffectOffButton", "EffectOffObject/EffectOnButton",
            "HintOnObject/HintOffButton", "HintOffObject/HintOnButton", "FacebookButton", "HelpMessageButton", "FAQMessageButton", "CreditButton", "OnLanguageButtonClick");
        Wire.OnClick(option.TestButton, option.ClickTestTouch);
        Wire.OnClick(Button("OptionButton", Canvas), () => POPUP_DEFINE.Add(11));
        Wire.OnClick(Button("LifeButton", Canvas), lobby.OnClickLifeButton);
        Wire.OnClick(Button("CoinButton", Canvas), () => POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP));
        Wire.OnClick(Button("GachaButton", Canvas), () => POPUP_DEFINE.Add(71));
        Popup<QuitPopup>("QuitPopup", "Close", "OKBUTTON");
        Popup<InGameConnectionLostPopup>("InGameConnectionLostPopup", "Close");
        Popup<LifeFullPopup>("LifeFullPopup", "Close");
        Popup<FreeLifePopup>("FreeLifePopup", "Close");
        Popup<NoticePopup>("NoticePopup");
        // OnCloseClick is the review popup's only button made by Finish; the rate button and the
        // star buttons are wired by hand below.
        ReviewPopup review = Popup<ReviewPopup>("ReviewPopup", "OnCloseClick");
        // The rate button shows once a star is tapped; each star lights up to the one tapped.
        Wire.OnClick(review.buttonRate.gameObject, review.OnRateItClick).gameObject.SetActive(false);
        for (int i = 0; i < 5; i++)
        {
            // Copies the loop index so each lambda keeps its own star: 0 to 4 rather than the
            // final value 5.
            int star = i;
            // Each star button is named OnStarClick0..4 and gets a hidden child "Star0", which is
            // added to listStarts in star order.
            review.listStarts.Add(Children(Wire.Button(review.Main, "OnStarClick" + i, () => review.OnStarClick(star)).transform, "Star", 1)[0]);
        }
        Popup<ReviewSorryPopup>("ReviewSorryPopup", "OnLaterClick", "OnSureClick", "OnCloseClick");
        Popup<MothersDayWelcomePopup>("MothersDayWelcomePopup");
        Popup<TrophyContestPopup>("TrophyContestPopup", "OnClose");
        Popup<FBLoginSuccessPopup>("FBLoginSuccessPopup", "Close");

        // The shop and social parts run after the Canvas and the stage pool exist, because they
        // look both up by name.
        LobbyShops.Build();
        LobbySocial.Build();
        // The life shop (no life left, the top bar's heart), unless the shop or social part made it.
        if (UnityEngine.Object.FindObjectOfType<LifeShopPopup>(true) == null)
        {
            // FindObjectOfType with true also counts inactive objects, so a hidden life shop built
            // by another part is not duplicated.
            Popup<LifeShopPopup>("LifeShopPopup", "Close", "goButtonBuy/OnClickBuyLife_0", "goShopFrame1/OnClickBuyLife_1", "goShopFrame1/OnClickAdForLife_1",
                "goShopFrame2/OnClickAdForLife_2", "MessageButton", "AskLifeButton");
        }
    }

    /// <summary>
    /// A popup prefab: T with its fields filled, its content under Switch (hidden), a PopupTween and one
    /// Button per named method (the inspector's onClick), named after the method ("field/Method": under that part).
    /// </summary>
    public static T Popup<T>(string name, params string[] buttons) where T : Component
    {
        // Makes the popup under the Canvas and runs it through Finish with the given button paths.
        return Finish(Wire.Make<T>(name, Canvas, false), buttons);
    }

    /// <summary>
    /// Order matters here. The PopupTween is added before Widgets so Widgets can store it in the
    /// popup's tween field. The content is moved before the buttons are made, so buttons without a
    /// slash land under the switch. The popup is activated last.
    /// </summary>
    static T Finish<T>(T popup, params string[] buttons) where T : Component
    {
        if (popup.GetComponent<PopupTween>() == null)
        {
            popup.gameObject.AddComponent<PopupTween>();
        }
        Widgets(popup);
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        // The field is looked up as "Switch" first and "switch" second; a popup with neither keeps
        // its children in place and gets its buttons on its own transform.
        FieldInfo field = typeof(T).GetField("Switch", all) ?? typeof(T).GetField("switch", all);
        GameObject sw = field != null ? field.GetValue(popup) as GameObject : null;
        if (sw != null)
        {
            // The children are copied to a list first, because reparenting while walking by index
            // would shift childCount and the indices and skip children.
            List<Transform> children = new List<Transform>();
            for (int i = 0; i < popup.transform.childCount; i++)
            {
                children.Add(popup.transform.GetChild(i));
            }
            foreach (Transform child in children)
            {
                // Skips the switch itself, which cannot be its own parent.
                if (child != sw.transform)
                {
                    child.SetParent(sw.transform, false);
                }
            }
            sw.SetActive(false);
        }
        Transform parent = sw != null ? sw.transform : popup.transform;
        foreach (string path in buttons)
        {
            // Takes the part after the first slash. When there is no slash, IndexOf gives -1 and
            // the substring starts at 0: "Close" stays "Close", while
            // "goShopFrame1/OnClickBuyLife_1" gives "OnClickBuyLife_1".
            string method = path.Substring(path.IndexOf('/') + 1);
            // GetMethod with EmptyTypes finds only a public method with no parameters; the lookup
            // happens once here, not on each click.
            MethodInfo m = typeof(T).GetMethod(method, Type.EmptyTypes);
            // The part before the slash must name a public field that holds a GameObject, because
            // GetField without flags finds only public fields.
            Transform under = path.Contains("/") ? ((GameObject)typeof(T).GetField(path.Split('/')[0]).GetValue(popup)).transform : parent;
            // The method is called through reflection on every click, with no arguments.
            Wire.OnClick(Button(method, under), () => m.Invoke(popup, null));
        }
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>The popup's own PopupTween and its UI widget parts (UINoticePopup, ...) where unset.</summary>
    static void Widgets(Component c)
    {
        // A field is skipped when Wire.IsSerialized rejects it, when its type is not a
        // MonoBehaviour, or when it already holds a live object, so values set earlier are kept.
        foreach (FieldInfo f in Wire.Fields(c.GetType()))
        {
            if (!Wire.IsSerialized(f) || !typeof(MonoBehaviour).IsAssignableFrom(f.FieldType)
                || (f.GetValue(c) as UnityEngine.Object) != null)
            {
                continue;
            }
            if (f.FieldType == typeof(PopupTween))
            {
                // Takes the PopupTween that Finish added just before this call.
                f.SetValue(c, c.GetComponent<PopupTween>());
            }
            else if (f.FieldType.Name.StartsWith("UI") && !f.FieldType.IsAbstract)
            {
                // A concrete type whose name starts with "UI" gets a new child named after the
                // field. Wire.Make is found by reflection because the type is only known at run
                // time.
                f.SetValue(c, typeof(Wire).GetMethod("Make").MakeGenericMethod(f.FieldType).Invoke(null, new object[] { f.Name, c.transform, true }));
            }
        }
    }

    /// <summary>count hidden children name0..: the inspector's object arrays (loading tips ...).</summary>
    public static GameObject[] Children(Transform parent, string name, int count)
    {
        GameObject[] children = new GameObject[count];
        for (int i = 0; i < count; i++)
        {
            children[i] = (GameObject)Wire.Child(parent, name + i, typeof(GameObject));
            children[i].SetActive(false);
        }
        return children;
    }

    /// <summary>
    /// Returns the GameObject rather than the Button so Wire.OnClick and the Finish paths can use
    /// it directly.
    /// </summary>
    public static GameObject Button(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.AddComponent<Button>();
        return go;
    }

    static T Scroll<T>(string name, Transform parent) where T : ScrollRect
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        // The RectTransform is added first, so the ScrollRect is attached to a UI object.
        go.AddComponent<RectTransform>();
        T scroll = go.AddComponent<T>();
        // The content is a "Content" child that Wire.Child provides under the scroll.
        scroll.content = (RectTransform)Wire.Child(go.transform, "Content", typeof(RectTransform));
        return scroll;
    }

    static void LevelInfo()
    {
        // The level info popup is built by hand because its inner UI needs four goals, three
        // boosters and an ad part; it is passed to Finish only at the end.
        LevelInfoPopup popup = Wire.Make<LevelInfoPopup>("LevelInfoPopup", Canvas, false);
        UILevelInfo ui = Wire.Make<UILevelInfo>("uiLevelInfo", popup.transform, false);
        // Four goal slots, goal0..goal3, each with its own atlas object, are added to listGoals in
        // order.
        for (int i = 0; i < 4; i++)
        {
            UILevelInfoGoal goal = Wire.Make<UILevelInfoGoal>("goal" + i, ui.transform);
            goal.blockAtlas = new UnityEngine.U2D.SpriteAtlas("BlockAtlas");
            ui.listGoals.Add(goal);
        }
        ui.uiBoosterMove3 = Booster(ui.transform, "Move3");
        ui.uiBoosterUFO = Booster(ui.transform, "UFO");
        ui.uiBoosterTurtle = Booster(ui.transform, "Turtle");
        ui.uiAD = Wire.Make<UILevelInfoAD>("uiAD", ui.transform);
        ui.uiAD.gameObject.SetActive(false);
        ui.goTutorial.SetActive(false);
        ui.gameObject.SetActive(true);
        popup.uiLevelInfo = ui;
        popup.friendRankView = Wire.Make<ScrollFriendRankView>("friendRankView", popup.transform, false);
        // The friend rank view's txtRows field is set by name to five Rank children.
        Wire.Set(popup.friendRankView, "txtRows", Wire.Children<Text>(popup.friendRankView.transform, "Rank", 5));
        // No buttons are passed, so this only adds the tween, fills any empty widgets and moves
        // the content under a switch if one is found.
        Finish(popup);
    }

    /// <summary>The options' language list: one toggle per language LocaleManager has, each with its lock and
    /// check marks and a button choosing it (the inspector's lists and onClick).</summary>
    static void LanguageList(OptionPopup option)
    {
        // Adds one entry per value of LocaleManager.LOCALE_CODE, in enum order.
        Transform list = option.languagePopup.transform;
        foreach (LocaleManager.LOCALE_CODE code in Enum.GetValues(typeof(LocaleManager.LOCALE_CODE)))
        {
            // idx is read before anything is added, so it is this language's position in all four
            // lists (langToggles, langCodes, listLocks, listCheck), which grow together. The third
            // code, for example, gets idx 2.
            int idx = option.langCodes.Count;
            GameObject lang = new GameObject("Lang_" + code);
            lang.transform.SetParent(list, false);
            option.langToggles.Add(lang.AddComponent<Toggle>());
            option.langCodes.Add(code);
            option.listLocks.Add((GameObject)Wire.Child(lang.transform, "Lock", typeof(GameObject)));
            option.listLocks[idx].SetActive(false);
            option.listCheck.Add((GameObject)Wire.Child(lang.transform, "Check", typeof(GameObject)));
            // The button's lambda captures this iteration's idx, so OnLanguageSelect receives that
            // language's position in the lists.
            Wire.OnClick(Button("Language_" + code, lang.transform), () => option.OnLanguageSelect(idx));
        }
        Wire.OnClick(Button("OnLanguagePopupClose", list), option.OnLanguagePopupClose);
        // The language list is hidden after its close button is added; the options popup opens it
        // itself.
        option.languagePopup.SetActive(false);
    }

    static UILevelInfoBooster Booster(Transform parent, string name)
    {
        // The booster's object stays inactive while it is built, so the booster's Awake runs only
        // after ItemButton and the filled fields are set.
        GameObject go = new GameObject("uiBooster" + name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        Button button = Button("ItemButton" + name, go.transform).GetComponent<Button>();
        UILevelInfoBooster booster = go.AddComponent<UILevelInfoBooster>();
        booster.ItemButton = button;
        Wire.Fill(booster);
        go.SetActive(true);
        return booster;
    }

    /// <summary>The map's pools: stage pages, level balls, pictures, mini-map slots and effects.</summary>
    static void StagePools()
    {
        // The map pool holds the stage page, the level ball, both picture types, the mini map slot
        // and eight effects.
        SpawnPool stage = PoolManager.Pools.Create("PoolManager_Stage");
        stage.CreatePrefabPool(new PrefabPool(StagePrefab()));
        stage.CreatePrefabPool(new PrefabPool(Prefab<LevelBall>("Levelball", go =>
        {
            LevelBall ball = go.AddComponent<LevelBall>();
            ball.rectTransform = go.GetComponent<RectTransform>();
            ball.btnLevelBall = go.AddComponent<Button>();
            // The level ball's outline is a child "outline" with a BetterOutline, and its text is
            // a "txt" child under that outline.
            ball.outline = ((RectTransform)Wire.Child(go.transform, "outline", typeof(RectTransform))).gameObject.AddComponent<BetterOutline>();
            ball.txt = (Text)Wire.Child(ball.outline.transform, "txt", typeof(Text));
        })));
        stage.CreatePrefabPool(new PrefabPool(Prefab<UserPicture>("FX_PictureB", go =>
        {
            UserPicture picture = go.AddComponent<UserPicture>();
            picture.leagueObj = Children(go.transform, "league", 4);
            picture.aryHatImages = Children(go.transform, "hat", 3);
            picture.aryHatFXs = Children(go.transform, "hatFX", 3);
        })));
        stage.CreatePrefabPool(new PrefabPool(Prefab<FriendsPicture>("FriendPicture", go =>
            go.AddComponent<FriendsPicture>().leagueObj = Children(go.transform, "league", 4))));
        stage.CreatePrefabPool(new PrefabPool(Prefab<MiniMapSlot>("MiniMapSlot")));
        foreach (string fx in new[] { "FX_LevelBallIdle", "FX_ComingSoon", "Text_Comingsoon", "FX_LevelBallOpen",
            "FX_LevelBallClearBR", "FX_LevelBallClearSV", "FX_LevelBallClearGD", "FX_LevelBallClearCS" })
        {
            // Each effect prefab is a RectTransform object with an Animator and its own Canvas.
            stage.CreatePrefabPool(new PrefabPool(Prefab<RectTransform>(fx, go => { go.AddComponent<Animator>(); go.AddComponent<Canvas>(); })));
        }
        // The landmark pool is created empty.
        PoolManager.Pools.Create("PoolManager_LandMark");
    }

    /// <summary>
    /// Builds one prefab through EngineLoop.Prefab. The optional callback adds parts first, and the
    /// component is reused if the callback already added it. For the effects, T is RectTransform,
    /// which already exists, so nothing is added twice.
    /// </summary>
    static Transform Prefab<T>(string name, Action<GameObject> more = null) where T : Component
    {
        return EngineLoop.Prefab(() =>
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            more?.Invoke(go);
            T component = go.GetComponent<T>() ?? go.AddComponent<T>();
            Wire.Fill(component);
            return go;
        }).transform;
    }

    /// <summary>
    /// A stage page with a minimum layout height of 2048 and 15 level ball anchors,
    /// LevelBallPosition0..14.
    /// </summary>
    static Transform StagePrefab()
    {
        return EngineLoop.Prefab(() =>
        {
            GameObject go = new GameObject("Stage");
            go.AddComponent<RectTransform>();
            go.AddComponent<LayoutElement>().minHeight = 2048;
            Stage stage = go.AddComponent<Stage>();
            List<RectTransform> positions = new List<RectTransform>();
            for (int i = 0; i < 15; i++)
            {
                positions.Add((RectTransform)Wire.Child(go.transform, "LevelBallPosition" + i, typeof(RectTransform)));
            }
            // The anchor list goes into a private field by name and is set before Wire.Fill runs.
            typeof(Stage).GetField("listLevelBallPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(stage, positions);
            Wire.Fill(stage);
            // The tutorial arrow is hidden after Wire.Fill.
            stage.TutorialArrowObject.SetActive(false);
            return go;
        }).transform;
    }
}
