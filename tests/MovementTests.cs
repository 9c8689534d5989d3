using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Playing, jumping, ledges, the trampoline and falling, driven by clicks, the jump key and game
/// time on manual layouts of the start's patterns; then the rules they rest on.
/// </summary>
public class MovementTests : GameTest
{
    static void Tap() => Hold(0.1f);

    static int Fired(string trigger) => P.animator.firedTriggers.Count(t => t == trigger);

    static bool Sounding(string clip) =>
        UnityEngine.Object.FindObjectsOfType<GameSound>().Any(s => s.source && s.source.clip && s.source.clip.name == clip);

    /// <summary>Plays until the player stands still on the ground past x, as against a wall.</summary>
    static void RunUntilStopped(float pastX)
    {
        Assert.True(RunUntil(() => X > pastX && P.grounded && !P.isKinematic && Mathf.Abs(P.velocity.x) < 0.01f), "stopped past " + pastX + " " + Host.Status());
    }

    /// <summary>Plays until the player is back on the ground and free to move; answers the highest feet reached.</summary>
    static float RunUntilLanded()
    {
        float top = Y;
        Assert.True(RunUntil(() =>
        {
            top = Mathf.Max(top, Y);
            return P.grounded && P.state != Pawn.State.InAir && !P.isKinematic;
        }), "landed " + Host.Status());
        // The climbs end a little under the top; the next physics step puts the feet on it.
        Wait(0.05f);
        return top;
    }

    [Fact]
    public void PlayButtonStartsTheRunAndTheCameraLightsAndStepsFollow()
    {
        LaunchWithPatterns("Run", "Run", "Run");
        SpaceLight near = The.gameLogic.generatedPatterns[0].GetComponentInChildren<SpaceLight>();
        SpaceLight next = The.gameLogic.generatedPatterns[1].GetComponentInChildren<SpaceLight>();
        Wait(1);
        Assert.Equal(GameMode.MainMenu, The.gameLogic.mode);
        Assert.Equal(5.5f, X, 1);
        Assert.False(RunUntil(() => Sounding("Footstep"), 1), "no footsteps while standing in the menu");
        Assert.True(near._light.enabled && near._light.intensity > 1.9f, "the light beside the camera shines");
        Assert.False(next._light.enabled, "the far light is off");

        Click("PlayButton");
        Assert.Equal(GameMode.Gameplay, The.gameLogic.mode);
        Assert.True(The.gameUI.ingameScreen.open && !The.gameUI.mainMenuScreen.open);
        Assert.True(RunUntil(() => Sounding("Footstep"), 1), "footsteps sound while running");
        Wait(2);
        Assert.Equal(Pawn.State.Running, P.state);
        Assert.InRange(P.velocity.x, 9.5f, 10.5f);
        Assert.InRange(X, 20, 30);
        // The camera keeps the player at its offset, 6 units behind the view's centre.
        Assert.InRange(The.gameCamera.transform.position.x - X, 5.5f, 6.5f);
        Assert.True(next._light.enabled && next._light.intensity > 0, "the next light is lit as the camera nears");
        Assert.False(near._light.enabled, "the light left behind is off");
        Assert.True(The.gameLogic.levelProgress > 0.2f);
    }

    [Fact]
    public void HoldingJumpsHighReleasingCutsItShortTheMeterFillsAndAWallMakesAnUpJump()
    {
        Play("Run", "Run", "Run", "Wall");
        Wait(1);

        // A tap: the meter shows half a bar, the jump is cut short.
        Tap();
        Assert.True(The.gameUI.jumpBar.value >= 0.5f, "a tap shows half the meter");
        Assert.Equal(1, Fired("Jump"));
        float tapTop = RunUntilLanded();
        Assert.InRange(tapTop, 1, 4);

        // Held: the meter keeps filling and the jump goes its full height; released, the meter eases back.
        EngineHost.SetKey(KeyCode.UpArrow, true);
        Wait(1);
        Assert.True(The.gameUI.jumpBar.value > 2, "the meter fills while held");
        Wait(0.6f);
        EngineHost.SetKey(KeyCode.UpArrow, false);
        Assert.True(Y > 11, "a held jump goes about 12 units up");
        Wait(0.05f);
        Assert.InRange(The.gameUI.jumpBar.value, 0.3f, 3);
        Wait(0.5f);
        Assert.True(The.gameUI.jumpBar.value < 0.1f, "the meter has emptied");
        RunUntilLanded();
        Assert.Equal(2, Fired("Jump"));

        // Against the wall the jump goes straight up after a short crouch.
        RunUntilStopped(60);
        float wallX = X;
        EngineHost.SetKey(KeyCode.UpArrow, true);
        Wait(0.1f);
        Assert.Equal(1, Fired("PrepareJumpUp"));
        Assert.Equal(0, Y);
        Wait(0.4f);
        EngineHost.SetKey(KeyCode.UpArrow, false);
        Assert.Equal(1, Fired("JumpUp"));
        Assert.Equal(Pawn.JumpType.Up, P.jumpType);
        Assert.True(Y > 2, "rising");
        Assert.Equal(wallX, X, 2);
        Assert.Equal(2, Fired("Jump"));
    }

