using System;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The title screen and the login over the server stand-in.</summary>
public class LoginTests
{
    static string Scene => SceneManager.GetActiveScene().name;
    static Login Title => Singleton<Login>.Instance;
    /// <summary>
    /// Sends a key press through the command console, as the tests do for Escape.
    /// </summary>
    static void Key(string key) => Commands.Run(new[] { "key", key });

    [Fact]
    public void NewPlayerSeesTheButtonsAfterConsent()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            Assert.Equal("Login", Scene);
            var consent = PopupSingleton<CoppaGDPRPopup>.Instance;
            Assert.True(consent.Switch.activeSelf);
            Assert.False(Title.LoginButton.activeSelf || Title.GuestButton.activeSelf);
            // Consent with year 1990 and month 5 hides the consent popup, shows both login buttons
            // and stores 1 under SavePPKey.
            play.Consent("1990", "5");
            play.Run(1f);
            Assert.False(consent.Switch.activeSelf);
            Assert.True(Title.LoginButton.activeSelf && Title.GuestButton.activeSelf);
            Assert.False(Title.LoadingAnimation.activeSelf);
            Assert.Equal(1, PlayerPrefs.GetInt(CoppaGDPRChecker.SavePPKey, 0));
            Commands.Click("GuestButton");
            play.Run(2f);
            // The consent values reach the server state with the guest login, with gdpr_status 1.
            Assert.Equal((1990, 5, 1), (play.Server.State.coppa_year, play.Server.State.coppa_month, play.Server.State.gdpr_status));
        }
    }

    [Fact]
    public void GuestLoginStartsLevelOne()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            play.Run(2f);
            // A new guest goes straight to Ingame on level 1. The server's ca_uid is saved
            // locally, and 13 level infos arrive.
            Assert.Equal("Ingame", Scene);
            Assert.Equal(1, GameGlobalData.NowPlayLevel);
            Assert.Equal(play.Server.State.ca_uid, Singleton<LocalDataManager>.Instance.GetCAUID());
            Assert.Equal(1, play.Server.State.levels[1].play);
            Assert.Equal(13, Singleton<NetworkManager>.Instance.levelInfoList.Count);
        }
    }

    [Fact]
    public void HigherLevelGoesToLobby()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            play.Run(2f);
            // Raising the server level to 3 makes the next start go to the lobby, with the locale
            // loaded.
            play.Server.State.game_level = 3;
            play.Restart();
            play.Run(2f);
            Assert.Equal("Lobby", Scene);
            Assert.True(Singleton<LocaleManager>.Instance.Loaded);
            Assert.Equal(3, Singleton<NetworkManager>.Instance.userInfo.game_level);
        }
    }

    [Fact]
    public void FacebookLoginOnTitle()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("LoginButton");
            play.Run(2f);
            Assert.Equal("Ingame", Scene);
            Assert.True(Singleton<FacebookManager>.Instance.isFBLogin);
            // The server's fb_uid matches the user id in the current Facebook access token.
            Assert.Equal(AccessToken.CurrentAccessToken.UserId, play.Server.State.fb_uid);
        }
    }

    [Fact]
    public void FacebookLoginOfflineShowsConnectionLost()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            // Offline, the Facebook button shows the connection-lost popup and the title blocker,
            // and the login button stays. Escape clears both and stays on Login.
            Application.internetReachability = NetworkReachability.NotReachable;
            Commands.Click("LoginButton");
            play.Run(1f);
            var popup = Singleton<LogInConnectionLostPopup>.Instance;
            Assert.True(popup.Switch.activeSelf && Title.Blocker.activeSelf);
            Assert.True(Title.LoginButton.activeSelf);
            Key("escape");
            play.Run(1f);
            Assert.False(popup.Switch.activeSelf || Title.Blocker.activeSelf);
            Assert.Equal("Login", Scene);
        }
    }

    [Fact]
    public void OptionalUpdateCanBeClosedAndLoginGoesOn()
    {
        using (var play = new Play())
        {
            // A required version of "200" shows the update popup, while "100" in
            // SameVersionShowsNoUpdatePopup does not. Without ForceUpdate, the popup can be closed
            // and login goes on.
            play.Server.RequiredVersion = "200";
            play.Run(1f);
            play.Consent();
            play.Run(1f);
            var popup = Singleton<ForceUpdatePopup>.Instance;
            Assert.True(popup.Switch.activeSelf && popup.CloseObject.activeSelf);
            Assert.Equal(POPUP_DEFINE.UPDATE_FORCE, POPUP_DEFINE.POPUP_STATE);
            Commands.Click("CloseObject");
            play.Run(1f);
            Assert.False(popup.Switch.activeSelf || Title.Blocker.activeSelf);
            Commands.Click("GuestButton");
            play.Run(2f);
            Assert.Equal("Ingame", Scene);
        }
    }

    [Fact]
    public void ForcedUpdateKeepsThePopup()
    {
        using (var play = new Play())
        {
            play.Server.RequiredVersion = "200";
            // ForceUpdate 1 hides the close object, and Escape leaves the popup and its state in
            // place.
            play.Server.ForceUpdate = 1;
            play.Run(1f);
            play.Consent();
            play.Run(1f);
            var popup = Singleton<ForceUpdatePopup>.Instance;
            Assert.False(popup.CloseObject.activeSelf);
            Key("escape");
            play.Run(1f);
            Assert.True(popup.Switch.activeSelf);
            Assert.Equal(POPUP_DEFINE.UPDATE_FORCE, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void SameVersionShowsNoUpdatePopup()
    {
        using (var play = new Play())
        {
            play.Server.RequiredVersion = "100";
            play.Run(1f);
            play.Consent();
            play.Run(1f);
            Assert.True(Singleton<NetworkManager>.Instance.InitialVersionCheckSuccessed);
            Assert.False(Singleton<ForceUpdatePopup>.Instance.Switch.activeSelf);
        }
    }

    [Fact]
    public void OfflineStartGoesOnFromCacheAfterTwentySeconds()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            play.Run(2f);
            // After one successful login the server is stopped. The restart is still on Login at
            // 19 s and in Ingame by 21 s, using the cached ca_uid and level infos.
            play.Server.Stop();
            play.Restart();
            play.Run(19f);
            Assert.Equal("Login", Scene);
            play.Run(2f);
            Assert.Equal("Ingame", Scene);
            Assert.Equal(play.Server.State.ca_uid, Singleton<NetworkManager>.Instance.userInfo.ca_uid);
            Assert.Equal(13, Singleton<NetworkManager>.Instance.levelInfoList.Count);
        }
    }

    [Fact]
    public void FirstStartWithoutServerKeepsWaiting()
    {
        // With no server and nothing cached, the login still waits after 25 s with the loading
        // animation on.
        using (var play = new Play(withServer: false))
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            play.Run(25f);
            Assert.Equal("Login", Scene);
            Assert.True(Title.LoadingAnimation.activeSelf);
        }
    }

    [Fact]
    public void BackKeyOpensAndClosesQuitPopup()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            var quit = PopupSingleton<QuitPopup>.Instance;
            // Escape opens the quit popup and sets QUIT_POPUP; a second Escape closes it and sets
            // POPUP_STATE back to 0.
            Key("escape");
            play.Run(1f);
            Assert.True(quit.Switch.activeSelf);
            Assert.Equal(POPUP_DEFINE.QUIT_POPUP, POPUP_DEFINE.POPUP_STATE);
            Key("escape");
            play.Run(1f);
            Assert.False(quit.Switch.activeSelf);
            Assert.Equal(0, POPUP_DEFINE.POPUP_STATE);
        }
    }

    [Fact]
    public void BackKeyWhileLoadingOpensNothing()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            // Escape right after the guest click opens no quit popup while loading runs.
            Key("escape");
            play.Run(0.1f);
            Assert.False(PopupSingleton<QuitPopup>.Instance.Switch.activeSelf);
        }
    }

    [Fact]
    public void SecondStartContinuesTheSamePlayer()
    {
        using (var play = new Play())
        {
            play.Run(1f);
            play.Consent();
            Commands.Click("GuestButton");
            play.Run(2f);
            string caUID = play.Server.State.ca_uid;
            play.Restart();
            play.Run(2f);
            Assert.Equal("Ingame", Scene);
            Assert.Equal(caUID, play.Server.State.ca_uid);
            Assert.Equal(caUID, Singleton<NetworkManager>.Instance.userInfo.ca_uid);
            // Both starts entered level 1, so the server counts two plays of it for the same
            // ca_uid.
            Assert.Equal(2, play.Server.State.levels[1].play);
        }
    }
}
