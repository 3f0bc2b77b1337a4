/*
 * Tests a crystal grenade thrown from (40, 100) toward its first node, locating the Shockwave it
 * adds by the text of the trace line.
 */
using Celeste.Mod;
using Xunit;

namespace BonkersCave.Tests;

public class GrenadeTests
{
    private const string Player = """{ "name": "player", "x": 200, "y": 160 }""";
    private const string Grenade = """{ "name": "melvariaBonkersCave/CrystalGrenade", "x": 40, "y": 100, "nodes": [[200, 150], [120, 40]] }""";

    [Fact]
    public void GrenadeFromALevelFliesToItsTargetAndItsShockwaveKillsThePlayerThere()
    {
        LevelRun run = Levels.Start(Levels.Floor + "," + Player + "," + Grenade);
        run.StepUntil(() => run.Traced("player died"), 180);
        // "at (19" or "at (20" places the shockwave's x near 200, the first node, where the player
        // stands.
        Assert.Contains(run.Trace, l => l.Contains("added Shockwave at (19") || l.Contains("added Shockwave at (20"));
    }

    [Fact]
    public void GrenadeThatMeetsASolidBurstsThere()
    {
        // A wall at x 120–136, reaching down to the floor, stands between the grenade's start and
        // its node; the shockwave must land at an x starting with 1 but not 19, short of the node,
        // and leave the player alive.
        LevelRun run = Levels.Start(Levels.Floor + "," + Player + "," + Grenade + """, { "name": "solid", "x": 120, "y": 0, "width": 16, "height": 160 }""");
        run.StepUntil(() => run.Traced("added Shockwave"), 180);
        Assert.Contains(run.Trace, l => l.Contains("added Shockwave at (1") && !l.Contains("added Shockwave at (19"));
        run.Steps(30);
        Assert.False(run.Player.Dead);
    }
}