    [Fact]
    public void LedgesAreGrabbedAndClimbedAndWallLedgesJumpUpAndAway()
    {
        Play("Ledges", "Run", "Wall");

        // The low step: a jump against it pulls the player straight up onto it.
        RunUntilStopped(9);
        Tap();
        Assert.True(RunUntil(() => Fired("HalfLedgeClimb") == 1, 1), "half ledge");
        RunUntilLanded();
        Assert.Equal(2, Y, 2);
        Assert.Equal(0, Fired("GrabLedge"));

        // The high block: a jump catches its edge, the player hangs until the next press, then climbs.
        RunUntilStopped(15);
        Tap();
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 2), "grabbed the edge");
        Assert.Equal(1, Fired("GrabLedge"));
        Wait(1);
        Assert.Equal(Pawn.State.LedgeGrab, P.state);
        Assert.Equal(3, Y, 1);
        Tap();
        Assert.Equal(1, Fired("LedgeClimb"));
        RunUntilLanded();
        Assert.Equal(6, Y, 2);
        Assert.Equal(Pawn.State.Running, P.state);

        // The wall: a short jump catches the JumpUp ledge; from it a held jump reaches the top's edge.
        RunUntilStopped(60);
        Tap();
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 2), "caught the JumpUp ledge");
        Assert.Equal(1, Fired("WallJumpUpLedgeGrab"));
        Wait(0.3f);
        Hold(1.2f);
        Assert.Equal(1, Fired("WallJump"));
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 2), "caught the top's edge");
        Assert.Equal(2, Fired("GrabLedge"));
        Wait(0.3f);
        Tap();
        RunUntilLanded();
        Assert.Equal(20, Y, 2);

        // The pillar: a short jump catches the JumpAway ledge, and the next press jumps back off it.
        RunUntilStopped(80);
        Tap();
        Assert.True(RunUntil(() => P.state == Pawn.State.LedgeGrab, 2), "caught the JumpAway ledge");
        Assert.Equal(1, Fired("WallJumpLedgeGrab"));
        float ledgeX = X;
        Wait(0.3f);
        Tap();
        Assert.Equal(2, Fired("WallJump"));
        Assert.Equal(Pawn.Direction.Left, P.direction);
        Wait(0.3f);
        Assert.True(X < ledgeX - 2, "jumped away from the pillar");
        RunUntilLanded();
        Assert.True(P.alive);
        Assert.Equal(Pawn.Direction.Right, P.direction);

        // A held jump at the pillar lands on its bare block top: the player stays on the ground
        // there, and a tap jumps off it.
        RunUntilStopped(ledgeX - 1);
        Hold(1.2f);
        Assert.Equal(24.8f, Y, 2);
        Assert.False(RunUntil(() => !P.grounded || P.state == Pawn.State.InAir, 0.5f), "stays on the pillar");
        int jumps = Fired("Jump");
        Tap();
        Assert.Equal(jumps + 1, Fired("Jump"));
        Assert.True(Y > 25, "jumped off the pillar");
    }

    [Fact]
    public void ATrampolineBouncesThePlayerHighAndItRollsOnLanding()
    {
        Play("Run", "Trampoline", "Run");
        Trampoline trampoline = The.gameLogic.generatedPatterns[1].GetComponentInChildren<Trampoline>();
        Assert.True(RunUntil(() => Fired("TrampolineJump") == 1, 5), "bounced");
        Assert.Contains("Bounce", trampoline.anim.firedTriggers);
        float top = RunUntilLanded();
        Assert.True(top > 15, "the bounce carries about 20 units up, top " + top);
        Assert.Equal(1, Fired("Roll"));
        Assert.True(P.alive);
        Assert.Equal(0, Fired("Jump"));
    }

    [Fact]
    public void ACameraLockHoldsTheViewAndAPitfallKills()
    {
        Play("Run", "Trampoline", "Gap");
        Assert.True(RunUntil(() => The.gameCamera.type == GameCamera.Type.XLock, 5), "the camera locks at the trigger");
        Wait(1.5f);
        float cameraX = The.gameCamera.transform.position.x, playerX = X;
        Wait(1);
        Assert.Equal(GameCamera.Type.XLock, The.gameCamera.type);
        Assert.InRange(The.gameCamera.transform.position.x - cameraX, -1, 1.5f);
        Assert.True(X - playerX > 8, "the player runs on");

        // The landing lets the camera follow again.
        RunUntilLanded();
        Assert.Equal(GameCamera.Type.Normal, The.gameCamera.type);

        // Into the gap: it falls, bounces off the far wall and dies in the pit, well above the pattern's floor.
        Assert.True(RunUntil(() => P.velocity.x < 0, 5), "bounced off the far wall");
        Assert.InRange(P.velocity.x, -5.5f, -4.5f);
        Assert.True(RunUntil(() => !P.alive, 2), "died");
        Assert.Equal(Pawn.DeathType.Falling, P.deathType);
        Assert.Equal(GameMode.GameOver, The.gameLogic.mode);
        Assert.InRange(Y, -10, -2);
        Assert.Equal("Gap", The.gameLogic.currentPattern.name);
    }

    [Fact]
    public void FallingBelowThePatternsFloorKills()
    {
        Play("Run", "Drop");
        Assert.True(RunUntil(() => !P.alive, 5), "died");
        Assert.Equal(Pawn.DeathType.Falling, P.deathType);
        Assert.InRange(Y, -20.5f, -20);
    }

    // The rules

    [Fact]
    public void HoldingTheKeyJumpsOnceUntilItIsReleased()
    {
        Play("Run", "Run", "Run");
        Wait(0.5f);
        EngineHost.SetKey(KeyCode.UpArrow, true);
        Wait(4);
        Assert.Equal(1, Fired("Jump"));
        Assert.True(P.grounded && P.state == Pawn.State.Running, "landed and runs on with the key still held");
        EngineHost.SetKey(KeyCode.UpArrow, false);
        Wait(0.1f);
        Tap();
        Assert.Equal(2, Fired("Jump"));
    }

    [Theory]
    [InlineData(0, false, "Land soft")]
    [InlineData(0.25f, true, "Land soft")]
    [InlineData(1.6f, true, "Land hard")]
    public void LandingsAreSoftOrHardByFallSpeed(float hold, bool hard, string sound)
    {
        // From the trampoline's high block, 10 up, to the run piece beyond.
        Play("Run", "Trampoline", "Run");
        Assert.True(RunUntil(() => X > 80 && P.grounded, 10), "on the high block");
        Hold(hold);
        Assert.True(RunUntil(() => Y < 9, 3), "off the top");
        float fall = 0;
        Assert.True(RunUntil(() =>
        {
            fall = Mathf.Min(fall, P.velocity.y);
            return P.grounded;
        }, 5), "landed");
        Assert.True(P.alive);
        Assert.Equal(0, Y, 2);
        Assert.True(Sounding(sound), sound + " after a fall at " + fall);
        Assert.False(Sounding(sound == "Land hard" ? "Land soft" : "Land hard"), "one landing sound at " + fall);
        Assert.Equal(hard, Fired("HardLandingRun") == 1);
        Assert.Equal(!hard, Fired("Land") == 1);
    }

    [Fact]
    public void RunningIntoAWallStopsThePlayerThere()
    {
        Play("Ledges");
        RunUntilStopped(9);
        float wallX = X;
        Assert.Equal(9.5f, wallX, 2);
        Assert.Equal(1, Fired("WallStop"));
        Assert.Equal("Bump", P.voiceSource.clip.name);
        Assert.Equal(GameCamera.Type.NormalCentered, The.gameCamera.type);
        Wait(1);
        Assert.Equal(wallX, X, 2);
        Assert.Equal(0, P.velocity.x);
        Assert.Equal(1, Fired("WallStop"));
    }

    [Theory]
    [InlineData(0.4f, 0)]
    [InlineData(1.6f, 1)]
    public void APressNearTheTopOfABounceFlipsOnce(float after, int flips)
    {
        Play("Run", "Trampoline", "Run");
        Assert.True(RunUntil(() => Fired("TrampolineJump") == 1, 5), "bounced");
        Wait(after);
        Hold(0.3f);
        Assert.Equal(flips, Fired("Flip"));
        RunUntilLanded();
        Assert.True(P.alive);
    }
}
