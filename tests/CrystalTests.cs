/*
 * Tests the power crystal: four dash hits break it and give the player's PowerComponent crystal
 * power, which is spent on exactly one friendly PowerBlast. It also checks which parts of its
 * collider remain at each health, and that a crystal standing on a moving BossBlock carries the
 * player riding on it.
 */
using System;
using System.Linq;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class CrystalTests
{
    private const string Crystal = """{ "name": "melvariaBonkersCave/PowerCrystal", "x": 180, "y": 144, "direction": "Up" }""";

    [Fact]
    public void FourDashesBreakTheCrystalAndItsPowerFiresOneBlast()
    {
        // Four rightward dashes at frames 10, 50, 90 and 130 hit the crystal; the leftward dashes
        // at 200 and 260 come after it has broken.
        LevelRun run = Levels.Start(Levels.Floor + "," + Crystal + """, { "name": "player", "x": 150, "y": 160 }""",
            input: """
                [ { "at": 10, "dash": [1, 0] }, { "at": 50, "dash": [1, 0] }, { "at": 90, "dash": [1, 0] }, { "at": 130, "dash": [1, 0] },
                  { "at": 200, "dash": [-1, 0] }, { "at": 260, "dash": [-1, 0] } ]
                """);
        run.Step();
        PowerComponent power = run.Player.Get<PowerComponent>();
        // Each pass waits for a dash and then for the rebound, read as negative X speed, so the
        // smash count must equal the hit number and power must appear only on the fourth.
        for (int hit = 1; hit <= 4; hit++) {
            run.StepUntil(() => run.Player.StateMachine.State == Player.StDash, 60);
            run.StepUntil(() => run.Player.Speed.X < 0, 20);
            Assert.Equal(hit, run.CountTraced("fall_spike_smash"));
            Assert.Equal(hit == 4, power.HasCrystalPower);
        }
        Assert.True(run.Traced("diamond_touch"));
        Assert.Equal(2, run.Player.Dashes);

        run.Steps(60);
        // Sixty frames after the break the lighting alpha has been set to 0.7.
        Assert.Equal(0.7f, run.Level.Lighting.Alpha, 0.01f);
        run.StepUntil(() => run.Traced("added PowerBlast"), 20);
        PowerBlast blast = run.Level.Tracker.GetEntity<PowerBlast>();
        float startX = blast.X;
        run.Steps(5);
        // The blast moves toward smaller X, that is, left.
        Assert.True(blast.X < startX);
        Assert.True(blast.Friendly);
        Assert.False(power.HasCrystalPower);

        run.Steps(70);
        // All six dashes ran, yet only one blast was added: the power is gone after the first
        // blast, so later dashes fire none.
        Assert.Equal(6, run.CountTraced("player state 2"));
        Assert.Equal(1, run.CountTraced("added PowerBlast"));
    }

    [Fact]
    public void EachHealthKeepsItsOwnColliders()
    {
        LevelRun run = Levels.Start(Crystal);
        run.Step();
        PowerCrystal crystal = run.Level.Tracker.GetEntity<PowerCrystal>();
        // Probe points around the crystal at (180, 144): base 14 below, body 6 above, and the
        // sides 10 to either side at 6 below.
        Vector2 baseplate = new(180, 158), body = new(180, 138), leftSide = new(170, 150), rightSide = new(190, 150);
        // Per health: which of base, body, left side and right side still collide.
        bool[][] expected = [
            [true, false, false, false],
            [true, true, false, false],
            [true, true, false, false],
            [true, true, true, false],
            [true, true, true, true],
        ];
        // `expected` is indexed by health: at 4 only the base collides, and at 0 all four points
        // do.
        foreach (int health in new[] { 4, 3, 2, 1, 0 }) {
            crystal.SetHealth(health, null);
            bool[] hits = new[] { baseplate, body, leftSide, rightSide }.Select(p => crystal.Collider.Collide(p)).ToArray();
            Assert.True(expected[health].SequenceEqual(hits), $"health {health}: {string.Join(", ", hits)}");
        }
    }

    [Fact]
    public void ACrystalStandingOnAMovingBossBlockIsCarriedWithItsRider()
    {
        LevelRun run = Levels.Start("""
            { "name": "melvariaBonkersCave/BossPieceSpawner", "x": 100, "y": 100, "width": 32, "height": 32, "immediate": true },
            { "name": "melvariaBonkersCave/PowerCrystal", "x": 116, "y": 84 }, { "name": "player", "x": 116, "y": 74 }
            """);
        run.Step();
        BossBlock block = run.Level.Tracker.GetEntity<BossBlock>();
        PowerCrystal crystal = run.Level.Tracker.GetEntity<PowerCrystal>();
        // Forty frames outlast the 0.5 s move, so both positions are final: the crystal goes (116,
        // 84) + (80, -40) = (196, 44), and the player 10 px above it goes to (196, 34).
        block.MoveTo(block.Position + new Vector2(80, -40), 0.5f, BossBlock.MoveType.Linear);
        run.Steps(40);
        Assert.Equal(new Vector2(196, 44), crystal.Position);
        // The crystal moves through its own solid moves, so the player standing on it rides along.
        Assert.Equal(new Vector2(196, 34), run.Player.Position);
    }
}
