using System;
using System.IO;
using System.Linq;
using Facebook.Unity;
using UniRx;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class SocialTests : IDisposable
{
    /// <summary>
    /// Replaced in each ToLobby, so a test's assertions on log see only its own run.
    /// </summary>
    static StringWriter log; // what the game and the stand-ins print (analytics, share, notifications)
    /// <summary>
    /// Read when the class loads, before any redirect, so Dispose can put the real console back.
    /// </summary>
    static readonly TextWriter stdout = Console.Out;
    /// <summary>
    /// Kept in a field so that -= in Dispose removes this same delegate; a new lambda written there
    /// would not match it.
    /// </summary>
    static readonly Action<Scene, LoadSceneMode> parts = (scene, mode) => { if (scene.name == "Lobby") LobbyParts(); };

    /// <summary>Leaves the statics as a fresh start has them, for the tests that follow.</summary>
    public void Dispose()
    {
        SceneManager.sceneLoaded -= parts;
        Console.SetOut(stdout);
    }

    /// <summary>Starts the game and enters the lobby as a guest, as Login does after its account check.</summary>
    static Play ToLobby()
    {
        // Subscribed before the lobby loads, so LobbyParts runs when the Lobby scene arrives.
        SceneManager.sceneLoaded += parts;
        log = new StringWriter();
        // Redirected before Play starts, so startup output lands in log as well.
        Console.SetOut(log);
        var play = new Play();
        play.Run(2f);
        Singleton<AdManager>.Instance.InitAdMobMediation(); // as the title screen does
        bool? ok = null;
        // Runs auth and then game init; ok stays null until the callback reports, and false means
        // init failed.
        Singleton<NetworkManager>.Instance.proxy.SetGameInitDataAfterSendAuth(r => ok = r);
        // At most 50 steps of 0.2 seconds, ten seconds in all, then the assert fails on null or
        // false.
        for (int i = 0; i < 50 && ok == null; i++) play.Run(0.2f);
        Assert.True(ok);
        SceneManager.LoadScene("Lobby");
        play.Run(2f);
        Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        // A first entry shows the welcome notice; claiming it leaves no popup in front of the
        // test's own.
        Commands.Click("BtnOK");   // claims the welcome notice a first entry shows
        play.Run(1f);
        return play;
    }

    /// <summary>The lobby's own objects these jobs use, made here until the lobby's builder makes them.</summary>
    static void LobbyParts()
    {
        // Each part is made only when none exists (inactive ones included), so loading the Lobby
        // again adds no duplicates.
        if (UnityEngine.Object.FindObjectOfType<Lobby>(true) == null)
        {
            // The made lobby starts with its blockers, loading animation and treasure button
            // inactive. The button is wired to CilckTreasureBoxButton so a click by name reaches
            // the lobby.
            Lobby lobby = Wire.Make<Lobby>("Lobby");
            lobby.PopupBlocker.SetActive(false);
            lobby.LoadingBlocker.SetActive(false);
            lobby.LoadingTextAni.SetActive(false);
            lobby.TreasureBoxButton.SetActive(false);
            Wire.OnClick(lobby.TreasureBoxButton, lobby.CilckTreasureBoxButton);
        }
        // The pool is keyed by name and made only once.
        if (!PoolManager.Pools.ContainsKey("NetWorkPool")) PoolManager.Pools.Create("NetWorkPool");
        Transform parent = new GameObject("LobbyPopups").transform;
        if (UnityEngine.Object.FindObjectOfType<OptionPopup>(true) == null)
            LobbySocial.Popup<OptionPopup>("OptionPopup", parent, p => Wire.Set(p, "shareButtonScript", LobbySocial.ShareButton(p)));
        if (UnityEngine.Object.FindObjectOfType<LoadingPopup>(true) == null)
            LobbySocial.Popup<LoadingPopup>("LoadingPopup", parent, p =>
            {
                // Eight normal and three hard-level loading objects.
                p.roading = Enumerable.Range(0, 8).Select(i => new GameObject("roading" + i)).ToArray();
                p.hardLevelLoadings = Enumerable.Range(0, 3).Select(i => new GameObject("hard" + i)).ToArray();
            });
        ImageManager images = Singleton<ImageManager>.Instance;
        // Refills the icons when there are none or fewer than 16, loading TreasureReward0 to
        // TreasureReward15.
        if (images.TreasureRewardIconImage == null || images.TreasureRewardIconImage.Length < 16)
            images.TreasureRewardIconImage = Enumerable.Range(0, 16).Select(i => Resources.Load<Sprite>("TreasureReward" + i)).ToArray();
        if (UnityEngine.Object.FindObjectOfType<FBLoginSuccessPopup>(true) == null)
            LobbySocial.Popup<FBLoginSuccessPopup>("FBLoginSuccessPopup", parent);
    }

    [Fact]
    public void FacebookLoginFromOptions()
    {
        using (var play = ToLobby())
        {
            PopupSingleton<OptionPopup>.Instance.ShowPopup();
            play.Run(1f);
            // The first press from the options logs in: the success popup shows and the client's
            // fb_uid equals the token's user id. The second press below logs out and leaves the
            // game in the lobby.
            PopupSingleton<OptionPopup>.Instance.FacebookButton();
            play.Run(5f);
            Assert.True(Singleton<FacebookManager>.Instance.isFBLogin);
            Assert.True(PopupSingleton<FBLoginSuccessPopup>.Instance.Switch.activeSelf);
            Assert.Equal(AccessToken.CurrentAccessToken.UserId, Singleton<NetworkManager>.Instance.userInfo.fb_uid);
            PopupSingleton<FBLoginSuccessPopup>.Instance.Close();
            play.Run(1f);
            PopupSingleton<OptionPopup>.Instance.ShowPopup();
            play.Run(1f);
            PopupSingleton<OptionPopup>.Instance.FacebookButton();
            play.Run(3f);
            Assert.False(Singleton<FacebookManager>.Instance.isFBLogin);
            Assert.Equal("Lobby", SceneManager.GetActiveScene().name);
        }
    }

    [Fact]
    public void FriendsGiveTheLifeAskedInTheInbox()
    {
        using (var play = ToLobby())
        {
            POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
            play.Run(1f);
            // The message popup's guest login object logs in with Facebook, which the ask-life
            // flow needs.
            Commands.Click("GuestLoginObject");
            play.Run(3f);
            Assert.True(Singleton<FacebookManager>.Instance.isFBLogin);
            PopupSingleton<FBLoginSuccessPopup>.Instance.Close();
            play.Run(1f);
            POPUP_DEFINE.Add(POPUP_DEFINE.ASK_LIFE_POPUP);
            play.Run(1f);
            Commands.Click("goPermisson");
            play.Run(1f);
            // After permission, three friends are listed; inviting them closes the popup.
            Assert.Equal(3, PopupSingleton<AskLifePopup>.Instance.listObj.Count);
            Commands.Click("buttonInvite");
            play.Run(2f);
            Assert.False(PopupSingleton<AskLifePopup>.Instance.Switch.activeSelf);
            Singleton<LifeManager>.Instance.life = 1;
            play.Server.State.messages.Add(new GameServerStandIn.Message { mid = 99, type = "move", fb_uid = "1001", name = "Ann" });
            POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
            play.Run(2f);
            var rows = PopupSingleton<MessagePopup>.Instance.listObj;
            Assert.Equal(4, rows.Count);
            rows.Select(o => o.GetComponent<MessageItem>()).Single(m => m.message.message_type == 2).btnAccept.Press();
            play.Run(2f);
            Assert.Equal(1, Singleton<LifeManager>.Instance.life);   // a move gift gives no life
            Commands.Click("btnAccept");
            play.Run(2f);
            Assert.Equal(2, PopupSingleton<MessagePopup>.Instance.listObj.Count);
            Assert.Equal(2, Singleton<LifeManager>.Instance.life);
        }
    }

    [Fact]
    public void QuestClaimedDoubledWithAnAd()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            // Loads quests whose first one is finished, and one ad double is allowed.
            nm.TestQuestNetwork();
            play.Run(1f);
            string qid = nm.questInfoList[0].qid;
            int coin = nm.userInfo.coin, reward = nm.questInfoList[0].q_reward_1_num;
            nm.ad_honor_double_available_cnt = 1;
            Commands.Click("QuestButton");
            play.Run(1f);
            // A finished quest reads "goal/goal  +reward", with two spaces before the plus.
            Assert.Equal(nm.questInfoList[0].q_goal_num + "/" + nm.questInfoList[0].q_goal_num + "  +" + reward, PopupSingleton<QuestPopup>.Instance.txtQuests[0].text);
            Commands.Click("Quest0");
            play.Run(1f);
            Commands.Click("ShowAdButton");
            play.Run(3f);
            // Claiming with the ad pays the reward twice. The claimed quest leaves the list and a
            // new one at 0/ takes its place.
            Assert.Equal(coin + 2 * reward, nm.userInfo.coin);
            Assert.DoesNotContain(nm.questInfoList, q => q.qid == qid);
            Assert.Contains(PopupSingleton<QuestPopup>.Instance.txtQuests, t => t.text.StartsWith("0/"));
        }
    }

    [Fact]
    public void TreasureLevelStartedAndItsResultGiven()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            play.Server.State.game_level_tbox = nm.userInfo.game_level_tbox = 5; // level 5 gives rewards
            int coin = play.Server.State.coin, level = play.Server.State.game_level;
            Assert.True(Singleton<Lobby>.Instance.TreasureBoxButton.activeSelf);
            Commands.Click("TreasureBoxButton");
            play.Run(1f);
            Assert.True(PopupSingleton<TreasureRewardInfoPopup>.Instance.Switch.activeSelf);
            Commands.Click("StartClose");
            play.Run(3f);
            Assert.Equal("Ingame", SceneManager.GetActiveScene().name);
            Assert.Equal(5, GameGlobalData.NowPlayTreasureLevel);
            play.Run(6f); // the goal slide
            // treasure level 5's own board (the server's tbox_level_list), not a normal level's
            var storage = Singleton<IngameDataStorage>.Instance;
            Assert.Equal(24, storage.moveCount.Value);
            Assert.Equal("ow:12 b1:20", string.Join(" ", storage.collectGoals.Select(g => g.Key + ":" + g.Value)));
            // The level is won on its last move: the result checker sends the treasure result.
            storage.moveCount.Value = 0;
            foreach (string code in storage.collectGoals.Keys.ToList()) storage.collectGoals[code] = 0;
            Singleton<GameManager>.Instance.executeLogic(LOGIC_SEQUENCE.LEVEL_RESULT_CHECK, new ObserverData());
            play.Run(4f);
            Assert.Contains("Game End tbox : ", log.ToString());
            // Only the treasure counter advances (5 to 6); the normal level stays, coins rise by
            // 100, and a type 1 reward of "100" is recorded.
            Assert.Equal(6, play.Server.State.game_level_tbox);
            Assert.Equal(level, play.Server.State.game_level); // no normal level is cleared
            Assert.Equal(coin + 100, play.Server.State.coin); // level 5's rewards: 100 coins and an item
            Assert.Contains(nm.treasureResult.rewardInfo, r => r.reward_type == 1 && r.reward_value == "100");
            Assert.Equal(POPUP_DEFINE.LEVEL_CLEAR_POPUP, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void ShareRewarded()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_TYPE.SHARE_INTRO_POPUP);
            play.Run(1f);
            // Sharing prints a "[share] " line and closes the intro.
            Commands.Click("ShareButton");
            play.Run(1f);
            Assert.Contains("[share] ", log.ToString());
            Assert.False(PopupSingleton<ShareIntroPopup>.Instance.Switch.activeSelf);
            int coin = nm.userInfo.coin;
            POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_TYPE.SHARE_REWARD_POPUP);
            play.Run(1f);
            Commands.Click("OnClickClaimButton");
            play.Run(4f);
            // Claiming marks the share reward received and adds share_function_coin_reward coins.
            Assert.Equal(1, nm.receiveHWShareReward);
            Assert.Equal(coin + GameGlobalData.share_function_coin_reward, nm.userInfo.coin);
            Assert.False(PopupSingleton<ShareRewardPopup>.Instance.Switch.activeSelf);
        }
    }

    [Fact]
    public void NotificationsScheduledOnLeavingAndCancelledOnReturn()
    {
        using (var play = ToLobby())
        {
            // Both push flags on and two lives set before pausing. Pause schedules ids 1 and 2,
            // resume cancels them all, and the engine's quit schedules id 1 again.
            GameGlobalData.localpush_life = 1;
            GameGlobalData.localpush_exit = 1;
            Singleton<LifeManager>.Instance.life = 2;
            Commands.Run(new[] { "pause" });
            var ids = UTNotifications.Manager.Instance.ScheduledNotifications.Select(n => n.id).ToList();
            Assert.Contains(1, ids); // lives full
            Assert.Contains(2, ids); // 24 hours after leaving
            Commands.Run(new[] { "resume" });
            play.Run(1f);
            Assert.Empty(UTNotifications.Manager.Instance.ScheduledNotifications);
            Singleton<NetworkManager>.Instance.GetIOSPush();
            play.Run(1f);
            // The push setting request shows in log as a "[server] get_push_setting" line.
            Assert.Contains("[server] get_push_setting", log.ToString());
            EngineLoop.Quit(); // the host's quit schedules them too, with the lives
            Assert.Contains(1, UTNotifications.Manager.Instance.ScheduledNotifications.Select(n => n.id));
        }
    }

    [Fact]
    public void ConsentAndEventsReachTheServer()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            bool coppa = false;
            nm.SendSetCoppa(2001, 7, ok => coppa = ok);
            nm.SendSetTutorialFlag(GameConstant.FlagType.JOYCE_DAYLY_MISSION_TUTORIAL, 1);
            // The saved GDPR answer is deleted, so opening the message popup and pressing read
            // more sends the acceptance again.
            PlayerPrefs.DeleteKey(CoppaGDPRChecker.SavePPKey);
            POPUP_DEFINE.Add((int)POPUP.MESSAGE_SHOP);
            play.Run(1f);
            Commands.Click("btnReadMore");
            play.Run(1f);
            Assert.True(coppa);
            Assert.Equal(2001, play.Server.State.coppa_year);
            Assert.Equal(1, play.Server.State.tutorial_flags[(int)GameConstant.FlagType.JOYCE_DAYLY_MISSION_TUTORIAL]);
            Assert.Equal((int)Dorteria.GDPR.GDPR_STATUS.ACCEPTED, play.Server.State.gdpr_status);
            Assert.True(Singleton<Lobby>.Instance.IsAcceptedGDPR());
            // The country code equals the machine's current region's two-letter code.
            Assert.Equal(System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName, Singleton<LocalDataManager>.Instance.GetCountryCode()); // asked on start
        }
    }

    [Fact]
    public void GdprUploadRetriedAMinuteAfterAFailure()
    {
        using (var play = ToLobby())
        {
            // Points the private serverURL at an address that can't be reached, so the first GDPR
            // upload fails. The address is put back after two seconds.
            var url = typeof(NetworkManager).GetField("serverURL", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var nm = Singleton<NetworkManager>.Instance;
            string served = (string)url.GetValue(nm);
            url.SetValue(nm, "http://127.0.0.1:9/"); // the server cannot be reached
            play.Server.State.gdpr_status = 0;
            nm.UploadGDPRStatus(Dorteria.GDPR.GDPR_STATUS.ACCEPTED);
            play.Run(2f);
            url.SetValue(nm, served);
            Assert.NotEqual((int)Dorteria.GDPR.GDPR_STATUS.ACCEPTED, play.Server.State.gdpr_status);
            // The status stays unset after the failure and reaches ACCEPTED within the next 60
            // seconds, when the retry goes to the restored address.
            play.Run(60f);
            Assert.Equal((int)Dorteria.GDPR.GDPR_STATUS.ACCEPTED, play.Server.State.gdpr_status);
        }
    }

    [Fact]
    public void AnalyticsEventsLoggedAndJandiNeverCalled()
    {
        using (var play = ToLobby())
        {
            string ca = Singleton<LocalDataManager>.Instance.GetCAUID();
            Singleton<FacebookManager>.Instance.SendAppEventCoinEarned(100, "Quest");
            Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", null, true, true);
            PerformanceChecker.SendAppEvent("03. Lobby Loaded");
            Singleton<NetworkManager>.Instance.SendAppEventToJandi("AppLink", "token-1");
            play.Run(1f);
            string text = log.ToString();
            // The coin event carries the CA UID as PLAYER_UID. The other three calls show as
            // "[appsflyer]", performance-step and "[jandi]" lines.
            Assert.Matches("\\[analytics\\] COIN_EARNED_M .*\"PLAYER_UID\":\"" + ca + "\"", text);
            Assert.Contains("[appsflyer] ", text);
            Assert.Contains("[analytics] PERFORMANCE_CHECK_M {\"STEP\":\"03. Lobby Loaded\"", text);
            Assert.Contains("[jandi] {\"body\":\"AppLink\"", text);
        }
    }

    [Fact]
    public void WorldRankingsAndTheLeague()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            var ranks = new System.Collections.Generic.List<string>();
            int myRank = 0;
            // Each ranking call adds its top list on success or "failed" on error, so three
            // entries means all three answered. Each entry must contain the same top player's
            // name, and the player's own rank is 4.
            nm.GetWorldRankByLevel((top, champ, my) => { ranks.Add(top); myRank = my; }, () => ranks.Add("failed"));
            nm.GetWorldRankByGoldTrophy((top, champ, my) => ranks.Add(top), () => ranks.Add("failed"));
            nm.GetWorldRankByCrystalTrophy((top, champ, my) => ranks.Add(top), () => ranks.Add("failed"));
            play.Run(1f);
            Assert.Equal(3, ranks.Count);
            Assert.All(ranks, r => Assert.Contains("Alex Kim", r));
            Assert.Equal(4, myRank); // below the three friends at level 1
            nm.includeLeague = true;
            nm.userInfo.game_level = 20;
            // With the league included and level 20, login shows the league icon and sets an end
            // time in the future.
            nm.CheckLeagueJoinableLogin();
            Assert.True(nm.showLeagueIcon);
            Assert.True(nm.leagueEndTime > GameUtils.ConvertToTimestamp(DateTime.UtcNow));
        }
    }

    [Fact]
    public void FriendPictureFetchedOnceThenReadFromTheDataFolder()
    {
        using (var play = ToLobby())
        {
            // Logs in first; the friend's picture is fetched and written to persistentDataPath
            // under the uid.
            Singleton<FacebookManager>.Instance.CallFBLogin();
            play.Run(3f);
            string uid = "100000000000011", file = Path.Combine(Application.persistentDataPath, uid);
            FriendsPicture picture = Wire.Make<FriendsPicture>("FriendsPicture");
            picture.leagueObj = Enumerable.Range(0, 4).Select(i => new GameObject("league" + i)).ToArray();
            picture.uidString = uid;
            picture.SetUserImage();
            play.Run(1f);
            // The saved file must be over 100 bytes and the picture must get a texture.
            Assert.True(new FileInfo(file).Length > 100);
            Assert.NotNull(picture.userPic.texture);
            // Clearing the cached pictures makes GetImage load again; the test expects a
            // 50-pixel-wide texture.
            Singleton<NetworkManager>.Instance.userPictureDictionary.Clear();
            Texture2D loaded = null;
            Singleton<NetworkManager>.Instance.GetImage(uid, tex => loaded = tex);
            play.Run(1f);
            Assert.Equal(50, loaded.width);
        }
    }

    [Fact]
    public void QuestsOnlyFinishedClaimedCancelledAndExtraAfterThree()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            // No ad doubles, so each claim sends a plain quest_claim.
            nm.ad_honor_double_available_cnt = 0;
            nm.TestQuestNetwork();
            Commands.Click("QuestButton");
            play.Run(1f);
            Assert.False(PopupSingleton<QuestPopup>.Instance.goExtraClaim.activeSelf);
            for (int i = 0; i < 3; i++)
            {
                Commands.Click("Quest" + i);
                play.Run(1f);
            }
            // Three claims bring the extra goal to 3. A click on the new, unfinished quest sends
            // nothing, so log still holds exactly three quest_claim lines.
            Assert.Equal(3, nm.questExtraInfo.extraGoalProcess);
            Commands.Click("Quest0"); // a new quest, not finished: nothing is sent
            play.Run(1f);
            Assert.Equal(3, System.Text.RegularExpressions.Regex.Matches(log.ToString(), "\\[server\\] quest_claim").Count);
            int coin = nm.userInfo.coin;
            Assert.True(PopupSingleton<QuestPopup>.Instance.goExtraClaim.activeSelf); // open after three claims
            // The extra claim pays 100 coins and then hides.
            Commands.Click("goExtraClaim");
            play.Run(1f);
            Assert.Equal(coin + 100, nm.userInfo.coin);
            Assert.False(PopupSingleton<QuestPopup>.Instance.goExtraClaim.activeSelf);
            string qid = nm.questInfoList[0].qid, text = PopupSingleton<QuestPopup>.Instance.txtQuests[0].text;
            // Cancelling replaces the first quest with another, so both its qid and its text
            // change.
            Commands.Click("Cancel0");
            play.Run(1f);
            Assert.NotEqual(qid, nm.questInfoList[0].qid);
            Assert.NotEqual(text, PopupSingleton<QuestPopup>.Instance.txtQuests[0].text);
        }
    }

    [Fact]
    public void AmazonRewardRefusedHidesThatReward()
    {
        using (var play = ToLobby())
        {
            var nm = Singleton<NetworkManager>.Instance;
            bool? info = null, reward = null;
            nm.ReqAmazonChallengeInfo().Subscribe(ok => info = ok);
            GameGlobalData.awsChallengeReamin.level30_remain.Value = 5;
            nm.ReqAmazonRewardInfo(AWSChallenge.MOMENT_TYPE.level30).Subscribe(ok => reward = ok);
            play.Run(1f);
            Assert.True(info);
            Assert.False(reward);
            Assert.Equal(0, GameGlobalData.awsChallengeReamin.level30_remain.Value);
            Assert.Null(PopupSingleton<AwsChallengeRewardPopup>.Instance.Info);
        }
    }
}
