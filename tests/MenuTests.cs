/*
 * Drives the game's menus end to end: each test launches or relaunches the game, clicks buttons by
 * name, advances simulated time with Wait, Settle or RunUntil, then checks which screens are open,
 * the saved game, and the counters and logs kept by EngineHost and the SDK classes. Tests share
 * static state (Var, EngineHost counters, Time.timeScale, an environment variable), so each one
 * sets what it needs before Launch. The helpers at the end set the timing: a screen that is still
 * opening takes no taps, so most clicks after opening a screen wait for Settle first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GooglePlayGames;
using Heyzap;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The menus around the run: options, the store, the leaderboard, the links, the back key, the debug
/// menu and what a launch passes to the ad SDK; then the rules these rest on.
/// </summary>
public class MenuTests : GameTest
{
    [Fact]
    public void Options_TogglesAreKeptAcrossALaunch_AndPrivacyOpensThePolicy()
    {
        Launch();
        Click("OpenOptions");
        Settle();
        Assert.True(The.optionsMenu.soundCheckmark.activeSelf);
        Assert.True(The.optionsMenu.vibrationCheckmark.activeSelf);

        Click("ToggleSound");
        // The counter is read between the two toggles, so the assert below checks that the click
        // turning vibration off adds no vibration.
        int vibrations = EngineHost.vibrations;
        Click("ToggleVibration");
        Assert.False(The.optionsMenu.soundCheckmark.activeSelf);
        Assert.False(The.optionsMenu.vibrationCheckmark.activeSelf);
        Assert.Equal(vibrations, EngineHost.vibrations);

        Click("PrivacyButton");
        Assert.Equal(Var.privacyPolicyLink, EngineHost.openedUrls.Last());

        // After Relaunch, the off states must come back from the save, both in the checkmarks and
        // in the Audio and Vibration flags.
        Relaunch();
        Click("OpenOptions");
        Settle();
        Assert.False(The.optionsMenu.soundCheckmark.activeSelf);
        Assert.False(The.optionsMenu.vibrationCheckmark.activeSelf);
        Assert.False(Audio.enabled);
        Assert.False(Vibration.isEnabled);
    }

    [Fact]
    public void Store_UnpaidShowsTheError_PaidRemovesAdsAndSaves_RestoreAnswers()
    {
        Launch();
        Click("OpenOptions");
        Settle();

        // The store answers a frame later.
        Click("NoAdsButton");
        Settle();
        Assert.True(IsOpen("ErrorPopup"));
        Assert.Equal("Purchase not completed", The.gameUI.errorText.text);
        Assert.True(Var.adsEnabled);
        Assert.True(HZBannerAd.showing);
        Click("CloseErrorPopup");
        Assert.False(IsOpen("ErrorPopup"));
        Assert.False(IsOpen("IntegrationLoading"));

        // From here on the purchase succeeds; the earlier click ran with this flag false and so
        // failed.
        UnityPurchasing.standInPays = true;
        Click("NoAdsButton");
        Settle();
        Assert.False(Var.adsEnabled);
        Assert.False(HZBannerAd.showing);
        Assert.False(IsOpen("ErrorPopup"));
        Assert.False(IsOpen("IntegrationLoading"));
        // A false return from Host.Click means the button accepts no click once ads are removed.
        Assert.False(Host.Click("NoAdsButton"));
        // The removal is already in the save, with no relaunch needed.
        Assert.False(SavedGame().adsEnabled);

        Click("RestorePurchasesButton");
        Settle();
        Assert.True(IsOpen("ErrorPopup"));
        Assert.Equal("Purchases restored", The.gameUI.errorText.text);
    }

    [Fact]
    public void Leaderboard_SignsInAndShows_ThenSignsInAgainAtTheNextLaunch()
    {
        Launch();
        Assert.False(Social.localUser.authenticated);

        // Logged captures the console during the click, which holds both the sign-in and the show
        // request.
        string log = Logged(() => Click("LeaderboardsButton"));
        Assert.True(Social.localUser.authenticated);
        Assert.Contains("would show leaderboard " + Var.leaderboardAndroid, log);
        Assert.True(IsOpen("IntegrationLoading"));
        Assert.Equal("Opening leaderboard...", The.gameUI.integrationBlockerText.text);
        // 2.5 s outlasts the overlay, which closes by itself.
        Wait(2.5f);
        Assert.False(IsOpen("IntegrationLoading"));
        // This saved flag is what lets the next launch sign in again without a click.
        Assert.True(SavedGame().hadSuccessfulLogin);

        Relaunch();
        Assert.True(Social.localUser.authenticated);
        log = Logged(() => Click("LeaderboardsButton"));
        Assert.Contains("would show leaderboard " + Var.leaderboardAndroid, log);
    }

    [Fact]
    public void Links_SocialRateAndShopButtons()
    {
        Launch();
        Click("SocialButton");
        // The social button shows one of two icons, so the expected link is chosen from the sprite
        // rather than fixed.
        bool instagram = ((Image)The.gameUI.socialButtons[0].targetGraphic).sprite == The.resources.ui.instagramIcon;
        Assert.Equal(instagram ? Var.instagramWebLink : Var.twitterWebLink, EngineHost.openedUrls.Last());
        Click("FacebookButton");
        Assert.Equal(Var.facebookWebLink, EngineHost.openedUrls.Last());
        Click("FacebookButtonRennotra");
        Assert.Equal(Var.facebookRennotraWebLink, EngineHost.openedUrls.Last());
        Click("InstagramButtonRennotra");
        Assert.Equal(Var.instagramRennotraWebLink, EngineHost.openedUrls.Last());

        Click("RateButton");
        Assert.Equal(Var.playStoreLink, EngineHost.openedUrls.Last());
        Assert.True(IsOpen("IntegrationLoading"));
        Assert.Equal("Opening the store...", The.gameUI.integrationBlockerText.text);
        Wait(2.5f);
        Assert.False(IsOpen("IntegrationLoading"));

        Click("OpenShop");
        Settle();
        Assert.True(IsOpen("Shop"));
        Click("BuyRemoveAds");
        Settle();
        Assert.Equal("Purchase not completed", The.gameUI.errorText.text);
        Assert.True(IsOpen("ErrorPopup"));
        Click("CloseShop");
        Assert.False(IsOpen("Shop"));
    }

    [Fact]
    public void BackKey_ClosesOptionsThenErrorThenQuitDialog_OrOpensIt_AndQuitGameQuits()
    {
        Launch();
        // On the main menu, Back opens the quit dialog and pauses the game with a timeScale of 0.
        Back();
        Assert.True(IsOpen("ExitPopup"));
        Assert.Equal(0, Time.timeScale);

        // Options and the store's error popup over the quit dialog.
        Click("OpenOptions");
        Settle();
        Click("NoAdsButton");
        Settle();
        Assert.True(IsOpen("Options") && IsOpen("ErrorPopup"));

        // Each Back closes only the topmost screen: options first, then the error, then the quit
        // dialog, which restores timeScale to 1.
        Back();
        Assert.False(IsOpen("Options"));
        Assert.True(IsOpen("ErrorPopup") && IsOpen("ExitPopup"));
        Back();
        Assert.False(IsOpen("ErrorPopup"));
        Assert.True(IsOpen("ExitPopup"));
        Back();
        Assert.False(IsOpen("ExitPopup"));
        Assert.Equal(1, Time.timeScale);

        Back();
        Assert.True(IsOpen("ExitPopup"));
        Click("QuitGame");
        Assert.True(EngineHost.quitRequested);
    }

    [Fact]
    public void DebugMenu_OpensAndCloses_SkipsLevel_GivesScore_TogglesAds_ResetsSave_MovesCamera()
    {
        LaunchWithPatterns("Run", "Run", "Run");
        DebugMenu debug = The.gameUI.debugContent.GetComponent<DebugMenu>();
        Click("PlayButton");
        Wait(1.5f);
        // The reading is relative to the player, so running during the waits does not change it.
        float height = CameraHeight();

        Click("Enable");
        Assert.True(The.gameUI.debugMenu.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Click("GiveScore");
        // Given score is shown in thousands, such as 1K or 1.5K; the saved value is checked
        // against 1000 to 1999 below.
        Assert.Matches(@"^1(\.\d)?K$", The.gameUI.scoreText.text);
        Click("ToggleRemoveAds");
        // Red marks ads as removed, and the change is saved at once.
        Assert.Equal(Color.red, debug.removeAdsObj.color);
        Assert.False(SavedGame().adsEnabled);
        // Up, up, down, up leaves a net two steps up; both the label and the later height check
        // (0.9 to 1.1 above the first reading) measure that result.
        Click("MoveCameraUp");
        Click("MoveCameraUp");
        Click("MoveCameraDown");
        Click("MoveCameraUp");
        Assert.Equal("Camera y: 5", debug.cameraYPos.text);
        Click("Disable");
        Assert.False(The.gameUI.debugMenu.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.InRange(SavedGame().score, 1000, 1999);
        // The camera needs time to move to its new offset before it is measured.
        Wait(1.5f);
        Assert.InRange(CameraHeight() - height, 0.9f, 1.1f);

        Click("Enable");
        Click("SkipLevel");
        Assert.False(The.gameUI.debugMenu.activeSelf);
        // Far sooner than the run would reach the door.
        Assert.True(RunUntil(() => Var.currentLevel == 3, 1));
        // The level change must survive the reload that follows the skip.
        Assert.True(RunUntilReloaded());
        Assert.Equal(3, SavedGame().currentLevel);

        Click("Enable");
        // The reset restores the defaults even though the debug toggle turned ads off earlier in
        // this test.
        Click("ResetSave");
        Assert.True(RunUntilReloaded());
        Assert.Equal(1, Var.currentLevel);
        Assert.Equal("0", The.gameUI.scoreText.text);
        GameData save = SavedGame();
        Assert.Equal(1, save.currentLevel);
        Assert.Equal(0, save.score);
        Assert.True(save.adsEnabled);
    }

    [Fact]
    public void Launch_PassesConsentToTheAdSdk_AndShowsThePromotionOnLaterRunsOnly()
    {
        // No promotion on a first run, and the save then marks later runs as not first.
        Assert.DoesNotContain("showPromotion", Logged(() => Launch()));
        // Outside a consent country the player counts as opted in.
        Assert.True(HeyzapAds.gdprConsent);
        Assert.True(HZBannerAd.showing);
        Assert.Equal(0, PromotionsShown());
        Assert.False(SavedGame().firstRunEver);

        // The request reaches the native helper, whose stand-in logs it.
        Assert.Contains("Unity3dHelper.showPromotion", Logged(() => Relaunch()));
        Assert.True(HeyzapAds.gdprConsent);
        // The count comes from a private static field, so it is counted across launches.
        Assert.Equal(1, PromotionsShown());
    }

    // Rules

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Sound_OffMutesTheAmbienceAndPlaysNoClip(bool soundOn)
    {
        Launch();
        Click("OpenOptions");
        Settle();
        if (!soundOn)
        {
            Click("ToggleSound");
        }
        Click("CloseOptions");
        Click("PlayButton");

        // Clicks, footsteps and the like.
        bool played = RunUntil(() => UnityEngine.Object.FindObjectsOfType<GameSound>().Any(s => s != The.world.ambientSource), 2);
        Assert.Equal(soundOn, played);
        Assert.Equal(!soundOn, The.world.ambientSource.source.mute);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Vibration_OffNeverVibrates_OnVibratesOnClicksAndDeath(bool vibrationOn)
    {
        LaunchWithPatterns("Run", "Gap");
        Click("OpenOptions");
        Settle();
        if (!vibrationOn)
        {
            Click("ToggleVibration");
        }
        // Read after the toggle, so only CloseOptions and PlayButton count as clicks: 2 when
        // vibration is on, plus 1 for the death.
        int before = EngineHost.vibrations;
        Click("CloseOptions");
        Click("PlayButton");
        int afterClicks = EngineHost.vibrations;
        // The Gap pattern kills the running player within 10 s; the half second after lets the
        // death vibration register.
        Assert.True(RunUntil(() => !The.player.alive, 10));
        Wait(0.5f);

        Assert.Equal(vibrationOn ? 2 : 0, afterClicks - before);
        Assert.Equal(vibrationOn ? 1 : 0, EngineHost.vibrations - afterClicks);
    }

    [Fact]
    public void Store_OfflineSaysSo_TheOverlayClosesByItself_AndNeverCoversTheError()
    {
        Launch();
        Click("OpenOptions");
        Settle();

        // Offline only for this click and 0.1 s; finally clears the variable even if the click
        // throws, so later steps and tests are online.
        System.Environment.SetEnvironmentVariable("GAME_OFFLINE", "1");
        try
        {
            Click("NoAdsButton");
            Wait(0.1f);
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("GAME_OFFLINE", null);
        }
        Assert.True(IsOpen("IntegrationLoading"));
        Assert.Equal("No internet connection", The.gameUI.integrationBlockerText.text);
        Assert.False(IsOpen("ErrorPopup"));
        Wait(2.5f);
        Assert.False(IsOpen("IntegrationLoading"));

        // Online again: after 2.5 s the error shows and the overlay is gone rather than covering
        // it.
        Click("NoAdsButton");
        Wait(2.5f);
        Assert.True(IsOpen("ErrorPopup"));
        Assert.False(IsOpen("IntegrationLoading"));
        // A click while the error is open opens no overlay and leaves ads on.
        Click("NoAdsButton");
        Wait(0.1f);
        Assert.False(IsOpen("IntegrationLoading"));
        Assert.True(Var.adsEnabled);
    }

    [Fact]
    public void Launch_WithAdsRemoved_StartsNoAds_AndOffersNoPurchase()
    {
        // A save from an earlier run that bought the removal; the values in memory are a new process's.
        Var.adsEnabled = false;
        Var.firstRunEver = false;
        // Saved before the in-memory values are reset, so Launch can only get the removal from the
        // save.
        Var.Save();
        Var.adsEnabled = true;
        Var.firstRunEver = true;
        Launch();
        // A null consent means consent was never passed to the ad SDK, unlike the true seen on a
        // normal launch.
        Assert.Null(HeyzapAds.gdprConsent);
        Assert.False(HZBannerAd.showing);
        Assert.Equal(0, PromotionsShown());

        Click("OpenOptions");
        Settle();
        Assert.False(Host.Click("NoAdsButton"));
    }

    [Fact]
    public void BackKey_IgnoredWhileLoading_PassesAScreenStillOpening_AndGivesPlayTimeBackSlowly()
    {
        // Host.Start without waiting for the menu, so the loading screen is up when Back is
        // pressed at 0.5 s.
        Host.Start();
        Wait(0.5f);
        Back();
        Assert.False(IsOpen("ExitPopup"));
        Assert.True(RunUntil(() => !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.open, 10));
        Settle();

        // Pressed on the frame options begin to open: they stay, and the quit dialog opens.
        Click("OpenOptions");
        Back();
        Assert.True(IsOpen("Options") && IsOpen("ExitPopup"));
        // Cancel closes only the quit dialog; options are then closed separately.
        Click("Cancel");
        Click("CloseOptions");

        Click("PlayButton");
        Settle();
        // The first Back pauses the game; the second resumes it gradually, reaching 0.1 to 0.6
        // after Settle's 0.3 s and 1 after a further 0.6 s.
        Back();
        Assert.Equal(0, Time.timeScale);
        Back();
        Assert.InRange(Time.timeScale, 0.1f, 0.6f);
        Wait(0.6f);
        Assert.Equal(1, Time.timeScale);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Leaderboard_GetsTheLevelOnlyWhileSignedIn(bool signIn)
    {
        Launch();
        if (signIn)
        {
            Click("LeaderboardsButton");
        }
        Click("Enable");
        Click("SkipLevel");
        Assert.True(RunUntilReloaded());

        // Without sign-in there must be no entry equal to 1 for the Android leaderboard; either a
        // missing key or another value makes the left side false.
        Assert.Equal(signIn, PlayGamesPlatform.bestScores.TryGetValue(Var.leaderboardAndroid, out long best) && best == 1);
    }

    // Helpers

    /// <summary>Time for a screen's opening or closing (0.25 s) to end: an opening one takes no taps.</summary>
    static void Settle() => Wait(0.3f);

    /// <summary>
    /// Looks a screen up by name, so a misspelled name fails inside MenuScreen.GetByName rather
    /// than here.
    /// </summary>
    static bool IsOpen(string screen) => MenuScreen.GetByName(screen).open;

    /// <summary>The back key, pressed for one frame, and time for the screens' transitions.</summary>
    static void Back()
    {
        // The key is held for one frame; Settle then lets any transition it starts finish before
        // the next step.
        EngineHost.Press(KeyCode.Escape);
        Settle();
    }

    /// <summary>
    /// Camera minus player, so the player's own movement cancels out and only the camera offset
    /// remains.
    /// </summary>
    static float CameraHeight() => The.gameCamera.transform.position.y - The.player.transform.position.y;

    static int PromotionsShown()
    {
        // Reads the private static showCount field, with a null target because the field is
        // static; if the field is missing, GetField returns null and this throws.
        return (int)typeof(TelbetorPromo).GetField("showCount", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
    }


    /// <summary>What the game logs while the action runs (the stand-ins only log what they would show).</summary>
    static string Logged(Action action)
    {
        // The previous writer is restored in finally, so an action that throws does not leave the
        // console redirected for later tests.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            action();
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    /// <summary>Plays until the scene has loaded again and its main menu is up.</summary>
    static bool RunUntilReloaded()
    {
        // A new GameLogic instance shows the scene really reloaded; interactable rather than open
        // waits until the menu has finished opening, within 15 s.
        GameLogic old = The.gameLogic;
        return RunUntil(() => !ReferenceEquals(The.gameLogic, old) && !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.canvasGroup.interactable, 15);
    }
}
