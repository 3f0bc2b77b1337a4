/*
 * Tests the cardinal bumper by building small JSON levels with a player beside a bumper and
 * stepping until the trace shows a pinballbumper_hit line. Each test then checks the player's
 * speed or the bumper's state against fixed numbers: the launch per side, the pending boost to
 * 420, the speed added from a dash, and the cooldown, spinner clearing and fragile break that
 * follow one hit.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.Code.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class BumperTests
{
    /// <summary>
    /// `more` is spliced straight after the y value, so it must begin with a comma and hold further
    /// JSON properties.
    /// </summary>
    private static string Bumper(int x, int y, string more = "") =>
        $$"""{ "name": "melvariaBonkersCave/CustomCardinalBumper", "x": {{x}}, "y": {{y}}{{more}} }""";

    private static string Player(float x, float y) => $$"""{ "name": "player", "x": {{x}}, "y": {{y}} }""";

    /// <summary>
    /// Fails the test unless a hit happens within 30 frames, and returns on the hit frame itself,
    /// so callers read the launch speed before any later step changes it.
    /// </summary>
    private static LevelRun Hit(string entities, string input = "[]")
    {
        LevelRun run = Levels.Start(entities, input);
        run.StepUntil(() => run.Traced("pinballbumper_hit"), 30);
        return run;
    }

    [Fact]
    public void ABumperLaunchesThePlayerClearsSpinnersNearItAndComesBackUnlessFragile()
    {
        foreach (bool fragile in new[] { false, true }) {
            // The spinner at (220, 130) is about 28 px from the bumper at (200, 150), inside the
            // radius of 40, while the one at (300, 60) is about 134 px away and survives.
            LevelRun run = Hit(Levels.Floor + "," + Bumper(200, 150, $$""", "spinnerDestroyRadius": 40, "fragile": {{(fragile ? "true" : "false")}}""")
                + """, { "name": "crystalStaticSpinner", "x": 220, "y": 130 }, { "name": "crystalStaticSpinner", "x": 300, "y": 60 },"""
                + Player(180, 160), """[ { "from": 0, "to": 10, "moveX": 1 } ]""");
            CustomCardinalBumper bumper = run.Level.Tracker.GetEntity<CustomCardinalBumper>();
            // The player walks in from the left at x 180, so the left side fires it left and up.
            Assert.Equal(new Vector2(-350, -140), run.Player.Speed);
            run.Step();
            CrystalStaticSpinner left = Assert.Single(run.Level.Tracker.GetEntities<CrystalStaticSpinner>()) as CrystalStaticSpinner;
            Assert.Equal(300, left.X);
            Assert.False(bumper.Collidable);

            // The bumper is still off 46 frames after the hit and settled by 56: back on and reset
            // if sturdy, broken and out of the scene if fragile.
            run.Steps(45);
            Assert.False(bumper.Collidable);
            run.Steps(10);
            Assert.Equal(!fragile, bumper.Collidable);
            Assert.Equal(fragile, bumper.Broken);
            Assert.Equal(!fragile, run.Traced("pinballbumper_reset"));
            Assert.Equal(fragile, bumper.Scene == null);
        }
    }

    [Fact]
    public void EachSideLaunchesThePlayerAwayFromIt()
    {
        // Offsets from the bumper at (200, 100): left (-14, +6), right (+14, +6), top (0, -9),
        // bottom (0, +21); sideways launches also carry -140 upward.
        var sides = new (Vector2 At, Vector2 Launch)[] {
            (new(186, 106), new(-350, -140)), (new(214, 106), new(350, -140)),
            (new(200, 91), new(0, -350)), (new(200, 121), new(0, 350)),
        };
        foreach (var side in sides) {
            LevelRun run = Hit(Bumper(200, 100) + "," + Player(side.At.X, side.At.Y));
            Assert.Equal(side.Launch, run.Player.Speed);
        }
    }

    [Fact]
    public void HoldingTowardTheLaunchBoostsItAtOnceOtherwiseTheBoostWaitsAndADashDropsIt()
    {
        LevelRun run = Hit(Bumper(200, 100) + "," + Player(214, 106), """[ { "from": 0, "to": 5, "moveX": 1 } ]""");
        // Holding right during the launch turns the 350 into the 420 boost on the hit frame.
        Assert.Equal(420, run.Player.Speed.X, 0.01f);

        // Without input the speed stays at 350 while the 420 boost waits on its timer.
        run = Hit(Bumper(200, 100) + "," + Player(214, 106));
        Assert.Equal(new Vector2(350, -140), run.Player.Speed);
        Assert.Equal(420, run.Player.explodeLaunchBoostSpeed, 0.01f);
        Assert.True(run.Player.explodeLaunchBoostTimer > 0);
        // The launch freezes the game for 0.1 s; the dash comes right after, before the boost runs out.
        run.StepUntil(() => Monocle.Engine.FreezeTimer <= 0, 10);
        run.File.Input.Add(new InputEntry { From = run.Frame, To = run.Frame, Dash = -Vector2.UnitY });
        run.Step();
        Assert.Equal(Celeste.Player.StDash, run.Player.StateMachine.State);
        // The dash drives the boost timer below zero, so the waiting boost is dropped.
        Assert.True(run.Player.explodeLaunchBoostTimer < 0);
    }

    [Fact]
    public void MomentumAddsHalfThePowerToTheSpeedThePlayerHad()
    {
        foreach (bool preserve in new[] { false, true }) {
            // The player at x 170 dashes right on frame 1 into the bumper's left side and is
            // thrown back left.
            LevelRun run = Hit(Levels.Floor + "," + Bumper(200, 150, $$""", "preserveMomentum": {{(preserve ? "true" : "false")}}""") + "," + Player(170, 160),
                """[ { "at": 1, "dash": [1, 0] } ]""");
            // A dash runs at 240, so momentum makes the launch 240 + 175.
            Assert.Equal(preserve ? -415 : -350, run.Player.Speed.X);
        }
    }
}
