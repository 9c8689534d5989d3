/*
 * Drives the game through the GameTest harness to check launch, level generation, winning and the
 * save, and then the rules that level building follows: difficulty ranges, level assets,
 * environments and palettes, score text, corridor pieces, random objects, the puzzle shuffle bag,
 * the tutorial and unreadable saves. Most tests write state to Var or PlayerPrefs and save it,
 * then reset the in-memory values before launching, so that only what the launch reads back can
 * make the assertions pass. The callback passed to a launch runs while the loading screen is still
 * open, as the first test checks, so edits to level assets made there shape the level that gets
 * built. Level contents are read back from the generated patterns by name and by x position.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>
/// Launch, level generation, winning and the save, then the rules they rest on.
/// </summary>
public class LevelTests : GameTest
{
    /// <summary>
    /// Pieces in the order they were generated, which is the same order as Names(), so index i in
    /// both refers to the same piece.
    /// </summary>
    static List<Pattern> Generated => The.gameLogic.generatedPatterns;

    static string[] Names() => Generated.Select(p => p.name).ToArray();

    /// <summary>
    /// The file that Var.Save writes; tests parse it with JsonUtility to check what was actually
    /// stored.
    /// </summary>
    string SavePath => Path.Combine(dataPath, "GameSave.dat");

    /// <summary>Each piece starts where the one before it ends.</summary>
    static void AssertChained()
    {
        for (int i = 1; i < Generated.Count; i++)
        {
            Pattern prev = Generated[i - 1];
            // GetEndPoint is added to the previous piece's own x, so the end point is taken as an
            // offset from that piece. Precision 3 tolerates float rounding along a long chain.
            Assert.Equal(prev.transform.position.x + prev.GetEndPoint(-1).x, Generated[i].transform.position.x, 3);
        }
    }

    /// <summary>The last session, as PlayerPrefs hold it, that many hours ago.</summary>
    static void LastSessionHoursAgo(double hours)
    {
        // Stored as a FileTime tick count in text form. For example, 25 gives a moment one day and
        // one hour before now, which the tutorial rows treat as a day away, while 23.9 does not
        // count.
        PlayerPrefs.SetString("lastSessionTime", DateTime.Now.AddHours(-hours).ToFileTime().ToString());
        PlayerPrefs.Save();
    }

    [Fact]
    public void LaunchFillsTheLoadingBarAndOpensTheMainMenuOnTheSavedLevel()
    {
        // Level 3 goes into the save and memory is set back to 1, so "LEVEL 3" can appear only if
        // the launch read the file.
        Var.currentLevel = 3;
        Var.Save();
        Var.currentLevel = 1;
        // Sound off in PlayerPrefs should show up as Audio.enabled false and a muted ambient
        // source.
        PlayerPrefs.SetInt("sound", 0);
        PlayerPrefs.Save();
        var bar = new List<float>();
        // Samples the bar on every engine update. It is hooked from inside the launch callback so
        // that the first sample falls before any loading progress, which the test requires to be
        // 0.
        Action record = () => bar.Add(The.gameUI.loadingBar.value);
        Launch(() =>
        {
            Assert.True(MenuScreen.GetByName("Loading").open);
            Assert.False(The.gameUI.mainMenuScreen.open);
            EngineHost.Updated += record;
        });
        // Unhooked so that later waits in the test don't keep adding samples.
        EngineHost.Updated -= record;

        Assert.Equal(0f, bar[0]);
        Assert.Equal(1f, bar[bar.Count - 1]);
        Assert.True(bar.Zip(bar.Skip(1), (a, b) => a <= b).All(x => x), "the bar only fills");
        Assert.True(bar.Distinct().Count() > 5, "the bar fills in steps");
        Assert.False(MenuScreen.GetByName("Loading").open);
        Assert.Equal(GameMode.MainMenu, The.gameLogic.mode);
        // The save and the settings were read.
        Assert.Equal("LEVEL 3", The.gameUI.levelNumber.text);
        Assert.False(Audio.enabled);
        // The mute is checked only after a short wait, so the test does not require it to be set
        // at the moment the menu opens.
        Wait(0.1f);
        Assert.True(The.world.ambientSource.source.mute);
        // The patterns were loaded from their scene, which is gone again.
        Assert.True(GameLogic.patternsLoaded);
        string[] loaded = GameLogic.allPatterns.Select(p => p.name).ToArray();
        // Each pattern name must appear only once among the loaded patterns.
        Assert.Equal(loaded.Length, loaded.Distinct().Count());
        Assert.Subset(new HashSet<string>(loaded), new HashSet<string> { "Run", "Tutorial", "Gap", "Crumble", "Spikes", "Mechanism", "Ledges", "Wall", "Trampoline", "Corridor", "End" });
        Assert.Equal(new[] { "Run" }, GameLogic.sprintPieces.Select(p => p.name));
        Assert.False(SceneManager.GetSceneByName("Patterns").isLoaded);
        // The level is built and the player stands at its first piece.
        Assert.Equal("Run", Names()[0]);
        Assert.Equal("End", Names().Last());
        Assert.Equal(5.5f, The.player.transform.position.x, 2);
        Assert.Equal(0f, The.player.transform.position.y, 2);
        Assert.Equal(Pawn.State.Standing, The.player.state);
    }

    [Fact]
    public void RandomLevelIsRunPiecesBetweenPuzzlesOfItsRangeAndTheSameOnARestart()
    {
        LaunchOnLevel(3);
        string[] names = Names();
        for (int i = 0; i < names.Length - 1; i++)
        {
            // Even positions hold Run and odd positions hold puzzles. The last position is skipped
            // because it is End, and the range 1 to 2 is level 3's row in the difficulty theory
            // below.
            if (i % 2 == 0)
            {
                Assert.Equal("Run", names[i]);
            }
            else
            {
                Assert.True(Generated[i].isPuzzle && Generated[i].difficulty >= 1 && Generated[i].difficulty <= 2, names[i]);
            }
        }
        // The index in this Where lambda is the position in names, so this takes the odd positions
        // except the End at the tail.
        string[] puzzles = names.Where((n, i) => i % 2 == 1 && i < names.Length - 1).ToArray();
        Assert.True(puzzles.Length >= 2);
        Assert.Equal(puzzles.Length, puzzles.Distinct().Count());
        Assert.Equal("End", names.Last());
        AssertChained();
        // The finish door sits exactly at the recorded level length.
        Assert.Equal(The.finishDoor.transform.position.x, Var.levelLength, 3);
        Assert.Equal("Palace", The.world.environment.name);
        Assert.Equal(The.world.environments[1].palettes[0].backgroundColor, The.background.cam.backgroundColor);
        // Positions are kept so the restarted level can be compared piece by piece: the same level
        // must rebuild with the same names and x values.
        float[] xs = Generated.Select(p => p.transform.position.x).ToArray();

        // Run into the first gap and restart from the game-over screen.
        Click("PlayButton");
        Assert.True(RunUntil(() => The.gameUI.gameOverScreen.open, 15), "game over");
        Wait(0.3f);
        // The restart creates a new GameLogic, so the current one is kept and handed to
        // RunUntilRestarted.
        GameLogic old = The.gameLogic;
        Click("MainButton");
        Assert.True(RunUntilRestarted(old), "restarted");
        Assert.Equal(names, Names());
        Assert.Equal(xs, Generated.Select(p => p.transform.position.x).ToArray());
    }

    [Fact]
    public void ManualLevelFollowsItsStartPatternsWithTheTutorialAfterADayAway()
    {
        LastSessionHoursAgo(25);
        LaunchOnLevel(2);
        Assert.Equal(new[] { "Run", "Tutorial", "Crumble", "Ledges", "Mechanism", "End" }, Names());
        AssertChained();
        Assert.Equal(The.finishDoor.transform.position.x, Var.levelLength, 3);
    }

    [Fact]
    public void WinningOpensTheDoorPlaysTheExitAndLoadsAndSavesTheNextLevel()
    {
        // A player who signed in before is signed in again at launch.
        Var.hadSuccessfulLogin = true;
        // The flag is saved before the launch, so signing in again depends on the saved value
        // being read.
        Var.Save();
        Launch();
        Pattern[] patterns = GameLogic.allPatterns;
        FinishDoor door = The.finishDoor;
        GameLogic logic = The.gameLogic;
        Click("PlayButton");
        // Input is held only once the player reaches x 26, the spot the message calls the gap.
        Assert.True(RunUntil(() => The.player.transform.position.x >= 26), "reached the gap");
        Hold(0.3f);
        Assert.True(RunUntil(() => door.anim.firedTriggers.Contains("Open"), 10), "the door opened");
        // The door's Open trigger must fire while the player is still more than 3 units short of
        // it.
        Assert.True(The.player.transform.position.x < door.transform.position.x - 3, "before the player is there");
        Assert.True(RunUntil(() => The.gameLogic.gameOverType == GameOverType.Win, 5), "won");
        Assert.True(The.player.alive);
        Assert.True(RunUntil(() => The.player.direction == Pawn.Direction.In
                                   && Vector3.Distance(The.player.transform.position, door.stairsEnd.position) < 0.01f, 3), "walked in");

        Assert.True(RunUntilRestarted(logic), "next level");
        Assert.Equal(2, Var.currentLevel);
        // No tutorial here, because no last session time was stored, which matches the
        // never-played row of the tutorial theory.
        Assert.Equal(new[] { "Run", "Crumble", "Ledges", "Mechanism", "End" }, Names());
        Assert.Equal("LEVEL 2", The.gameUI.levelNumber.text);
        // allPatterns is static and keeps the same array through the level change, so the patterns
        // scene was not loaded again.
        Assert.True(ReferenceEquals(patterns, GameLogic.allPatterns), "the patterns were loaded once");
        Assert.Equal(2, JsonUtility.FromJson<GameData>(File.ReadAllText(SavePath)).currentLevel);
        // A best score of 1 on the leaderboard means the finished level's number was posted.
        Assert.True(PlayGamesPlatform.bestScores.TryGetValue(Var.leaderboardAndroid, out long best) && best == 1, "level 1 on the leaderboard");
    }

    [Fact]
    public void SaveKeepsProgressAcrossALaunchAndResetClearsIt()
    {
        Var.currentLevel = 3;
        Var.score = 2500;
        // With ads off, the banner must stay hidden after the launch.
        Var.adsEnabled = false;
        Var.collectedObjects.Add(new CollectedObject(new Vector3Int(1, 2, 3)));
        Var.Save();
        Var.currentLevel = 1;
        Var.score = 0;
        Var.adsEnabled = true;
        Var.collectedObjects.Clear();
        Launch();
        Assert.Equal("LEVEL 3", The.gameUI.levelNumber.text);
        // 2500 is shown shortened as "2.5K"; the score theory below covers the other sizes.
        Assert.Equal("2.5K", The.gameUI.scoreText.text);
        Assert.False(Heyzap.HZBannerAd.showing);
        Assert.Equal(new Vector3Int(1, 2, 3), Assert.Single(Var.collectedObjects).GetPosition());

        // The debug menu's reset clears the save and restarts on level 1.
        GameLogic old = The.gameLogic;
        Click("Enable");
        Click("ResetSave");
        Assert.True(RunUntilRestarted(old), "restarted");
        Assert.Equal("LEVEL 1", The.gameUI.levelNumber.text);
        Assert.Equal("0", The.gameUI.scoreText.text);
        // The reset must leave an empty list rather than null.
        Assert.NotNull(Var.collectedObjects);
        Assert.Empty(Var.collectedObjects);
        GameData saved = JsonUtility.FromJson<GameData>(File.ReadAllText(SavePath));
        Assert.Equal(1, saved.currentLevel);
        Assert.Equal(0, saved.score);
        // The reset puts ads back to enabled, along with level 1 and a score of 0.
        Assert.True(saved.adsEnabled);
    }

    // Rules

    /// <summary>
    /// The level's own asset is set to 3..3, which only levels below levels.Length (3) use; up to 20
    /// the First20 arrays, past it Next10 by level % 10.
    /// </summary>
    [Theory]
    [InlineData(1, 3, 3)]
    [InlineData(3, 1, 2)]
    [InlineData(20, 3, 3)]
    [InlineData(21, 2, 3)]
    [InlineData(25, 3, 3)]
    [InlineData(30, 2, 3)]
    public void PuzzlesComeFromTheDifficultyRangeOfTheLevel(int level, int min, int max)
    {
        LaunchOnLevel(level, () =>
        {
            // Levels 1 and 2 use their own asset, and level 3 and above all use the third, so
            // Math.Min picks the asset that the level actually reads.
            Level asset = The.gameLogic.levels[Math.Min(level, 3) - 1];
            asset.minDifficulty = asset.maxDifficulty = 3;
        });
        var expected = GameLogic.allPatterns.Where(p => p.isPuzzle && p.difficulty >= min && p.difficulty <= max).Select(p => p.name).ToList();
        // From level 20 on, Wall is active as well as the puzzles of the range.
        if (level >= 20)
        {
            expected.Add("Wall");
        }
        Assert.Equal(expected.OrderBy(n => n), The.gameLogic.activePatterns.Select(p => p.name).OrderBy(n => n));
        // The level's difficulty is the top of its range.
        Assert.Equal(max, The.gameLogic.difficulty);
        Assert.All(Generated.Where(p => p.isPuzzle), p => Assert.Contains(p.name, expected));
    }

    /// <summary>
    /// Levels past the last asset reuse it and keep their number; without an asset environment, the
    /// environment changes every 2 levels past the assets, the palette every 8.
    /// </summary>
    [Theory]
    [InlineData(1, null, 0, "Dungeon", 0)]
    [InlineData(2, "Temple", 1, "Temple", 0)]
    [InlineData(3, null, 2, "Palace", 0)]
    [InlineData(6, null, 2, "Ruins", 0)]
    [InlineData(7, null, 2, "Temple", 0)]
    [InlineData(9, null, 2, "Dungeon", 1)]
    [InlineData(17, null, 2, "Dungeon", 0)]
    public void LevelAssetEnvironmentAndPaletteFollowTheLevel(int level, string assetEnv, int asset, string env, int palette)
    {
        LaunchOnLevel(level, () =>
        {
            if (assetEnv != null)
            {
                // Gives the asset its own environment; rows with null leave the asset's
                // environment unset.
                The.gameLogic.levels[asset].environment = The.world.environments.First(e => e.name == assetEnv);
            }
        });
        // Levels past the last asset all use the third asset but keep their own number in Var and
        // in the UI.
        Assert.Same(The.gameLogic.levels[asset], The.gameLogic.currentLevel);
        Assert.Equal(level, Var.currentLevel);
        Assert.Equal("LEVEL " + level, The.gameUI.levelNumber.text);
        Assert.Equal(env, The.world.environment.name);
        EnvPalette expected = The.world.environment.palettes[palette];
        Assert.Equal(expected.backgroundColor, The.background.cam.backgroundColor);
        Assert.Equal(expected.useGradient, The.background.gradient.gameObject.activeSelf);
        Assert.Equal(expected.sunIntensity, The.world.sunLight.intensity);
    }

    [Theory]
    [InlineData(0, "0")]
    [InlineData(999.9, "999")]
    [InlineData(1000, "1K")]
    [InlineData(1550, "1.5K")]
    [InlineData(999999, "999.9K")]
    [InlineData(1000000, "1M")]
    [InlineData(1500000000, "1.5B")]
    [InlineData(2.5e12, "2.5T")]
    [InlineData(5e15, "5000T")]
    public void ScoreIsShownShortenedWithASuffix(double score, string shown)
    {
        // Saved and then zeroed in memory, so the text has to come from the save. The rows show
        // truncation rather than rounding (999.9 gives "999", 999999 gives "999.9K") and that T is
        // the largest suffix (5e15 gives "5000T").
        Var.score = score;
        Var.Save();
        Var.score = 0;
        Launch();
        Assert.Equal(shown, The.gameUI.scoreText.text);
    }

    /// <summary>
    /// Corridor: a start of 6, 1 to 3 middle pieces of 10 each (a spike that comes with difficulty,
    /// two gems that go with it), an end of 8.
    /// </summary>
    [Theory]
    [InlineData(2)]
    [InlineData(5)]
    public void CorridorRepeatsItsMiddlePieceAndVariesItsObjectsByDifficulty(int difficulty)
    {
        LaunchOnLevel(2, () =>
        {
            // Six corridors after Run give the seeded choice of 1 to 3 middle pieces enough tries
            // for all three counts to appear, as the last assertion requires.
            The.gameLogic.levels[1].startPatterns = new[] { "Run", "Corridor", "Corridor", "Corridor", "Corridor", "Corridor", "Corridor" };
            The.gameLogic.levels[1].maxDifficulty = difficulty;
        });
        AssertChained();
        var counts = new HashSet<int>();
        foreach (Pattern corridor in Generated.Where(p => p.name == "Corridor"))
        {
            MiddlePiece[] pieces = corridor.GetComponentsInChildren<MiddlePiece>(true);
            int n = pieces.Length;
            counts.Add(n);
            float x = corridor.transform.position.x;
            // Middle pieces follow the 6-long start at steps of 10; they are sorted because the
            // child order is not assumed.
            Assert.Equal(Enumerable.Range(0, n).Select(i => x + 6 + 10 * i), pieces.Select(m => m.transform.position.x).OrderBy(v => v));
            Assert.Equal(x + 6 + 10 * n, corridor.endPiece.transform.position.x, 3);
            Assert.Equal(x + 6 + 10 * n + 8, corridor.GetEndPoint(-1).x + x, 3);

            // A spike left out is replaced with a basic platform.
            int spikes = pieces.Count(m => m.GetComponentInChildren<SpikePlatform>(true));
            int gems = pieces.Sum(m => m.GetComponentsInChildren<GemItem>(true).Count(g => g.gameObject.activeSelf));
            // Integer division. For difficulty 2 and 3 middle pieces this gives 6 / 5 = 1 spike
            // and 6 - 12 / 5 = 4 gems; for difficulty 5 and 3 pieces, 3 spikes and 0 gems.
            Assert.Equal(difficulty * n / 5, spikes);
            Assert.Equal(2 * n - difficulty * 2 * n / 5, gems);
        }
        Assert.Equal(new[] { 1, 2, 3 }, counts.OrderBy(c => c));
    }

    [Fact]
    public void RandomObjectsShowOnePickedBySeed()
    {
        LaunchWithPatterns("Run", "Trampoline", "Trampoline", "Trampoline", "Trampoline");
        var picked = new HashSet<Prop.Type>();
        foreach (Pattern p in Generated.Where(p => p.name == "Trampoline"))
        {
            SpawnRandomObjects spawner = p.GetComponent<SpawnRandomObjects>();
            // Exactly one prefab of each spawner may be active.
            GameObject shown = Assert.Single(spawner.prefabList, g => g.activeSelf);
            picked.Add(shown.GetComponent<Prop>().type);
        }
        // Across four trampolines the seed must yield exactly two distinct prop types.
        Assert.Equal(2, picked.Count);
    }

    [Fact]
    public void ShuffleBagDrawsEachActivePuzzleOnceBeforeRefilling()
    {
        // A length of 600 makes the level long enough to need more puzzles than one bag holds.
        LaunchOnLevel(3, () => The.gameLogic.levels[2].length = 600);
        int active = The.gameLogic.activePatterns.Count;
        string[] puzzles = Generated.Where(p => p.isPuzzle).Select(p => p.name).ToArray();
        // More puzzles than the active set plus two means the bag was emptied and refilled at
        // least once.
        Assert.True(puzzles.Length > active + 2, "the bag was refilled");
        Assert.Equal(active, puzzles.Take(active).Distinct().Count());
        // Draws after the first bag must also be all different, so the refill is drawn without
        // repeats too.
        Assert.Equal(puzzles.Length - active, puzzles.Skip(active).Distinct().Count());
    }

    /// <summary>Hours away (-1: never played before); the tutorial follows the first piece.</summary>
    [Theory]
    [InlineData(3, 25, true)]
    [InlineData(2, 23.9, false)]
    [InlineData(1, 48, false)]
    [InlineData(2, -1, false)]
    public void TutorialComesOnlyAfterADayAwayOnALaterLevel(int level, double hoursAway, bool tutorial)
    {
        // A value of -1 leaves lastSessionTime unset, as for a player who has never played.
        if (hoursAway >= 0)
        {
            LastSessionHoursAgo(hoursAway);
        }
        LaunchOnLevel(level);
        Assert.Equal(tutorial, Var.needsTutorial);
        // When present, the tutorial is always the second piece and appears only once.
        Assert.Equal(tutorial, Names()[1] == "Tutorial");
        Assert.Equal(tutorial ? 1 : 0, Names().Count(n => n == "Tutorial"));
        AssertChained();
    }

    /// <summary>Level 2 is saved, then the file is overwritten before the launch.</summary>
    [Theory]
    [InlineData("not json {", 2)]
    [InlineData("", 2)]
    [InlineData("{\"currentLevel\":4}", 4)]
    public void AnUnreadableSaveLeavesTheValuesAsTheyWere(string file, int level)
    {
        Var.currentLevel = 2;
        Var.score = 300;
        Var.Save();
        File.WriteAllText(SavePath, file);
        // Unlike the other tests, memory is not reset first, so "300" shows that an unreadable
        // file left the values untouched. The valid JSON without a score field gives "0", so a
        // file that can be read replaces even the fields it lacks.
        Launch();
        Assert.Equal("LEVEL " + level, The.gameUI.levelNumber.text);
        Assert.Equal(level == 2 ? "300" : "0", The.gameUI.scoreText.text);
    }
}
