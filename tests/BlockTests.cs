/*
 * Builds levels from BossPieceSpawner entries tagged by name and checks BossBlock behavior:
 * creation through spawners, slams, timed moves and following, hits on other pieces, and breaking.
 * Block finds a block by its spawner tag, and Single makes any missing or repeated tag fail the
 * test.
 */
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class BlockTests
{
    private static string Spawner(string tag, int x, int y, string more = "") =>
        $$"""{ "name": "melvariaBonkersCave/BossPieceSpawner", "x": {{x}}, "y": {{y}}, "width": 32, "height": 32, "tag": "{{tag}}"{{more}} }""";

    private static BossBlock Block(LevelRun run, string tag) =>
        run.Level.Tracker.GetEntities<BossBlock>().Cast<BossBlock>().Single(b => b.SpawnerTag == tag);

    [Fact]
    public void SpawnersMakeBlocksThatSlamToTheFloorAndBreakOnlyToAFastEnoughDash()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Spawner("weak", 64, 20, """, "immediate": true, "health": 200""") + ","
            + Spawner("strong", 120, 20) + """, { "name": "player", "x": 108, "y": 160 }""",
            input: """[ { "at": 45, "dash": [1, 0] }, { "at": 75, "dash": [-1, 0] } ]""");
        run.Step();
        BossBlock weak = Block(run, "weak");
        // Weak is immediate, so it exists after the first step, and FindAndCreate returns that
        // same block. Strong is built on demand, but the scene only queues an added entity, so it
        // is found in the scene only after the next step.
        Assert.Same(weak, BossBlockSpawner.FindAndCreate(run.Level, "weak"));
        BossBlock strong = BossBlockSpawner.FindAndCreate(run.Level, "strong");
        Assert.Equal("strong", strong.SpawnerTag);
        run.Step();
        Assert.Same(strong, Block(run, "strong"));

        weak.SlamDirection(Vector2.UnitY * 16f, 0.5f);
        strong.SlamDirection(Vector2.UnitY * 16f, 0.5f);
        run.Steps(40);
        // Both blocks slam down 16 px a step and land with their bottoms on the floor at y 160.
        Assert.Equal(160, weak.Bottom);
        Assert.Equal(160, strong.Bottom);

        // The player's dash (240) is slower than the strong block's 300 health and faster than the weak block's 200.
        run.StepUntil(() => run.Traced("seeker_hit_lightwall"), 20);
        // The player at x 108 stands between the blocks. The dash right at frame 45 bounces off
        // strong, traced as "seeker_hit_lightwall". The dash left at frame 75 breaks weak.
        Assert.False(strong.Broken);
        run.StepUntil(() => weak.Broken, 45);
        Assert.True(run.Traced("wall_break_stone"));
        Assert.False(strong.Broken);
    }

    [Fact]
    public void EachMoveTypeKeepsItsPaceAndAFollowStaysInItsBounds()
    {
        LevelRun run = Levels.Start(string.Join(",", new[] { "smooth", "slam", "linear", "instant" }.Select((tag, i) =>
            Spawner(tag, 0, i * 40, """, "immediate": true"""))) + ","
            + Spawner("follow", 0, 160, """, "immediate": true""") + ","
            + """{ "name": "solid", "x": 280, "y": 160, "width": 40, "height": 20 }, { "name": "player", "x": 300, "y": 160 }""");
        run.Step();
        var moves = new (string Tag, BossBlock.MoveType Type, float QuarterWay)[] {
            ("smooth", BossBlock.MoveType.Smooth, 15), ("slam", BossBlock.MoveType.Slam, 6),
            ("linear", BossBlock.MoveType.Linear, 24), ("instant", BossBlock.MoveType.Instant, 96),
        };
        foreach (var move in moves)
            Block(run, move.Tag).MoveTo(Block(run, move.Tag).Position + new Vector2(96, 0), 1f, move.Type);
        BossBlock follower = Block(run, "follow");
        follower.Follow(run.Player, new Rectangle(0, 0, 200, 60), 0.25f);

        run.Steps(15);
        // Each move covers 96 px in 1 s from X 16, so 15 frames is a quarter of the time. Linear
        // is at 24 then, Smooth at 15, Slam at 6, and Instant already at 96. By 75 frames every
        // block is at 112.
        foreach (var move in moves)
            Assert.True(System.Math.Abs(Block(run, move.Tag).X - 16 - move.QuarterWay) <= 1, $"{move.Tag} at {Block(run, move.Tag).X}");
        run.Steps(60);
        foreach (var move in moves)
            Assert.Equal(112, Block(run, move.Tag).X);
        // The player at (300, 160) is outside the follow bounds, so the follower settles at their
        // nearest corner, (200, 60).
        Assert.True(Vector2.Distance(follower.Position, new Vector2(200, 60)) < 2, $"follower at {follower.Position}");
    }

    [Fact]
    public void BlocksOnTheWayAreCrossedStoppedAtOrBrokenAndCrystalsBreak()
    {
        foreach (string rule in new[] { "cross", "collide", "break" }) {
            LevelRun run = Levels.Start(Spawner("mover", 0, 40, """, "immediate": true""") + "," + Spawner("other", 100, 40, """, "immediate": true""")
                + """, { "name": "melvariaBonkersCave/PowerCrystal", "x": 200, "y": 56, "direction": "Left" }""");
            run.Step();
            BossBlock mover = Block(run, "mover"), other = Block(run, "other");
            mover.CollideOtherBossPieces = rule == "collide";
            mover.BreakOthersOnCollide = rule == "break";
            mover.MoveTo(new Vector2(260, 56), 0.5f, BossBlock.MoveType.Linear);
            run.Steps(40);
            Assert.Equal(rule == "break", other.Broken);
            // A block the mover overlaps over several pixel steps breaks once.
            Assert.Equal(rule == "break" ? 1 : 0, run.CountTraced("wall_break_stone"));
            // The other block sits at X 116, so a 32-wide mover stopped by it ends at 84. In every
            // other case the mover reaches 260 and passes the crystal at x 200.
            Assert.Equal(rule == "collide" ? 84 : 260, mover.X);
            PowerCrystal crystal = run.Level.Tracker.GetEntity<PowerCrystal>();
            // The crystal the mover passed is left with a one-collider list. In the collide case
            // the mover never reached it, and it still has four.
            Assert.Equal(rule == "collide" ? 4 : 1, ((Monocle.ColliderList)crystal.Collider).colliders.Length);
        }
    }

    [Fact]
    public void BreakOnImpactBreaksOnLandingAndBreakOnFinishedMovingAtTheMoveEnd()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Spawner("impact", 40, 20, """, "immediate": true""") + ","
            + Spawner("finish", 200, 20, """, "immediate": true"""));
        run.Step();
        BossBlock impact = Block(run, "impact"), finish = Block(run, "finish");
        impact.BreakOnImpact = true;
        impact.SlamDirection(Vector2.UnitY * 16f, 0.5f);
        finish.BreakOnFinishedMoving = true;
        finish.MoveTo(finish.Position + new Vector2(0, 40), 0.5f, BossBlock.MoveType.Linear);
        run.Steps(20);
        Assert.False(impact.Broken);
        Assert.False(finish.Broken);
        run.Steps(20);
        Assert.True(impact.Broken);
        Assert.True(finish.Broken);
        // Neither block has broken at 20 frames, before the 0.5 s moves are over. At 40 both have
        // broken, and finish has stopped at 36 + 40 = 76.
        Assert.Equal(76, finish.Y);
    }

    [Fact]
    public void JumpThrusAreCrossedGoingUpAndLandedOnGoingDown()
    {
        LevelRun run = Levels.Start(Spawner("mover", 0, 100, """, "immediate": true"""));
        run.Step();
        run.Level.Add(new JumpThru(new Vector2(0, 80), 64, true));
        BossBlock mover = Block(run, "mover");
        mover.BreakOthersOnCollide = true;
        mover.MoveTo(new Vector2(16, 40), 0.5f, BossBlock.MoveType.Linear);
        run.Steps(40);
        Assert.Equal(40, mover.Y);
        mover.MoveTo(new Vector2(16, 140), 0.5f, BossBlock.MoveType.Linear);
        run.Steps(40);
        // Moving up from Y 116 to 40, the mover passes through the jumpthru at y 80. Moving down,
        // it lands on it with its bottom at 80 even with BreakOthersOnCollide set.
        Assert.Equal(80, mover.Bottom);
    }
}
