using System;
using System.Linq;
using GameServerStandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class LobbyTests
{
    /// <summary>A returning player at level (server state) logs in as Login does and enters the lobby.</summary>
    static Play EnterLobby(int level = 5, long welcomeBackAt = 0)
    {
        // One second lets the Login scene come up with its consent popup before Consent answers
        // it.
        var play = new Play();
        play.Run(1f);
        play.Consent();
        // The level and welcome-back time are written into the server state inside the auth
        // callback, right before game init is requested, so the init that follows reads them; no
        // title button is pressed.
        Singleton<NetworkManager>.Instance.proxy.SendCheckAuth(ok =>
        {
            play.Server.State.game_level = level;
            play.Server.State.welcomeback_at = welcomeBackAt;
            NetworkManager.Instance.SendGameInit(string.Empty, false, 0, null);
        });
        // Polls in 0.1 s steps for at most 10 simulated seconds; if the data never initializes,
        // the loop ends without failing and the later steps run on whatever has loaded.
        for (int i = 0; i < 100 && !GameDataManager.IsDataInitialized(); i++) play.Run(0.1f);
        // Level data is cached and lives are started before the Lobby scene loads; the 2 s run
        // lets the scene finish and queue its entry popups.
        Singleton<GameDataManager>.Instance.CompareAndUpdateCachedLevelDataFile(GameDataManager.GameData.newLevelsInfo);
        Singleton<LifeManager>.Instance.StartLifeManager();
        SceneManager.LoadScene("Lobby");
        play.Run(2f);
        return play;
    }

    static bool Click(string name)
    {
        // Only an active button with an exact name match counts, and with several matches the
        // first found is pressed. A missing or hidden button returns false rather than throwing,
        // so callers can assert on the result or ignore it.
        var b = UnityEngine.Object.FindObjectsOfType<Button>(false).FirstOrDefault(x => x.name == name && x.gameObject.activeInHierarchy);
        if (b == null) return false;
        b.Press();
        return true;
    }

    [Fact]
    public void MapShowsStagesFromPlayersLevel()
    {
        using (var play = EnterLobby(5))
        {
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
            // Ball index i shows level i+1, as the "13" at index 12 shows. So index 4 is level 5,
            // the player's level, and index 5 is the first locked ball.
            var stage = UnityEngine.Object.FindObjectsOfType<Stage>(false).First(x => x.currentStageNumber == 1);
            Assert.Equal(15, stage.listLevelBalls.Count);
            // Levels up to the player's are open, later ones and those past the last level are locked.
            Assert.True(stage.listLevelBalls[4].btnLevelBall.interactable);
            Assert.False(stage.listLevelBalls[5].btnLevelBall.interactable);
            Assert.False(stage.listLevelBalls[12].btnLevelBall.interactable);
            Assert.Equal("13", stage.listLevelBalls[12].txt.text);

            // Single() requires exactly one active mini map slot, stage 1. Moving to it closes the
            // map again within the 2 s run.
            Assert.True(Click("ShowMap"));
            play.Run(1f);
            var map = Singleton<MiniMap>.Instance;
            Assert.True(map.@switch.activeSelf);
            var slot = UnityEngine.Object.FindObjectsOfType<MiniMapSlot>(false).Single();
            Assert.Equal("1", slot.txtStage.text);
            slot.OnMoveToClick();
            play.Run(2f);
            Assert.False(map.@switch.activeSelf);
        }
    }

    static bool Open<T>() where T : MonoBehaviour
    {
        // The field is looked up as an instance field named Switch, public or not. A popup type
        // without one leaves f null and makes the next line throw. The field's activeSelf is what
        // the tests treat as the popup being shown.
        var f = typeof(T).GetField("Switch", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
        return ((GameObject)f.GetValue(PopupSingleton<T>.Instance)).activeSelf;
    }

    [Fact]
    public void LevelBallOpensLevelInfoAndPlayStartsTheLevel()
    {
        using (var play = EnterLobby(5))
        {
            // Clears the notice queued at entry so it does not cover the level info popup.
            CloseAll(play);
            Assert.True(UiCommands.Run(new[] { "ball", "4" }));
            play.Run(1f);
            Assert.True(Open<LevelInfoPopup>());
            var ui = PopupSingleton<LevelInfoPopup>.Instance.uiLevelInfo;
            Assert.Equal(4, GameGlobalData.NowPlayLevel);
            Assert.Equal("5", ui.listGoals[0].txtCount.text);   // goal_data "opb_5/b2_12"
            Assert.Equal("12", ui.listGoals[1].txtCount.text);
            Assert.True(ui.NormalLevelPivot.activeSelf);
            Assert.False(ui.btnChallenge.gameObject.activeSelf);
            // The +3 moves booster toggles: the first click selects, the second deselects, and the
            // third selects again. After two clicks the flag is false; after the third it is true
            // once the 0.5 s run applies it.
            Assert.True(Click("ItemButtonMove3"));
            Assert.True(Click("ItemButtonMove3"));   // deselect, then select again
            Assert.False(GameGlobalData.UseStartItemRocket);
            Assert.True(Click("ItemButtonMove3"));
            play.Run(0.5f);
            Assert.True(GameGlobalData.UseStartItemRocket);
            var loading = PopupSingleton<LoadingPopup>.Instance;
            // The third tip object (index 2) of the loading popup is polled in 0.1 s steps for up
            // to 3 s.
            Assert.True(Click("btnPlay"));
            for (int i = 0; i < 30 && !loading.roading[2].activeSelf; i++) play.Run(0.1f);
            Assert.True(loading.roading[2].activeSelf);   // tip 3, for levels 4 to 10
            play.Run(3f);
            // Starting the level takes one life, from the full 5 to 4, and the server counts one
            // play of level 4.
            Assert.Equal(4, Singleton<LifeManager>.Instance.life);
            Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
            Assert.Equal(4, GameGlobalData.NowPlayLevel);
            Assert.Equal(1, play.Server.State.levels[4].play);
        }
    }

    /// <summary>A level-1 player plays level 1 from the map, wins it and closes the clear popup: back in the lobby,
    /// whose user_info already has the server's level 2.</summary>
    static Play ClearFirstLevel()
    {
        // Only ball 1 is open, and the tutorial runs on entering it. Each wait is a fixed span for
        // scene loads, the tutorial and the clear sequence.
        Play play = EnterLobby(1);
        CloseAll(play);
        UiCommands.Run(new[] { "ball", "1" });
        play.Run(1f);
        Click("btnPlay");
        play.Run(8f);
        BoardCommands.Tap(0, 8);   // the tutorial's pair
        play.Run(3f);
        BoardTests.WinByPairs(play);
        play.Run(20f);
        // Close is asserted here, so a clear popup that never showed fails inside the helper
        // rather than in a later check.
        Assert.True(Click("Close"));
        play.Run(8f);
        return play;
    }

    [Fact]
    public void ClearedLevelMovesToNextLevelAndOpensItsInfo()
    {
        using (var play = ClearFirstLevel())
        {
            // Level 1 to 2 comes from the server's reply to the clear.
            Assert.Equal(2, NetworkManager.Instance.userInfo.game_level);
            Assert.True(Open<ReviewPopup>());   // the review prompt, then the next level's info
            // Four stars followed by buttonRate store REVIEW_STATE_WRITE_COMPLETE locally, which
            // is checked last, and let the queued level info show.
            Assert.True(Click("OnStarClick4"));
            Assert.True(Click("buttonRate"));
            play.Run(1f);
            Assert.True(Open<LevelInfoPopup>());
            Assert.Equal(2, GameGlobalData.NowPlayLevel);
            Assert.Equal(GameConstant.REVIEW_STATE_WRITE_COMPLETE, Singleton<LocalDataManager>.Instance.GetWriteReviewState());
        }
    }

    [Fact]
    public void LevelInfoMarksHardLevelsAndOffersChallengeAtThreeStars()
    {
        using (var play = EnterLobby(9))
        {
            CloseAll(play);
            // The ui object is taken once, so both opens below are checked on the same instance.
            var ui = PopupSingleton<LevelInfoPopup>.Instance.uiLevelInfo;
            UiCommands.Run(new[] { "ball", "7" });   // hard_level_list: gid 7
            play.Run(1f);
            Assert.True(ui.HardLevelPivot.activeSelf);
            Assert.True(ui.uiBoosterUFO.goBestItem.activeSelf);   // best_iid 6
            // The popup must be closed before ball 3 is opened, so the second set of checks reads
            // a new show.
            Click("btnClose");
            play.Run(1f);
            Assert.False(Open<LevelInfoPopup>());
            // A 3-star ranking for level 3 is added straight to the local game data, with no
            // server call. That is enough for the challenge button to show, and level 3 is not
            // marked hard.
            GameDataManager.GameData.gameLevelRankingList.Add(new GameRank_Json { gid = 3, star_point = 3 });
            UiCommands.Run(new[] { "ball", "3" });
            play.Run(1f);
            Assert.False(ui.HardLevelPivot.activeSelf);
            Assert.True(ui.btnChallenge.gameObject.activeSelf);
        }
    }

    [Fact]
    public void BoosterNotOwnedLeadsToLobbyItemShop()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            // With none of item 8 owned, the +3 moves click opens the lobby item shop on item 8
            // instead of selecting the booster, and the level info popup closes.
            NetworkManager.Instance.userInfo.myItemList.Find(x => x.iid == 8).item_cnt = 0;
            UiCommands.Run(new[] { "ball", "4" });
            play.Run(1f);
            Assert.True(Click("ItemButtonMove3"));
            play.Run(1f);
            Assert.False(GameGlobalData.UseStartItemRocket);
            Assert.False(Open<LevelInfoPopup>());
            Assert.Equal(8, PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem);
            Assert.True(POPUP_DEFINE.IsContain(POPUP_DEFINE.LEVEL_INFO_POPUP));   // level info comes back after the shop
        }
    }

    [Fact]
    public void NoLifeOpensFreeLifePopup()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            // Taking MAX_LIFE lives leaves zero, whatever the current count is up to that maximum.
            for (int i = 0; i < LifeManager.MAX_LIFE; i++) Singleton<LifeManager>.Instance.RemoveOneLife();
            UiCommands.Run(new[] { "ball", "2" });
            play.Run(1f);
            // At zero lives, Play opens the free life popup instead of starting the level.
            Click("btnPlay");
            play.Run(3f);
            Assert.True(Open<FreeLifePopup>());
            Assert.Equal(1, Singleton<LifeManager>.Instance.isFreeLife);   // an hour of unlimited lives, the first time
            Assert.True(Click("Close"));
            play.Run(2f);
            Assert.True(Open<LevelInfoPopup>());   // queued under the free life popup
            // With free lives on, starting the level takes none: the count stays 0 and Ingame
            // loads.
            Click("btnPlay");
            play.Run(3f);
            Assert.Equal(0, Singleton<LifeManager>.Instance.life);
            Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
            // After the quit, Restart brings the player back to the lobby. The flag is still 1,
            // and the timer text starting with "59:" shows that less than an hour is left.
            EngineLoop.Quit();   // the host's quit; the hour goes on at the next start
            Restart(play);
            Assert.Equal(1, Singleton<LifeManager>.Instance.isFreeLife);
            Assert.StartsWith("59:", Singleton<Lobby>.Instance.txtLifeTime.text);
        }
    }

    [Fact]
    public void NoLifeAfterTheFreeOneOpensLifeShop()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            // Marks the first zero-life free hour as already earned, so at zero lives the life
            // shop opens instead and isFreeLife stays 0.
            NetworkManager.Instance.SetEarnFreeLifeForFirstZeroLife();
            for (int i = 0; i < LifeManager.MAX_LIFE; i++) Singleton<LifeManager>.Instance.RemoveOneLife();
            UiCommands.Run(new[] { "ball", "2" });
            play.Run(1f);
            Click("btnPlay");
            play.Run(3f);
            Assert.True(Open<LifeShopPopup>());
            Assert.Equal(0, Singleton<LifeManager>.Instance.isFreeLife);
        }
    }

    [Fact]
    public void LivesComeBackOverTimeAndShowInTopBar()
    {
        using (var play = EnterLobby(5))
        {
            var lives = Singleton<LifeManager>.Instance;
            // Two removals from 5 leave 3. Each LIFE_CHARGE_TIME of run time then adds one: 3 to 4
            // to 5, and the top bar text follows.
            lives.RemoveOneLife();
            lives.RemoveOneLife();
            play.Run(1f);
            Assert.Equal("3", Singleton<Lobby>.Instance.txtLife.text);
            play.Run(LifeManager.LIFE_CHARGE_TIME);
            Assert.Equal(4, lives.life);
            play.Run(LifeManager.LIFE_CHARGE_TIME);
            Assert.Equal(5, lives.life);
            Assert.Equal("5", Singleton<Lobby>.Instance.txtLife.text);
            // The coin text is the plain ToString of userInfo.coin.
            Assert.Equal(NetworkManager.Instance.userInfo.coin.ToString(), Singleton<Lobby>.Instance.txtCoin.text);
            CloseAll(play);
            // At full lives, the life button opens LifeFullPopup.
            Assert.True(Click("LifeButton"));
            play.Run(1f);
            Assert.True(Open<LifeFullPopup>());
            // Unlimited lives: no life is taken until the time is over.
            lives.InitLifeTick();
            // isFreeLife 1 with freeFeedTime 600 sets 600 s of free lives by hand. RemoveOneLife
            // then leaves 5, and 601 s of run time ends the period.
            lives.isFreeLife = 1;
            lives.freeFeedTime = 600;
            lives.RemoveOneLife();
            Assert.Equal(5, lives.life);
            play.Run(601f);
            Assert.Equal(0, lives.isFreeLife);
        }
    }

    [Fact]
    public void OptionTogglesAreKeptAndBackKeyClosesThenAsksToQuit()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            Assert.True(Click("OptionButton"));
            play.Run(1f);
            Assert.True(Open<OptionPopup>());
            // Each click turns its setting off, so both values read 1.
            Assert.True(Click("SoundOnButton"));
            Assert.True(Click("HintOnButton"));
            play.Run(0.5f);
            // Stored inverted (1 = off), as Login reads them at the next start.
            Assert.Equal(1, Singleton<LocalDataManager>.Instance.GetBgmData());
            Assert.Equal(1, Singleton<LocalDataManager>.Instance.GetHintData());
            // The hidden test button stays inactive for an ordinary account.
            Assert.False(PopupSingleton<OptionPopup>.Instance.TestButton.activeInHierarchy);
            // Escape closes the top popup, here the options.
            Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
            Assert.False(Open<OptionPopup>());
            // A listed test account gets the hidden test button; five touches turn the cheats on.
            NetworkManager.Instance.userInfo.ca_uid = "1000003";
            Click("OptionButton");
            play.Run(1f);
            // Each of the five touches asserts that the test button is still active.
            for (int i = 0; i < 5; i++) Assert.True(Click("TestButton"));
            Assert.True(Singleton<Lobby>.Instance.CheatGameObj.activeSelf);
            Assert.True(GameGlobalData.isRealServerCheat);
            // The flag lives on the static GameGlobalData, so it is set back by hand here.
            GameGlobalData.isRealServerCheat = false;
            // The first Escape closes the options; the second, with no popup open, opens the quit
            // popup.
            Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
            Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
            Assert.True(Open<QuitPopup>());
        }
    }

    [Fact]
    public void EntryQueueShowsNoticeThenWelcomeBackWithTheirRewards()
    {
        using (var play = EnterLobby(5, welcomeBackAt: 1))
        {
            // Both were queued at entry; the dispatcher shows one after the other.
            Assert.True(Open<NoticePopup>());
            // Coins and the count of item 2 are read before claiming, so the rewards are checked
            // as differences.
            int coins = NetworkManager.Instance.userInfo.coin;
            int items = NetworkManager.Instance.userInfo.myItemList.Find(x => x.iid == 2).item_cnt;
            Assert.True(Click("BtnOK"));   // set_notice: 100 coins and an item 2
            play.Run(2f);
            Assert.False(Open<NoticePopup>());
            // Claiming the notice empties the notice list.
            Assert.Empty(GameGlobalData.noticeInfo.listNoticeInfos);
            Assert.Equal(coins + 100, NetworkManager.Instance.userInfo.coin);
            Assert.Equal(items + 1, NetworkManager.Instance.userInfo.myItemList.Find(x => x.iid == 2).item_cnt);
            Assert.True(Open<MothersDayWelcomePopup>());
            Assert.True(Click("BtnClaim"));   // set_welcomeback_reward: 200 coins
            play.Run(3f);
            Assert.False(Open<MothersDayWelcomePopup>());
            // The two rewards add up to 100 + 200 = 300 coins. The server's welcomeback_at returns
            // to 0, so the welcome-back is not offered again.
            Assert.Equal(coins + 300, NetworkManager.Instance.userInfo.coin);
            Assert.Equal(0, play.Server.State.welcomeback_at);
        }
    }

    [Fact]
    public void ReviewAfterAClearLeadsToSorryThenContestAndFacebookPopups()
    {
        using (var play = ClearFirstLevel())
        {
            Assert.True(Open<ReviewPopup>());   // back from a cleared level
            // The queue gives the popup added last first.
            POPUP_DEFINE.Add((int)POPUP_NUMBER.CONTEST);
            Assert.True(Click("OnCloseClick"));   // "not now" queues the sorry popup
            play.Run(1f);
            // Queue trace: the level info was queued at the clear, CONTEST was added on top of it,
            // and closing the review added the sorry popup on top. They show as sorry, contest,
            // then level info.
            Assert.True(Open<ReviewSorryPopup>());
            Assert.True(Click("OnLaterClick"));
            play.Run(1f);
            Assert.True(Open<TrophyContestPopup>());
            Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
            Assert.False(Open<TrophyContestPopup>());
            Assert.True(Open<LevelInfoPopup>());   // the next level's info, queued under the review
            Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
            // Added with an empty queue, the Facebook login success popup shows within the 1 s
            // run.
            POPUP_DEFINE.Add(PopupList.PopupIndex.FBLOGINSUC);
            play.Run(1f);
            Assert.True(Open<FBLoginSuccessPopup>());
        }
    }

    [Fact]
    public void TestIntroPlaysTheLevelItAsksTheServerForAndLoadingSceneGoesToLobby()
    {
        using (var play = EnterLobby(5))
        {
            // The TestIntro scene takes a level number in its input field, and ending the edit
            // with "4" starts that level.
            SceneManager.LoadScene("TestIntro");
            play.Run(0.1f);
            GameObject.Find("_inputLevel").GetComponent<InputField>().onEndEdit.Invoke("4");
            play.Run(2f);
            Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
            // Level 4's board (the player is at level 5): its goals and its five pinatas.
            Assert.Equal("opb:5 b2:12", string.Join(" ", Singleton<IngameDataStorage>.Instance.collectGoals.Select(g => g.Key + ":" + g.Value)));
            // The ?. skips slots without a block, and == true counts those as non-matches.
            Assert.Equal(5, Singleton<MapDataManager>.Instance.GetAllSlots().Count(s => s.getBlock()?.code.StartsWith("opb") == true));

            CustomSceneManager.ChangeScene("Lobby", "Loading");   // as the in-game Test.LevelStart does
            play.Run(0.5f);
            // ChangeScene goes through Loading: Loading is active at 0.5 s, and Lobby by 2 s.
            Assert.Equal("Loading", SceneManager.GetActiveScene().name);
            play.Run(1.5f);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void LevelInfoShowsTheBoosterTutorialAtItsUnlockLevel()
    {
        using (var play = EnterLobby(2))
        {
            CloseAll(play);
            // As in BoosterNotOwnedLeadsToLobbyItemShop, none of item 8 is owned, which would
            // normally send the click to the shop.
            NetworkManager.Instance.userInfo.myItemList.Find(x => x.iid == 8).item_cnt = 0;
            UiCommands.Run(new[] { "ball", "2" });   // tutorial_list: gid 2, location 2 (level info), item 8
            play.Run(1f);
            var ui = PopupSingleton<LevelInfoPopup>.Instance.uiLevelInfo;
            Assert.True(ui.goTutorial.activeInHierarchy);
            Assert.Equal("Try a free +3 Moves booster: tap it!", ui.txtTutorialDesc.text);
            Assert.True(Click("ItemButtonMove3"));   // free in the tutorial, though none is owned
            play.Run(0.5f);
            Assert.True(GameGlobalData.UseStartItemRocket);
            // Using the booster hides the tutorial.
            Assert.False(ui.goTutorial.activeSelf);
            Click("btnClose");
            play.Run(1f);
            UiCommands.Run(new[] { "ball", "1" });   // only at the player's own level
            play.Run(1f);
            Assert.False(ui.goTutorial.activeSelf);
        }
    }

    static OptionPopup Options(Play play)
    {
        // Clears popups first so the option button can be reached. The click is asserted, and the
        // popup singleton is returned either way.
        CloseAll(play);
        Assert.True(Click("OptionButton"));
        play.Run(1f);
        return PopupSingleton<OptionPopup>.Instance;
    }

    static void Restart(Play play)
    {
        // Three seconds cover the relaunch through login. The scene check makes any restart that
        // ends outside the lobby fail at once.
        play.Restart();
        play.Run(3f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ChosenLanguageIsKeptAfterRestart()
    {
        using (var play = EnterLobby(5))
        {
            var option = Options(play);
            Assert.True(Click("OnLanguageButtonClick"));
            // langToggles and langCodes run in parallel: the toggle at a code's index belongs to
            // that language.
            Assert.True(option.langToggles[option.langCodes.IndexOf(Singleton<LocaleManager>.Instance.LocaleCode)].isOn);
            Assert.True(Click("Language_ko"));
            play.Run(1f);
            Assert.Equal(LocaleManager.LOCALE_CODE.ko, Singleton<LocaleManager>.Instance.LocaleCode);
            Assert.True(option.langToggles[option.langCodes.IndexOf(LocaleManager.LOCALE_CODE.ko)].isOn);
            // Choosing a language closes the language list.
            Assert.False(option.languagePopup.activeSelf);
            Restart(play);
            Assert.Equal(LocaleManager.LOCALE_CODE.ko, Singleton<LocaleManager>.Instance.LocaleCode);
        }
    }

    [Fact]
    public void FacebookLoginFromOptionsIsKeptAfterRestart()
    {
        using (var play = EnterLobby(5))
        {
            Options(play);
            Commands.Run(new[] { "network", "off" });
            Assert.True(Click("FacebookButton"));   // offline: the connection-lost notice, then the options again
            play.Run(2f);
            Assert.True(Open<InGameConnectionLostPopup>());
            Assert.True(Click("Close"));
            play.Run(2f);
            // After the notice is closed, the options popup is back on top.
            Assert.True(Open<OptionPopup>());
            Commands.Run(new[] { "network", "on" });
            Assert.True(Click("FacebookButton"));
            play.Run(3f);
            // With the network back, the same button logs in with Facebook.
            Assert.True(Singleton<FacebookManager>.Instance.isFBLogin);
            Restart(play);
            var option = Options(play);
            Assert.True(Singleton<FacebookManager>.Instance.isFBLogin);
            Assert.Equal("Log out", option.FaceBookText.text);
            // After the restart the button reads "Log out", and the uid line shows the server's
            // fb_uid.
            Assert.Equal("FB UID : " + play.Server.State.fb_uid, option.FB_UidText.text);
        }
    }

    [Fact]
    public void LivesRefillForTheTimeTheGameWasClosed()
    {
        using (var play = EnterLobby(5))
        {
            for (int i = 0; i < 3; i++) Singleton<LifeManager>.Instance.RemoveOneLife();   // 2 left, the next in 1200 s
            // Closed for two periods and 100 s more, as the phone's clock tells at the next start.
            PlayerPrefs.SetInt("LIFE_SAVED_AT", PlayerPrefs.GetInt("LIFE_SAVED_AT") - 2 * LifeManager.LIFE_CHARGE_TIME - 100);
            Restart(play);
            // The range 1090 to 1100 allows for the run time after the restart.
            Assert.Equal(4, Singleton<LifeManager>.Instance.life);
            Assert.InRange(Singleton<LifeManager>.Instance.restTime, 1090, 1100);
            Assert.Equal("4", Singleton<Lobby>.Instance.txtLife.text);
        }
    }

    [Fact]
    public void AWonLevelCountsWhatItCollectedTowardTheQuests()
    {
        using (var play = EnterLobby(2))
        {
            CloseAll(play);
            UiCommands.Run(new[] { "ball", "1" });   // goals b1_10/b2_10; quests q1 b1, q2 b2, q3 ow
            play.Run(1f);
            Click("btnPlay");
            play.Run(8f);
            BoardTests.WinByPairs(play);
            play.Run(20f);
            // The server counts 10 b1 and 10 b2 toward the first two quests, leaves the third at
            // 0, and the client's first quest shows the same 10.
            Assert.Equal(new[] { 10, 10, 0 }, play.Server.State.quests.Select(q => q.process_value));
            Assert.Equal(10, NetworkManager.Instance.questInfoList[0].process_value);
        }
    }

    [Fact]
    public void LeagueButtonShowsTheWorldRanksAndLevelInfoTheFriendsOnThatLevel()
    {
        using (var play = EnterLobby(5))
        {
            Options(play);
            Assert.True(Click("FacebookButton"));   // friends at levels 9, 6 and 3
            play.Run(3f);
            CloseAll(play);
            Assert.True(Click("leagueButton"));
            play.Run(1f);
            // By level (below 9 and 6), gold and crystal trophies (none yet).
            Assert.Equal(new[] { "3", "4", "4" }, PopupSingleton<RankingPopup>.Instance.txtWorldRanks.Select(t => t.text));
            CloseAll(play);
            UiCommands.Run(new[] { "ball", "4" });
            play.Run(1f);
            // Friends who have reached level 4 are ranked by level, 9 then 6; the friend at level
            // 3 is left out, and the rest of the five rows are empty.
            Assert.Equal(new[] { "1. Alex Kim  9", "2. Brooke Lee  6", "", "", "" },
                PopupSingleton<LevelInfoPopup>.Instance.friendRankView.txtRows.Select(t => t.text));
        }
    }

    [Fact]
    public void ANewTreasureBoxIsAnnouncedThenTheMapAndTheNextBoxShow()
    {
        using (var play = EnterLobby(5))
        {
            CloseAll(play);
            Assert.False(POPUP_DEFINE.IsDisplayed());   // the box open at the first start is not announced
            play.Server.State.tbox_id = 2;   // the server opens the next box
            Restart(play);
            Assert.True(Open<TreasureOpenPopup>());
            Assert.True(Click("OKButton"));
            play.Run(3f);
            // Confirming the announcement shows the treasure map in the lobby and opens the reward
            // info.
            Assert.True(Singleton<Lobby>.Instance.TreasureMapObject.activeSelf);
            Assert.True(Open<TreasureRewardInfoPopup>());
            var box = PopupSingleton<TreasureRewardInfoPopup>.Instance;   // treasure level 1: box 5, 100 coins and an item
            // ObjText indices 1 and 3 hold the coin and item counts, and the item image shows the
            // first sprite in ItemImages.
            Assert.Equal(new[] { "x100", "x1" }, new[] { box.ObjText[1].text, box.ObjText[3].text });
            Assert.Equal(box.ItemImages[0], box.itemImage1.sprite);
            Restart(play);   // announced once
            Assert.False(POPUP_DEFINE.IsDisplayed());
        }
    }

    /// <summary>Claims the notice queued at entry and closes other popups with the back key.</summary>
    static void CloseAll(Play play)
    {
        // At most five rounds, each pressing BtnOK if it shows and otherwise sending Escape, then
        // running 1 s. Deeper popup queues are left open.
        for (int i = 0; i < 5 && POPUP_DEFINE.IsDisplayed(); i++)
        {
            if (!Click("BtnOK")) Input.SetKeyDown(KeyCode.Escape);
            play.Run(1f);
        }
    }
}
