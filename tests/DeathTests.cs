using System.IO;
using Heyzap;
using UnityEngine;
using Xunit;

/// <summary>
/// Death, the second-chance offer (revive or skip level), the game-over screen and the ads around
/// them, played through the start's scenes.
/// </summary>
public class DeathTests : GameTest
{
    // Level 2 laid out as Run, Run, Gap, End: running without a jump falls into the gap at about
    // two thirds of the level, past Var.minRevivePercentage; the nearest run piece starts at x = 20.
    static readonly string[] gapLate = { "Run", "Run", "Gap" };

    // Paying 100 of the score revives at the checkpoint with the tiles reset; one revive
    // per try, so the next death ends it though the score would pay again.
    [Fact]
    public void PayingForTheReviveRespawnsAtTheCheckpointWithTilesReset()
    {
        Var.score = 250;
        LaunchWithPatterns("Run", "Run", "Spikes");
        SpikePlatform spikes = The.world.GetComponentInChildren<SpikePlatform>(true);
        ReviveScreen offer = The.gameUI.secondChanceScreen;
        Click("PlayButton");

        Assert.True(RunUntil(() => !The.player.alive), "the spikes killed the player");
        Assert.True(spikes.spiked);
        Assert.Equal(Pawn.DeathType.Spikes, The.player.deathType);
        Assert.Equal(1, SavedGame().deathsInLevel);
        Assert.True(RunUntil(() => offer.open, 3), "the offer opened");
        Assert.Equal("REVIVE?", offer.title.text);
        Assert.Equal("    100", offer.reviveCostText.text);
        Assert.True(offer.reviveGraphics.activeSelf);

        Click("BuyButton");
        Assert.False(offer.open);
        Assert.True(RunUntil(() => The.player.alive, 2), "the player revived");
        Assert.Equal(23, The.player.transform.position.x, 2);
        Assert.Equal(0, The.player.transform.position.y, 2);
        Assert.Equal("150", The.gameUI.scoreText.text);
        Assert.False(spikes.spiked, "the spikes are down again");
        Assert.Equal(GameMode.Gameplay, The.gameLogic.mode);
        Assert.True(RunUntil(() => The.player.transform.position.x > 26, 2), "the run goes on");

        // The spikes kill again: no second offer in one try.
        Assert.Equal("GAME OVER", OfferOrGameOver());
    }

    // The skip offer comes at Var.maxDeathsInLevel deaths; taking it goes to the next level.
    [Fact]
    public void SkipOfferAtMaxDeathsTakesThePlayerToTheNextLevel()
    {
        Var.score = 150;
        Var.deathsInLevel = (int)Var.maxDeathsInLevel - 1;
        LaunchWithPatterns(gapLate);
        ReviveScreen offer = The.gameUI.secondChanceScreen;
        Click("PlayButton");

        Assert.Equal("SKIP LEVEL?", OfferOrGameOver());
        Assert.True(offer.skipLevelGraphics.activeSelf);
        Assert.False(offer.reviveGraphics.activeSelf);

        Click("BuyButton");
        Assert.True(RunUntil(() => Var.currentLevel == 3 && The.gameUI.mainMenuScreen.open, 5), "level 3 loaded");
        Assert.Equal(Level.ProgressionType.Random, The.gameLogic.currentLevel.progressionType);
        GameData save = SavedGame();
        Assert.Equal(3, save.currentLevel);
        Assert.Equal(0, save.deathsInLevel);
        Assert.Equal("50", The.gameUI.scoreText.text);
    }

    // Past the first, the skip comes back every Var.reviveDeathPeriod deaths
    // (10, 14, 18, ...), and a skip is offered even below Var.minRevivePercentage.
    [Theory]
    [InlineData("Run,Run,Gap", 10, "REVIVE?")]
    [InlineData("Run,Run,Gap", 13, "SKIP LEVEL?")]
    [InlineData("Run,Run,Gap", 17, "SKIP LEVEL?")]
    [InlineData("Gap,Run,Run", 9, "SKIP LEVEL?")]
    public void SkipOfferComesBackEveryPeriod(string layout, int savedDeaths, string expected)
    {
        Var.score = 150;
        Var.deathsInLevel = savedDeaths;
        LaunchWithPatterns(layout.Split(','));
        Click("PlayButton");

        Assert.Equal(expected, OfferOrGameOver());
        Assert.Equal(savedDeaths + 1, SavedGame().deathsInLevel);
    }

    // Left alone, the offer's countdown runs out into the game-over screen; MainButton
    // restarts the scene. Declining the offer does the same, and HomeButton restarts too.
    [Fact]
    public void CountdownEndsInGameOverAndItsButtonsRestartTheScene()
    {
        Var.score = 150;
        LaunchWithPatterns(gapLate);
        ReviveScreen offer = The.gameUI.secondChanceScreen;
        GameOverScreen gameOver = The.gameUI.gameOverScreen;
        Click("PlayButton");
        Assert.Equal("REVIVE?", OfferOrGameOver());

        Wait(5);
        Assert.True(offer.open, "the countdown still runs");
        Assert.InRange(offer.progressFill.fillAmount, 0.05f, 0.4f);
        Assert.True(RunUntil(() => gameOver.open, 3), "the game-over screen opened");
        Assert.False(offer.open);
        Assert.False(The.gameUI.ingameScreen.open);
        Assert.True(gameOver.loseHeader.gameObject.activeSelf);
        Assert.Equal("LEVEL 2", gameOver.levelTexts[0].text);
        Assert.Matches("^[4-8][0-9]%$", gameOver.levelPercText.text);
        Assert.True(The.player.transform.position.y < -5, "the player fell");

        RestartWith("MainButton");
        Click("PlayButton");
        Assert.Equal("REVIVE?", OfferOrGameOver());
        Click("Cancel");
        Assert.True(RunUntil(() => The.gameUI.gameOverScreen.open, 1), "declining opened the game-over screen");
        RestartWith("HomeButton");
        Assert.Equal(2, SavedGame().deathsInLevel);
        Assert.Equal("150", The.gameUI.scoreText.text);
    }

