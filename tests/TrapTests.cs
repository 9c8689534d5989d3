using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Traps, the mechanism and the pickups in the patterns, played as a player would, and the rules
/// they rest on: what a revive puts back and how taken items are remembered.
/// </summary>
public class TrapTests : GameTest
{
    static void RunTo(float x)
    {
        Assert.True(RunUntil(() => X >= x), "reached x " + x);
    }

    static void Revive()
    {
        Click("BuyButton");
        Assert.True(RunUntil(() => P.alive), "revived");
    }

    /// <summary>The level's first T, the prefabs left out.</summary>
    static T Find<T>() where T : Component
    {
        return The.world.GetComponentsInChildren<T>(true)[0];
    }

    static bool Has<T>() where T : Component
    {
        return The.world.GetComponentsInChildren<T>(true).Length > 0;
    }

    static string Score => The.gameUI.scoreText.text;

    static Vector3Int[] Saved()
    {
        string json = File.ReadAllText(Path.Combine(Application.persistentDataPath, "GameSave.dat"));
        return JsonUtility.FromJson<GameData>(json).collectedObjects.Select(c => c.GetPosition()).ToArray();
    }

    // Level 2 from the main menu: its crumbling bridge drops whoever stays on it against the wall
    // at its end; a player who climbs the wall in time goes on, through the ledges and the
    // mechanism to the door. The key over it is kept.
    [Fact]
    public void CrumblingBridgeDropsWhoStaysOnItAndLevel2IsPlayedThrough()
    {
        LaunchOnLevel(2);
        Click("PlayButton");
        CrumblingPlatform platform = Find<CrumblingPlatform>();
        Vector3 home = platform.transform.position;
        Vector3Int keyAt = Vector3Int.RoundToInt(Find<KeyItem>().transform.position);

        Assert.True(RunUntil(() => platform.crumbling));
        float stepped = Time.time;
        Assert.True(RunUntil(() => platform.transform.position.y < home.y - 0.05f));
        Assert.InRange(Time.time - stepped, 1.1f, 1.4f);
        Assert.InRange(X, home.x + 2, home.x + 3);
        Assert.True(RunUntil(() => !P.alive, 2));
        Assert.Equal(Pawn.DeathType.Falling, P.deathType);
        Assert.True(Y < home.y - 4);
        Assert.Equal(new[] { keyAt }, Saved());

        // No offer this early in the level: the game-over screen replays it, the key taken.
        GameLogic before = The.gameLogic;
        Click("MainButton");
        Assert.True(RunUntilRestarted(before));
        Click("PlayButton");
        platform = Find<CrumblingPlatform>();

        // At the wall a jump catches its edge and a tap climbs it; the bridge drops without the player.
        Assert.True(RunUntil(() => platform.crumbling));
        Assert.False(Has<KeyItem>());
        Assert.True(RunUntil(() => P.velocity.x == 0));
        Hold(0.1f);
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 1));
        Wait(0.3f);
        Hold(0.1f);
        Assert.True(RunUntil(() => !platform.gameObject.activeSelf, 3));
        Assert.True(P.alive);
        Assert.Equal(home.y + 4, Y, 2);

        // The ledges' low step at 58, their high block at 64, then on level with the mechanism's
        // plate and to the door.
        Assert.True(RunUntil(() => X > 57 && P.velocity.x == 0));
        Hold(0.1f);
        Assert.True(RunUntil(() => X > 63 && P.velocity.x == 0));
        Hold(0.1f);
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 1));
        Wait(0.3f);
        Hold(0.1f);
        PressurePlate plate = Find<PressurePlate>();
        Assert.True(RunUntil(() => plate.pressed, 5));
        Assert.True(RunUntil(() => Var.currentLevel == 3, 10));
    }

    [Fact]
    public void CrumblingPlatformCrashesOntoThePitsFloorAndIsBackAfterARevive()
    {
        Var.score = 1000;
        Play("Run", "Run", "Crumble");
        CrumblingPlatform platform = Find<CrumblingPlatform>();
        Vector3 home = platform.transform.position;
        Assert.True(RunUntil(() => !platform.gameObject.activeSelf));
        // It crashed onto the pit's floor 12 below, leaving debris there.
        Vector3 crash = platform.transform.position;
        Assert.InRange(crash.y, -12.5f, -11.5f);
        Assert.Contains(The.world.GetComponentsInChildren<GameEffect>(),
                        e => e.name.Contains("debris") && Vector3.Distance(e.transform.position, crash) < 0.5f);

        // The player fell with it and buys the revive.
        Revive();
        Assert.True(platform.gameObject.activeSelf);
        Assert.Equal(home, platform.transform.position);
        Assert.True(platform.boxCollider.enabled);
        Assert.DoesNotContain(The.world.GetComponentsInChildren<GameEffect>(), e => e.name.Contains("debris"));
        Assert.True(RunUntil(() => platform.crumbling));
        Assert.InRange(X, home.x - 3.5f, home.x - 2.5f);
    }

    [Fact]
    public void SpikesRiseAsThePlayerNearsAndKillOnContact()
    {
        Play("Run", "Spikes");
        SpikePlatform spikes = Find<SpikePlatform>();
        float at = spikes.transform.position.x;

        Assert.False(spikes.spiked);
        Assert.True(RunUntil(() => spikes.spiked));
        Assert.InRange(at - X, 3.5f, 4f);
        Assert.Contains("Activate", spikes.anim.firedTriggers);
        Assert.True(P.alive);

        Assert.True(RunUntil(() => !P.alive, 2));
        Assert.Equal(Pawn.DeathType.Spikes, P.deathType);
        Assert.InRange(X, at - 1, at + 1);
        Assert.Contains("Spiked", P.animator.firedTriggers);
        Assert.Equal(GameMode.GameOver, The.gameLogic.mode);
    }

    [Fact]
    public void SlicerKillsThePlayerUnderItsBlade()
    {
        Play("Run", "Spikes");
        Slicer slicer = Find<Slicer>();
        float blade = slicer.transform.position.x;

        // A short hop over the spikes, then on under the blade.
        RunTo(29);
        Hold(0.05f);
        Assert.True(RunUntil(() => !P.alive, 5));
        Assert.Equal(Pawn.DeathType.Slicer, P.deathType);
        Assert.InRange(X, blade - 0.5f, blade + 0.5f);
        Assert.Contains("Slice", slicer.anim.firedTriggers);
    }

    [Fact]
    public void PressurePlateOpensItsGateSwitchesItsTrapAndMovesItsBlock()
    {
        Play("Run", "Mechanism");
        PressurePlate plate = Find<PressurePlate>();
        Gate gate = plate.openGates[0];
        SpikePlatform spikes = plate.disableTraps[0].GetComponent<SpikePlatform>();
        Block bridge = plate.moveBlocks[0];
        Assert.False(gate.open);
        Assert.True(gate.boxCollider.enabled);
        Assert.True(spikes.activated);
        Assert.Equal(-12.2f, bridge.transform.position.y, 2);

        Assert.True(RunUntil(() => plate.pressed));
        Assert.InRange(X, plate.transform.position.x - 1.5f, plate.transform.position.x + 1.5f);
        Assert.True(gate.open);
        Assert.False(gate.boxCollider.enabled);
        Assert.Contains("Open", gate.anim.firedTriggers);
        Assert.False(spikes.activated);

        // Through the gate, over the spikes that stay down, across the block risen into the gap.
        bool rose = false;
        Assert.True(RunUntil(() =>
        {
            rose |= spikes.spiked;
            return X > bridge.transform.position.x + 4;
        }, 5));
        Assert.False(rose);
        Assert.True(P.alive);
        Assert.InRange(P.transform.position.y, -0.1f, 0.1f);
        Assert.Equal(-4.2f, bridge.transform.position.y, 2);
    }

    [Fact]
    public void CollectiblesAddScoreStayTakenAfterAReviveAndComeBackAfterAWin()
    {
        Play("Run", "Gap", "Spikes");
        GemItem gem = Find<GemItem>();
        Vector3Int gemAt = Vector3Int.RoundToInt(gem.transform.position);
        PotionItem potion = Find<PotionItem>();

        // Jumping the gap takes the gem over it: 1500, shown shortened.
        RunTo(26);
        Hold(0.1f);
        Assert.True(RunUntil(() => Score == "1.5K", 2));
        Assert.Equal(1500, Var.score);
        Assert.Equal(new[] { gemAt }, Var.collectedObjects.Select(c => c.GetPosition()));

        // Killed by the spikes, the player pays 100 to revive at the level's start.
        Assert.True(RunUntil(() => !P.alive, 5));
        Revive();
        Assert.Equal("1.4K", Score);
        Assert.False(Has<GemItem>());
        Assert.True(potion);
        Assert.Equal(new[] { gemAt }, Saved());

        // The same jump gets nothing now; a hop over the spikes takes the potion, a jump over the
        // slicer, then on to the door.
        RunTo(26);
        Hold(0.1f);
        RunTo(57);
        Hold(0.05f);
        RunTo(69);
        Hold(0.2f);
        Assert.True(RunUntil(() => !potion, 3));
        Assert.Equal("1.4K", Score);
        Assert.Equal(2, Var.collectedObjects.Count);
        Assert.True(RunUntil(() => Var.currentLevel == 3 && !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.open, 30));

        // Level 3 starts with a gap whose gem sits where the taken one did: it is there again.
        Assert.Empty(Var.collectedObjects);
        Assert.Empty(Saved());
        Assert.Contains(The.world.GetComponentsInChildren<GemItem>(), g => Vector3Int.RoundToInt(g.transform.position) == gemAt);
    }

    [Fact]
    public void TakenItemsAreMatchedByPositionWhenTheLevelIsPlayedAgain()
    {
        LaunchOnLevel(3);
        Click("PlayButton");
        Vector3Int gemAt = Vector3Int.RoundToInt(Find<GemItem>().transform.position);

        RunTo(26);
        Hold(0.1f);
        Assert.True(RunUntil(() => Score == "1.5K", 2));
        Assert.True(RunUntil(() => !P.alive, 10));
        // The offer is turned down and the game-over screen restarts the level.
        Assert.True(RunUntil(() => The.gameUI.secondChanceScreen.open, 3));
        Click("Cancel");
        Assert.False(The.gameUI.secondChanceScreen.open);
        Click("MainButton");
        Assert.True(RunUntil(() => The.gameLogic && !The.gameLogic.loadingScreen && The.gameUI.mainMenuScreen.open
                                   && !Has<GemItem>(), 10));
        Assert.Equal(new[] { gemAt }, Saved());

        // Only the taken gem is gone: the potion further on is there once its piece is reached.
        Click("PlayButton");
        RunTo(26);
        Hold(0.1f);
        RunTo(70);
        Assert.True(Has<PotionItem>());
        Assert.Equal("1.5K", Score);
    }

    [Fact]
    public void SlicerSlicesOnlyWhileThePlayerIsAheadAndInRange()
    {
        Play("Run", "Spikes");
        Slicer slicer = Find<Slicer>();
        Vector3 blade = slicer.transform.position;
        var cuts = slicer.anim.firedTriggers;

        // A hop over the spikes; the blade starts once the player is within 10 of it.
        RunTo(29);
        Hold(0.05f);
        Assert.True(RunUntil(() => cuts.Count > 0));
        Assert.InRange(Vector3.Distance(blade, P.transform.position + P.boxCollider.center), 9.7f, 10f);
        // A jump over the blade; once the player is past, it stops.
        RunTo(41);
        Hold(0.2f);
        Assert.True(RunUntil(() => X > blade.x + 1.5f, 3));
        int count = cuts.Count;
        Wait(2);
        Assert.Equal(count, cuts.Count);
        Assert.True(P.alive);
    }

    [Fact]
    public void SpikesAreLoweredOnAReviveAndRiseAgain()
    {
        Var.score = 1000;
        Play("Run", "Spikes");
        SpikePlatform spikes = Find<SpikePlatform>();
        Assert.True(RunUntil(() => !P.alive));
        Assert.True(spikes.spiked);

        Revive();
        Assert.False(spikes.spiked);
        Assert.True(spikes.modelObject.activeSelf);
        Assert.True(RunUntil(() => spikes.spiked));
        Assert.InRange(spikes.transform.position.x - X, 3.5f, 4f);
        Assert.True(RunUntil(() => !P.alive, 2));
        Assert.Equal(Pawn.DeathType.Spikes, P.deathType);
    }

    [Fact]
    public void MechanismIsPutBackOnAReviveAndWorksAgain()
    {
        Var.score = 1000;
        Play("Run", "Mechanism", "Spikes");
        PressurePlate plate = Find<PressurePlate>();
        Gate gate = plate.openGates[0];
        Trap trap = plate.disableTraps[0];
        Block bridge = plate.moveBlocks[0];
        Assert.True(RunUntil(() => plate.pressed));
        Assert.True(RunUntil(() => bridge.transform.position.y > -4.3f));

        // Killed further on, the player revives at the level's start.
        Assert.True(RunUntil(() => !P.alive, 15));
        Revive();
        Assert.False(plate.pressed);
        Assert.False(gate.open);
        Assert.True(gate.boxCollider.enabled);
        Assert.True(trap.activated);
        Assert.True(trap.GetComponent<SpikePlatform>().activated);
        Assert.Equal(-12.2f, bridge.transform.position.y, 2);

        Assert.True(RunUntil(() => plate.pressed));
        Assert.True(gate.open);
        Assert.False(trap.activated);
        Assert.True(RunUntil(() => bridge.transform.position.y > -4.3f, 2));
    }
}
