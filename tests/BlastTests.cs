/*
 * Puts a breakable block between a player and a power source and checks that only the player's
 * blast breaks it.
 */
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Entities;
using Xunit;

namespace BonkersCave.Tests;

public class BlastTests
{
    private const string Block = """{ "name": "melvariaBonkersCave/BreakableBlock", "x": 120, "y": 100, "width": 16, "height": 60 }""";

    [Fact]
    public void FriendlyBlastBreaksABreakableBlockAndExplodes()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Block + """, { "name": "player", "x": 40, "y": 160 }""",
            input: """[ { "at": 2, "dash": [1, 0] } ]""");
        run.Step();
        run.Player.Get<PowerComponent>().GiveCrystalPower();
        // The player is given crystal power and dashes right at frame 2, so the friendly blast
        // hits the block at x 120 and then explodes.
        run.StepUntil(() => run.Traced("removed BreakableBlock"), 120);
        run.StepUntil(() => run.Traced("added Shockwave"), 10);
    }

    [Fact]
    public void HostileBlastDoesNotBreakABreakableBlock()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Block + """, { "name": "player", "x": 240, "y": 160 }""");
        run.Step();
        run.Level.Add(new PowerEmitter(new(40, 150), PowerEmitter.AttackPattern.FastBlasts));
        // The hostile blasts come from (40, 150) and end against the block, so the block stays and
        // the player behind it at x 240 lives.
        run.StepUntil(() => run.Traced("removed PowerBlast"), 180);
        Assert.False(run.Traced("removed BreakableBlock"));
        Assert.False(run.Player.Dead);
    }
}
