/*
 * Tests the cave heart. Walking into it bounces the player back. A later dash into it puts the
 * player in state 18, removes the spinner, leaves the player at x 200 with the boss block brought
 * down onto the floor, and makes the next death complete the area instead of respawning.
 */
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class HeartTests
{
    [Fact]
    public void TheHeartBouncesATouchAndADashIntoItEndsTheAreaOnTheNextDeath()
    {
        LevelRun run = Levels.Start(Levels.Floor + """
            , { "name": "melvariaBonkersCave/CaveHeart", "x": 200, "y": 152 }, { "name": "player", "x": 160, "y": 160 },
            { "name": "crystalStaticSpinner", "x": 300, "y": 40 },
            { "name": "melvariaBonkersCave/BossPieceSpawner", "x": 40, "y": 20, "width": 32, "height": 32 }
            """, input: """[ { "from": 0, "to": 40, "moveX": 1 }, { "at": 90, "dash": [1, 0] } ]""");
        run.Step();
        Assert.NotNull(run.Level.Tracker.GetEntity<CrystalStaticSpinner>());
        // The walk right from x 160 into the heart at x 200 must throw the player left faster than
        // 150.
        run.StepUntil(() => run.Traced("fakeheart_bounce"), 60);
        Assert.True(run.Player.Speed.X < -150, $"bounced at {run.Player.Speed}");
        Assert.False(run.Traced("player state 18"));

        // The dash scheduled at frame 90 is what reaches state 18.
        run.StepUntil(() => run.Traced("player state 18"), 300);
        Assert.Null(run.Level.Tracker.GetEntity<CrystalStaticSpinner>());
        run.StepUntil(() => run.Player.StateMachine.State == 0, 120);
        Assert.Equal(200, run.Player.X);
        // The spawner's block, which began at y 20, ends with its bottom on the floor top at 160.
        Assert.Equal(160, run.Level.Tracker.GetEntity<BossBlock>().Bottom);

        // A forced death with no direction; the area must then complete and no respawn may show in
        // the trace.
        run.Player.Die(Vector2.Zero);
        run.StepUntil(() => run.Traced("area complete"), 600);
        Assert.False(run.Traced("respawn"));
    }
}
