/*
 * Tests that a BossPlatform's dash block, broken by a boss block slammed through it, comes back
 * after its one-second respawn time by rising from below the level to its old position.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class PlatformTests
{
    [Fact]
    public void ABrokenPlatformRisesAgainFromBelowAfterItsRespawnTime()
    {
        LevelRun run = Levels.Start("""
            { "name": "melvariaBonkersCave/BossPlatform", "x": 120, "y": 100, "width": 48, "height": 16, "respawnTime": 1 },
            { "name": "melvariaBonkersCave/BossPieceSpawner", "x": 20, "y": 100, "width": 16, "height": 16, "immediate": true },
            { "name": "solid", "x": 280, "y": 0, "width": 40, "height": 160 }
            """);
        run.Step();
        Assert.Equal(new Vector2(120, 100), run.Level.Tracker.GetEntity<DashBlock>().Position);

        // A boss block slammed through the platform breaks its dash block and stops at the wall.
        BossBlock block = run.Level.Tracker.GetEntity<BossBlock>();
        // The 16-wide block starting at x 20 is slammed right until its right edge meets the wall
        // at x 280.
        block.SlamDirection(Vector2.UnitX * 16f, 0.5f);
        run.StepUntil(() => run.Level.Tracker.GetEntity<DashBlock>() == null, 30);
        run.Steps(30);
        Assert.Equal(280, block.Right);

        // Fifty-five frames after the wall stop the dash block is still gone; ten frames later a
        // new one exists.
        run.Steps(25);
        Assert.Null(run.Level.Tracker.GetEntity<DashBlock>());
        run.Steps(10);
        DashBlock risen = run.Level.Tracker.GetEntity<DashBlock>();
        // The level spans y 0 to 180, so the new block starts at or below the bottom edge.
        Assert.True(risen.Top >= 180, $"rises from {risen.Position}");
        // After 181 more frames it has risen back to its placed position (120, 100).
        run.Steps(181);
        Assert.Equal(new Vector2(120, 100), risen.Position);
    }
}
