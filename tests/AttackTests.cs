/*
 * Starts a floored level with a player standing at (200, 160) and adds boss attacks directly. It
 * then checks what they do, through the level's trace lines and its tracked entities.
 */
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class AttackTests
{
    private const string Player = """{ "name": "player", "x": 200, "y": 160 }""";

    [Fact]
    public void BeamKillsThePlayerInItsLineAndMissesOneWhoLeftIt()
    {
        // The level is run twice. When dodging, the player is moved to (200, 20), off the beam's
        // locked line, so "player died" is traced only when the player stays.
        foreach (bool dodge in new[] { false, true }) {
            LevelRun run = Levels.Start(Levels.Floor + "," + Player);
            run.Step();
            run.Level.Add(new PowerEmitter(new(40, 150), PowerEmitter.AttackPattern.OneBigLaser_NoRing, 0f));
            run.StepUntil(() => run.Level.Tracker.GetEntity<BossBeam>() != null, 120);
            // The beam turns toward the player while it charges, then holds its line.
            run.Steps(48);
            if (dodge)
                run.Player.Position = new Vector2(200, 20);
            run.StepUntil(() => run.Level.Tracker.GetEntity<BossBeam>() == null, 120);
            Assert.Equal(!dodge, run.Traced("player died"));
        }
    }

    [Fact]
    public void BloopReachesAndKillsThePlayer()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Player);
        run.Step();
        run.Level.Add(new PowerEmitter(new(40, 100), PowerEmitter.AttackPattern.FastBloops));
        run.StepUntil(() => run.Traced("player died"), 240);
        Assert.True(run.Traced("added BossBloop"));
    }

    [Fact]
    public void AnExplosionsSwirlKeepsItsDoubleSizeUntilItGoesOff()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Player);
        run.Step();
        PowerEmitter emitter = new(new(40, 100), PowerEmitter.AttackPattern.MediumExplosion);
        run.Level.Add(emitter);
        // The sprite appears only when the swirl starts. One more step then shows that its scale
        // is 2 before the Shockwave is added.
        run.StepUntil(() => emitter.Components.Get<Monocle.Sprite>() != null, 90);
        run.Step();
        Assert.Equal(new Vector2(2f), emitter.Components.Get<Monocle.Sprite>().Scale);
        run.StepUntil(() => run.Traced("added Shockwave"), 120);
    }

    [Fact]
    public void TopPowerWaveRunsAlongTheFloorAndKillsThePlayerOnIt()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Player);
        run.Step();
        // The wave starts at floor height left of the player, so running along +X it reaches the
        // player at x 200.
        run.Level.Add(new PowerWave(new(40, 160), Vector2.UnitX, 56, top: true));
        run.StepUntil(() => run.Traced("player died"), 90);
    }
}
