/*
 * Runs in-game UI scenarios end to end by stepping the game with Play.Run. Each test signs in as a
 * guest and starts a level through InLevel. It then presses buttons, sends key input or queues
 * popups, and checks both the client singletons and the server's recorded state. Click and WaitFor
 * wait or poll so that animated popups finish before anything is asserted. Popup flow is read from
 * POPUP_DEFINE.POPUP_STATE, which InLevel clears along with the queue, so every test starts with
 * no popup showing.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using Xunit;

/// <summary>The in-game items, HUD and popups, from a guest's first level.</summary>
public class IngameUiTests
{
    /// <summary>Signs in as a guest (auth and game init, as Login does) and starts LEVEL as a level start does.</summary>
    static Play InLevel(int level = 1, int playerLevel = 1, int coin = 500, float settle = 6f, Action before = null)
    {
        // The first second of Run lets startup finish before the popup queue and state are reset.
        // Otherwise a popup left over from startup could be taken for one the test opened.
        Play play = new Play();
        play.Run(1f);
        POPUP_DEFINE.Clear();
        POPUP_DEFINE.POPUP_STATE = 0;
        GameGlobalData.CURRENT_SCENE = GameGlobalData.MAIN_SCENE;
        Singleton<AdManager>.Instance.InitAdMobMediation(); // as Login starts the ads
        bool? init = null;
        // The auth callback fills init. The loop polls up to 100 steps of 0.1 s, about 10 seconds,
        // and the assert fails both on a timeout (still null) and on a false result.
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(ok => init = ok);
        for (int i = 0; i < 100 && init == null; i++) play.Run(0.1f);
        Assert.True(init);
        // The chained assignment gives server and client the same coin count, so later
        // expectations such as 500 - 90 hold on both sides.
        play.Server.State.coin = Singleton<NetworkManager>.Instance.userInfo.coin = coin;
        play.Server.State.game_level = Singleton<NetworkManager>.Instance.userInfo.game_level = playerLevel;
        // Login.GoToMain's steps before the first level
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        GameGlobalData.NowPlayLevel = level;
        // Runs after game init and before the level starts, so a hook can seed state that the
        // level start reads: start boosters, earlier booster-offer checks or the random seed.
        before?.Invoke();
        // The Ingame scene loads only in the game-start success callback, so a failed start times
        // out in the WaitFor below.
        Singleton<NetworkManager>.Instance.SendGameStart(level, null, () => SceneManager.LoadScene("Ingame"));
        WaitFor(play, () => SceneManager.GetActiveScene().name == "Ingame");
        // The default 6 seconds lets the goal slide close. A smaller settle catches the slide
        // while it is still open.
        play.Run(settle); // the goal slide
        return play;
    }

    static void WaitFor(Play play, Func<bool> done, float seconds = 10f)
    {
        // Polls in 0.1 s steps for up to the given seconds (10 by default, so 100 steps). The
        // final assert checks again, so a timeout fails the test.
        for (float t = 0; t < seconds && !done(); t += 0.1f) play.Run(0.1f);
        Assert.True(done());
    }

    /// <summary>Presses the button once its popup has finished opening, as a player does.</summary>
    static void Click(Play play, string name)
    {
        // The half-second wait lets an opening popup animate in. The assert makes a missing or
        // hidden button fail here instead of the click silently doing nothing.
        play.Run(0.5f);
        Assert.Contains(UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Button>(false), b => b.name == name && b.gameObject.activeInHierarchy);
        Commands.Click(name);
        play.Run(1f);
    }

    static IngameDataStorage Storage => Singleton<IngameDataStorage>.Instance;

    /// <summary>Ends the turn with no moves left (and the goals met when cleared), as the turn's logic chain does.</summary>
    static void EndTurn(Play play, bool cleared)
    {
        // Zeroing the moves and then running LEVEL_RESULT_CHECK sends the turn to the continue
        // offer, or to the clear when the goals are also zeroed.
        Storage.moveCount.Value = 0;
        if (cleared)
            foreach (string code in Storage.collectGoals.Keys.ToList()) Storage.collectGoals[code] = 0;
        Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.LEVEL_RESULT_CHECK, new ObserverData());
        play.Run(2f);
    }

    /// <summary>
    /// Looks up only non-public instance fields. A wrong name returns null, and the GetValue call
    /// on it would throw.
    /// </summary>
    static FieldInfo Field<T>(string name) => typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// First throws when no item button has that iid, so a missing button fails the test.
    /// </summary>
    static UIHardItem HardItem(int iid) => UnityEngine.Object.FindObjectsOfType<UIHardItem>().First(i => i.iid == iid);

    [Fact]
    public void PunchGunHitsACellAndIsCountedHereAndOnTheServer()
    {
        using (Play play = InLevel(playerLevel: 12))
        {
            InputController input = Singleton<GameManager>.Instance.getController<InputController>();
            Click(play, "HardItem2");
            Assert.Equal(INPUT_STATE.ITEM, input.CurrentState);
            // Keeps the block at column 6, row 5 before the tap, so the test can show the tap
            // replaced it.
            TileSlot slot = Singleton<MapDataManager>.Instance.GetAllSlots().First(t => t.col == 6 && t.row == 5);
            Block hit = slot.getBlock();
            Commands.Run(new[] { "tap", "6", "5" });
            play.Run(3f);
            Assert.NotEqual(hit, slot.getBlock());
            // The item started at 3 (see the HUD test), so one use leaves 2 on the server and on
            // the button's count text.
            Assert.Equal(2, play.Server.State.items[2]);
            Assert.Equal("2", Hud("txtCount", HardItem(2)));
            Assert.Equal(INPUT_STATE.DEFAULT, input.CurrentState);
        }
    }

    [Fact]
    public void SelectingTheSameItemAgainCancelsIt()
    {
        using (Play play = InLevel(playerLevel: 12))
        {
            Click(play, "HardItem3");
            Click(play, "HardItem3");
            Assert.Equal(INPUT_STATE.DEFAULT, Singleton<GameManager>.Instance.getController<InputController>().CurrentState);
            // Selecting the item and cancelling it spends nothing, so the server count stays at
            // its starting 3.
            Assert.Equal(3, play.Server.State.items[3]);
        }
    }

    [Fact]
    public void AnItemAtZeroIsBoughtInTheItemShop()
    {
        using (Play play = InLevel(playerLevel: 12))
        {
            // Only the client count is set to 0, and UpdateCount refreshes the button so that
            // pressing it takes the shop path. The server still holds 3.
            Storage.dicMyItemSpecDatas[4].item_cnt = 0;
            HardItem(4).UpdateCount();
            Click(play, "HardItem4"); // at 0 the item button opens its shop
            Assert.Equal(POPUP_DEFINE.ITEM_SHOP_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "BuyItem2");
            play.Run(1f);
            // 500 - 315 = 185 coins on both sides after the bundle.
            Assert.Equal(500 - 315, play.Server.State.coin);
            Assert.Equal(500 - 315, Singleton<NetworkManager>.Instance.userInfo.coin);
            // The server adds 5 to its own 3, giving 8. The client then shows the server's total
            // of 8 rather than its local 0 plus 5.
            Assert.Equal(3 + 5, play.Server.State.items[4]);
            Assert.Equal(3 + 5, Storage.dicMyItemSpecDatas[4].item_cnt);
            Singleton<HardItemManager>.Instance.Buy((int)Goods.Type.SCISSORS); // the bundles show scissors, not the net gun
            // Assert.Same checks that the popup uses the same sprite object that ImageManager
            // returns for the scissors icon.
            Assert.Same(Singleton<ImageManager>.Instance.GetIconImage((int)Goods.Type.SCISSORS), PopupSingleton<ItemShopPopup>.Instance.Item1Image.sprite);
        }
    }

    [Fact]
    public void AnItemShortOfCoinsOffersTheCoinShop()
    {
        // 10 coins are too few for the bundle bought below, so buying cannot go through.
        using (Play play = InLevel(playerLevel: 12, coin: 10))
        {
            Singleton<HardItemManager>.Instance.Buy(2);
            Click(play, "BuyItem1");
            // a player who never paid is offered the starter pack first, then the coin shop
            Assert.Equal(POPUP_DEFINE.INGAME_STARTERPACK_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "Close");
            Assert.Equal(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP, POPUP_DEFINE.POPUP_STATE);
            // The refused purchase leaves the server's 10 coins untouched.
            Assert.Equal(10, play.Server.State.coin);
        }
    }

    [Fact]
    public void OutOfMovesBuysFiveMoreMovesForCoins()
    {
        using (Play play = InLevel())
        {
            EndTurn(play, false);
            Assert.Equal(POPUP_DEFINE.CONTINUE_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "BuyButton");
            play.Run(1f);
            // 500 - 90 = 410 on both sides, and the move count goes from 0 to 5.
            Assert.Equal(500 - 90, play.Server.State.coin);
            Assert.Equal(500 - 90, Singleton<NetworkManager>.Instance.userInfo.coin);
            Assert.Equal(5, Storage.moveCount.Value);
        }
    }

    [Fact]
    public void OutOfMovesRefusedReportsTheLossAndRetries()
    {
        using (Play play = InLevel())
        {
            EndTurn(play, false);
            // Closing the continue offer turns the out-of-moves state into a loss.
            Click(play, "Close");
            Assert.Equal(POPUP_DEFINE.LEVEL_FAIL_POPUP, POPUP_DEFINE.POPUP_STATE);
            // The loss is counted on the server as soon as the fail popup shows, before the retry.
            Assert.Equal(1, play.Server.State.levels[1].fail);
            Click(play, "RetryButton"); // the level info popup comes through the queue
            Click(play, "btnPlay");
            // Play count 2: the start in InLevel was the first, and the retry is the second.
            WaitFor(play, () => play.Server.State.levels[1].play == 2 && SceneManager.GetActiveScene().name == "Ingame");
        }
    }

    [Fact]
    public void OptionsQuitReportsTheLossAndGoesToTheLobby()
    {
        using (Play play = InLevel(playerLevel: 5)) // the pause button shows from level 5
        {
            Click(play, "btnPause");
            Assert.Equal(17, POPUP_DEFINE.POPUP_STATE);
            Click(play, "GameQuit");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Lobby");
            // Quitting from options counts as a loss on the server, the same as refusing to
            // continue.
            Assert.Equal(1, play.Server.State.levels[1].fail);
        }
    }

    [Fact]
    public void LevelClearedGoesOnToTheNextLevel()
    {
        using (Play play = InLevel())
        {
            // With the share offer off, the clear popup's Next goes straight to the next step.
            Singleton<MetaContentsManager>.Instance.hwShareManager.IsActivated = false; // no share offer
            EndTurn(play, true);
            WaitFor(play, () => POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_CLEAR_POPUP);
            // The server's game_level moves from 1 to 2 at the clear, before Next is pressed.
            Assert.Equal(2, play.Server.State.game_level);
            Click(play, "NextButton");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Ingame" && GameGlobalData.NowPlayLevel == 2);
            // Eight seconds cover level 2's goal slide before its board, goals and score are read.
            play.Run(8f);
            Assert.Equal(1, play.Server.State.levels[2].play);
            // a fresh board, goals and score: level 2's own
            Assert.Equal("ow:7 b3:15", string.Join(" ", Storage.collectGoals.Select(g => g.Key + ":" + g.Value)));
            // 25 moves belong to level 2. Level 1 shows 30 (see the HUD test).
            Assert.Equal(25, Storage.moveCount.Value);
            Assert.Equal(0, Singleton<ScoreManager>.Instance.totalScore.Value);
            Assert.Equal(INPUT_STATE.DEFAULT, Singleton<GameManager>.Instance.getController<InputController>().CurrentState);
        }
    }

    [Fact]
    public void TheLastLevelClearedKeepsThePlayerOnIt()
    {
        // Level 13 is the last level the server offers here, so clearing it cannot move the player
        // past it.
        using (Play play = InLevel(level: 13, playerLevel: 13)) // the stand-in server's last level
        {
            Singleton<MetaContentsManager>.Instance.hwShareManager.IsActivated = false; // no share offer
            EndTurn(play, true);
            WaitFor(play, () => POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_CLEAR_POPUP);
            Click(play, "Close");
            WaitFor(play, () => SceneManager.GetActiveScene().name == "Lobby");
            play.Run(6f);
            // After the clear, game_level stays at 13 on both client and server.
            Assert.Equal(13, Singleton<NetworkManager>.Instance.userInfo.game_level);
            Assert.Equal(13, play.Server.State.game_level);
        }
    }

    [Theory]
    [InlineData(3, "Lobby", 0)]   // a replay goes back to the lobby
    [InlineData(1, "Ingame", 1)]  // the frontier level at or below skip_lobby_level goes on to the next level
    public void ShareOfferAfterAClearSharesTheImage(int playerLevel, string next, int nextLevelStarts)
    {
        // playerLevel 3 makes level 1 a replay, and playerLevel 1 makes it the frontier level.
        using (Play play = InLevel(playerLevel: playerLevel))
        {
            EndTurn(play, true);
            WaitFor(play, () => POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_CLEAR_POPUP);
            Click(play, "NextButton");
            var share = PopupSingleton<SuccessSharePopup>.Instance;
            Assert.True(share.gameObject.activeSelf);
            // With the share offer showing, the popup state is HWSHARE and the next screen waits
            // behind it.
            Assert.Equal(POPUP_DEFINE.STATE.HWSHARE, POPUP_DEFINE.POPUP_STATE); // the next screen waits for the share offer
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<UIShareSuccessPopup>().imgShare.texture);
            Click(play, "ShareButton"); // the share sheet answers Shared: the offer closes
            Assert.False(share.gameObject.activeSelf);
            // NowPlayLevel is 1 for the lobby row and 1 + 1 = 2 for the row that starts level 2.
            WaitFor(play, () => SceneManager.GetActiveScene().name == next && GameGlobalData.NowPlayLevel == 1 + nextLevelStarts);
            play.Run(3f);
            // In the lobby row the server may have no entry for level 2, so TryGetValue gives 0
            // instead of throwing.
            Assert.Equal(nextLevelStarts, play.Server.State.levels.TryGetValue(2, out var level2) ? level2.play : 0);
        }
    }

    [Fact]
    public void CoinShopListsPricesAndAPurchaseIsRefusedAsUnpaid()
    {
        using (Play play = InLevel())
        {
            // Clearing coinSaleInfo makes the popup show only the regular rows.
            Singleton<NetworkManager>.Instance.coinSaleInfo = null; // no coin sale running
            PopupSingleton<InGameCoinShopPopup>.Instance.ShowPopup();
            play.Run(1f);
            Assert.Equal("$0.99", PopupSingleton<InGameCoinShopPopup>.Instance.coinPriceText1.text);
            Assert.StartsWith("$", PopupSingleton<InGameCoinShopPopup>.Instance.coinPriceText5.text); // asked under its registered id
            Click(play, "Buy1Button");
            play.Run(1f);
            // The purchase is not paid, so the IAP fail popup opens and the server's 500 coins
            // stay unchanged.
            Assert.Equal(POPUP_DEFINE.IAP_FAIL_POPUP, POPUP_DEFINE.POPUP_STATE);
            Assert.Equal(500, play.Server.State.coin);
        }
    }

    [Fact]
    public void CoinShopSaleRowPurchaseThatPaysIsCreditedByTheServer()
    {
        using (Play play = InLevel())
        {
            // the server's coin sale is on: the sale rows show the sale coins at the regular price
            PopupSingleton<InGameCoinShopPopup>.Instance.ShowPopup();
            play.Run(1f);
            Assert.Equal("345", PopupSingleton<InGameCoinShopPopup>.Instance.coinText3_Sale.text);
            Assert.Equal("$3.99", PopupSingleton<InGameCoinShopPopup>.Instance.coinPriceText3_Sale.text);
            // Makes the next store purchase succeed. Without it the purchase would be refused as
            // in the previous test.
            UnityEngine.Purchasing.StandardPurchasingModule.PayNextPurchaseForTest();
            Click(play, "Buy3Button_Sale");
            play.Run(2f);
            // The server credits the 345 sale coins: 500 + 345 = 845, and the client shows the
            // same total.
            Assert.Equal(500 + 345, play.Server.State.coin);
            Assert.Equal(500 + 345, Singleton<NetworkManager>.Instance.userInfo.coin);
        }
    }

    static void SpendLives()
    {
        while (Singleton<LifeManager>.Instance.life > 0) Singleton<LifeManager>.Instance.RemoveOneLife();
    }

    static void Escape(Play play)
    {
        // Simulates one press of the back key, then allows a second for the top popup to close.
        Input.SetKeyDown(KeyCode.Escape);
        play.Run(1f);
    }

    [Fact]
    public void QueuedPopupsShowOneAtATimeAndTheBackKeyClosesTheTopOne()
    {
        using (Play play = InLevel())
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFEFULL_POPUP);
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
            play.Run(1f);
            // The popup queued last shows first, so the life shop covers the life-full popup.
            Assert.Equal(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP, POPUP_DEFINE.POPUP_STATE);
            Escape(play);
            Assert.Equal(POPUP_DEFINE.IN_GAME_LIFEFULL_POPUP, POPUP_DEFINE.POPUP_STATE);
            Escape(play);
            // After both popups close, the state returns to 0 and the popup blocker is hidden
            // again.
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE);
            Assert.False(Singleton<GameManager>.Instance.popUpBlocker.activeSelf);
        }
    }

    [Fact]
    public void OutOfLivesALifeIsBoughtWithCoins()
    {
        using (Play play = InLevel())
        {
            SpendLives();
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
            Click(play, "OnClickBuyLife_0");
            play.Run(1f);
            // One life purchase costs 90 coins (500 - 90 = 410) and refills lives to 5.
            Assert.Equal(500 - 90, play.Server.State.coin);
            Assert.Equal(500 - 90, Singleton<NetworkManager>.Instance.userInfo.coin);
            Assert.Equal(5, Singleton<LifeManager>.Instance.life);
        }
    }

    [Fact]
    public void OutOfLivesAnAdGivesALife()
    {
        using (Play play = InLevel(playerLevel: 12))
        {
            SpendLives();
            // The server's life is also set to 0, so both sides start from empty before the ad.
            play.Server.State.life = 0;
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
            Click(play, "OnClickAdForLife_1");
            play.Run(3f);
            // Watching the ad gives exactly one life, which the client and the server both record.
            Assert.Equal(1, Singleton<LifeManager>.Instance.life);
            Assert.Equal(1, play.Server.State.life);
        }
    }

    [Fact]
    public void OptionsRestartOpensTheLevelInfoAndStartsTheLevelAgain()
    {
        using (Play play = InLevel(playerLevel: 5))
        {
            Click(play, "btnPause");
            Click(play, "ReStart");
            Assert.Equal(POPUP_DEFINE.LEVEL_INFO_POPUP, POPUP_DEFINE.POPUP_STATE);
            Click(play, "btnPlay");
            WaitFor(play, () => play.Server.State.levels[1].play == 2 && SceneManager.GetActiveScene().name == "Ingame");
        }
    }

    [Fact]
    public void TheLevelStartsWithTheGoalSlide()
    {
        using (Play play = InLevel())
        {
            // the slide showed level 1's goals (b1 x10, b2 x10) in its two-goal row, then closed and let the player play
            Text[] amounts = PopupSingleton<InGameStartPopup>.Instance.GetComponentsInChildren<Text>(true).Where(t => t.name.StartsWith("txtGoalAmout")).ToArray();
            // Empty texts are unused goal slots and are skipped, leaving level 1's two goals of
            // 10.
            Assert.Equal(new[] { "10", "10" }, amounts.Where(t => t.text != "").Select(t => t.text));
            // An inactive Switch means the slide has closed.
            Assert.False(PopupSingleton<InGameStartPopup>.Instance.Switch.activeSelf);
            Assert.Equal(INPUT_STATE.DEFAULT, Singleton<GameManager>.Instance.getController<InputController>().CurrentState);
        }
    }

    [Fact]
    public void AStartBoosterChosenBeforeTheLevelIsPlacedOnTheBoard()
    {
        // as the level info popup leaves it when the UFO booster is picked
        using (Play play = InLevel(before: () => Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Add(GameDefine.START_ITEM_UFO_IID)))
        {
            // The UFO picked before the start must be on the board once the level is set up.
            Assert.Contains(Singleton<MapDataManager>.Instance.GetAllSlots(), t => t.getBlock() is BlockUFO);
        }
    }

    [Fact]
    public void TheStartSlideOffersABoosterForAnAd()
    {
        // from level 10, every third level start offers a free booster: two level starts were played before
        InGameBoosterAdManager offers = null;
        using (Play play = InLevel(10, playerLevel: 10, settle: 1.5f, before: () =>
        {
            offers = Singleton<MetaContentsManager>.Instance.ingameAdBoosterManager;
            // Each call counts as an earlier level start at level 10, so the start made by InLevel
            // is the third and gets the offer.
            offers.IsBoosterAvailable(10);
            offers.IsBoosterAvailable(10);
            // The fixed seed makes the booster roll the same on every run.
            UnityEngine.Random.InitState(3); // a seed whose roll is the rocket
        }))
        {
            // Counts the special blocks a booster can place, so only a booster that adds one
            // changes the total.
            Func<int> specials = () => Singleton<MapDataManager>.Instance.GetAllSlots().Count(t => t.getBlock() is BlockUFO or BlockRocket or BlockTNT);
            int before = specials();
            Click(play, "OnClickWactchAD");
            play.Run(8f);
            Assert.Equal(1, play.Server.State.ad_used["game_booster_view_ad"]);
            Assert.Equal(INPUT_STATE.DEFAULT, Singleton<GameManager>.Instance.getController<InputController>().CurrentState);
            // the booster won is on the board: Move3 / Boomerang (a UFO) / rocket / TNT / Move1
            int won = offers.EarnedBoosterID;
            // Index 0 (Move3) expects 38 and index 4 (Move1) expects 36, so the other three keep
            // 35 moves.
            Assert.Equal(new[] { 38, 35, 35, 35, 36 }[won], Storage.moveCount.Value);
            // Indices 1 to 3 place a UFO, rocket or TNT, which adds one special block. The move
            // boosters add none.
            Assert.Equal(won is >= 1 and <= 3 ? before + 1 : before, specials());
        }
    }

    /// <summary>
    /// With a parent, Transform.Find searches that component's transform. Without one,
    /// GameObject.Find searches active objects across the scene. A missing name throws when
    /// Transform or GetComponent is used on null.
    /// </summary>
    static string Hud(string name, Component under = null) =>
        (under != null ? under.transform.Find(name) : GameObject.Find(name).transform).GetComponent<Text>().text;

    [Fact]
    public void TheHudShowsMovesScoreGoalsAndItemCounts()
    {
        using (Play play = InLevel(playerLevel: 12))
        {
            Assert.Equal("30", Hud("txtMove"));
            Assert.Equal("0", Hud("txtScore"));
            Assert.Equal("10", Hud("txtGoalAmout1", UnityEngine.Object.FindObjectOfType<UIIngameTopGoal>().viewGoalItems[1]));
            // The punch gun starts at 3, the count the item tests work down from.
            Assert.Equal("3", Hud("txtCount", HardItem(2)));
        }
    }

    [Fact]
    public void TheFreeLifePopupGrantsAnHourOfFreeLives()
    {
        using (Play play = InLevel())
        {
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_FREELIFE_POPUP);
            play.Run(1f);
            // Queuing IN_GAME_FREELIFE_POPUP shows the popup whose state is
            // IN_GAME_FREE_Life_POPUP, which is a different constant.
            Assert.Equal(POPUP_DEFINE.IN_GAME_FREE_Life_POPUP, POPUP_DEFINE.POPUP_STATE);
            Assert.Equal(1, Singleton<LifeManager>.Instance.isFreeLife);
        }
    }

    /// <summary>As a player signed in with Facebook who let the game see their friends.</summary>
    static void FacebookFriends(Play play)
    {
        // The empty Subscribe starts the login observable; the half second below lets it finish.
        Singleton<FacebookManager>.Instance.FBLogInWithFriendsPermissions("test").Subscribe(_ => { });
        play.Run(0.5f);
        Assert.True(Singleton<FacebookManager>.Instance.Permission_User_Friends);
    }

    [Fact]
    public void AskingFriendsForLivesSendsThemARequest()
    {
        using (Play play = InLevel())
        {
            FacebookFriends(play);
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_ASK_LIFE_POPUP);
            play.Run(1f);
            // A friend count other than "0" shows that the friends list reached the popup.
            Assert.NotEqual("0", PopupSingleton<InGameAskLifePopup>.Instance.txtFriendCount.text);
            Click(play, "buttonSend");
            // Sending the request closes the popup and leaves the state at 0.
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void FriendsInvitedFromTheInvitePopup()
    {
        using (Play play = InLevel())
        {
            FacebookFriends(play);
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_INVITE_POPUP);
            play.Run(1f);
            Assert.NotEmpty(PopupSingleton<InGameInvitePopup>.Instance.GetComponentsInChildren<InviteListItem>());
            Click(play, "buttonInvite");
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void AFriendsLifeIsTakenFromTheMessagePopup()
    {
        using (Play play = InLevel())
        {
            FacebookFriends(play);
            // A single life message from a friend is queued on the server before the popup opens.
            play.Server.State.messages.Add(new GameServerStandIn.Message { mid = 1, type = "life", fb_uid = "1001", name = "Ann" });
            SpendLives();
            POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_MESSAGE_POPUP);
            play.Run(1f);
            // Single throws unless exactly one message row exists.
            MessageItem row = PopupSingleton<InGameMessagePopup>.Instance.GetComponentsInChildren<MessageItem>().Single();
            Assert.Equal("Ann", row.txtSender.text);
            // The accept button is invoked directly, without Click's wait and visibility check.
            row.btnAccept.onClick.Invoke();
            play.Run(1f);
            // Lives were spent to 0, so taking the message leaves exactly 1.
            Assert.Equal(1, Singleton<LifeManager>.Instance.life);
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE); // the last message taken closes the popup
        }
    }

    [Fact]
    public void ATreasureLevelIsPlayedFromTheTreasureBoxInfo()
    {
        using (Play play = InLevel())
        {
            Singleton<NetworkManager>.Instance.SendCheckTreasure(); // get_tbox_info
            play.Run(1f);
            // The treasure info must include the box with gid 10 and a first reward of 300.
            Assert.Contains(Singleton<NetworkManager>.Instance.tBoxRewardList, r => r.gid == 10 && r.reward_1_num == 300);
            GameGlobalData.NowPlayTreasureLevel = 1;
            POPUP_DEFINE.Add(POPUP_DEFINE.TREASUREBOX_LEVELINFO_POPUP);
            // Keeps a reference to the current board. After Unity destroys it, comparing it to
            // null is true, which marks the reload.
            GameObject board = GameObject.Find("BlockBoard");
            Click(play, "OnClickPlay"); // a life, game_start_tbox, then the level anew
            WaitFor(play, () => board == null && GameObject.Find("BlockBoard") != null);
            // Playing the treasure level spends one life, leaving 4.
            Assert.Equal(4, Singleton<LifeManager>.Instance.life);
        }
    }

    [Fact]
    public void TheClearPopupKeepsTheTrophyOfTheScore()
    {
        using (Play play = InLevel())
        {
            // A trophy is set before the clear, and the popup's private starPoint must not end up
            // 0.
            Singleton<HomeStoryGlobalDataStorage>.Instance.lastLevelTrophy = 1;
            EndTurn(play, true);
            WaitFor(play, () => POPUP_DEFINE.POPUP_STATE == POPUP_DEFINE.LEVEL_CLEAR_POPUP);
            Assert.NotEqual(0, Field<LevelClearPopup>("starPoint").GetValue(PopupSingleton<LevelClearPopup>.Instance));
        }
    }
}
