/*
 * Checks that the loaded mod gives the player a PowerComponent, that a fresh run of the same level
 * file after Everest.Unload gives none, and always reloads the mod in finally so later tests still
 * have it.
 */
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Entities;
using Xunit;

namespace BonkersCave.Tests;

public class LoadTests
{
    [Fact]
    public void LoadHooksThePlayerAndUnloadTakesTheHooksOff()
    {
        LevelRun run = Levels.Start(Levels.Floor + """, { "name": "player", "x": 40, "y": 160 }""");
        run.Step();
        Assert.NotNull(run.Player.Get<PowerComponent>());

        Everest.Unload();
        try {
            run = new LevelRun(run.File);
            run.Step();
            Assert.Null(run.Player.Get<PowerComponent>());
        } finally {
            Levels.EnsureLoaded();
        }
    }
}