    // A completed rewarded ad revives, for no score; the buy button needs the score.
    [Fact]
    public void CompletedRewardedAdRevives()
    {
        LaunchWithPatterns(gapLate);
        ReviveScreen offer = The.gameUI.secondChanceScreen;
        HZIncentivizedAd.standInReady = true;
        Click("PlayButton");

        Assert.Equal("REVIVE?", OfferOrGameOver());
        Assert.True(offer.adReviveButton.gameObject.activeSelf);
        Assert.False(offer.buyReviveButton.gameObject.activeSelf, "no buy button without the score");

        Click("AdButton");
        Assert.Equal(1, HZIncentivizedAd.shownCount);
        Assert.True(RunUntil(() => The.player.alive, 2), "the player revived");
        Assert.Equal(23, The.player.transform.position.x, 2);
        Assert.Equal("0", The.gameUI.scoreText.text);
        Assert.False(offer.open);
        Assert.False(The.gameUI.gameOverScreen.open);
    }

    // With no offer, every Var.interstitialFrequency-th game over shows an interstitial,
    // and every Var.telbetorSquareWaitTime-th one the promotion square.
    [Fact]
    public void InterstitialAndPromotionSquareArePacedByGameOvers()
    {
        LaunchWithPatterns(gapLate);
        string interstitials = "", squareWaits = "";
        for (int round = 0; round < Var.telbetorSquareWaitTime; round++)
        {
            HZInterstitialAd.standInReady = true;
            Click("PlayButton");
            Assert.Equal("GAME OVER", OfferOrGameOver());
            interstitials += HZInterstitialAd.shownCount;
            squareWaits += Var.telbetorSquareWaits;
            RestartWith("MainButton");
        }
        Assert.Equal("011223", interstitials);
        Assert.Equal("123450", squareWaits);
    }

    // Where the revive puts the player: 3 units into the nearest run piece before
    // the death (a later one doesn't count, nor the first piece), else x = 3.
    [Theory]
    [InlineData("Run,Gap", 3)]
    [InlineData("Run,Run,Gap,Run", 23)]
    [InlineData("Run,Run,Run,Gap", 43)]
    public void ReviveCheckpoint(string layout, float expectedX)
    {
        Var.score = 150;
        LaunchWithPatterns(layout.Split(','));
        Click("PlayButton");
        Assert.Equal("REVIVE?", OfferOrGameOver());

        Click("BuyButton");
        Assert.True(RunUntil(() => The.player.alive, 2), "the player revived");
        Assert.Equal(expectedX, The.player.transform.position.x, 2);
        Assert.Equal(0, The.player.transform.position.y, 2);
    }

    // Which second chance a death gets: none below Var.minRevivePercentage, none
    // without the cost (100) in score and no ad; on level 1 a revive at once, with no screen.
    [Theory]
    [InlineData("Run,Run,Gap", 100, "REVIVE?")]
    [InlineData("Run,Run,Gap", 99, "GAME OVER")]
    [InlineData("Gap,Run,Run", 150, "GAME OVER")]
    [InlineData("", 150, "REVIVED")]
    public void WhichSecondChanceADeathGets(string layout, double score, string expected)
    {
        Var.score = score;
        if (layout == "")
        {
            Var.Save();
            Launch();
        }
        else
        {
            LaunchWithPatterns(layout.Split(','));
        }
        Click("PlayButton");

        Assert.Equal(expected, OfferOrGameOver());
        if (expected == "REVIVE?")
        {
            Assert.True(The.gameUI.secondChanceScreen.buyReviveButton.gameObject.activeSelf);
        }
        if (expected == "REVIVED")
        {
            Assert.Equal(3, revivedAtX, 2);
            Assert.Equal(1, Var.deathsInLevel);
        }
        Assert.Equal(score.ToString(), The.gameUI.scoreText.text);
    }

    static float revivedAtX;

    /// <summary>
    /// Plays until the player dies, then until the death's outcome shows: the offer's title, "GAME
    /// OVER" for the game-over screen, or "REVIVED" when the player lives again with neither.
    /// </summary>
    static string OfferOrGameOver()
    {
        Assert.True(RunUntil(() => !The.player.alive, 15), "the player died");
        ReviveScreen offer = The.gameUI.secondChanceScreen;
        Assert.True(RunUntil(() => offer.open || The.gameUI.gameOverScreen.open || The.player.alive, 4), "the death had an outcome");
        if (The.player.alive)
        {
            revivedAtX = The.player.transform.position.x;
            // The offer or the game-over screen would have opened by now; neither may come.
            return RunUntil(() => offer.open || The.gameUI.gameOverScreen.open, 3) ? "SCREEN AFTER REVIVE" : "REVIVED";
        }
        return offer.open ? offer.title.text : "GAME OVER";
    }

    /// <summary>
    /// Taps a game-over button and plays until the reloaded scene's main menu is up. The reload
    /// builds the scene anew, so the manual level gets the launch's layout again.
    /// </summary>
    static void RestartWith(string button)
    {
        GameLogic before = The.gameLogic;
        string[] layout = before.levels[1].startPatterns;
        Click(button);
        Assert.True(RunUntil(() => The.gameLogic != before, 2), "the scene reloaded");
        The.gameLogic.levels[1].startPatterns = layout;
        Assert.True(RunUntil(() => !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.open, 5), "the main menu is back");
        Assert.Equal(5.5f, The.player.transform.position.x, 2);
    }
}
