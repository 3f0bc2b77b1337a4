/*
 * Tests PlacementMarker.Get in a level whose bounds start at (100, 200): a named marker comes back
 * offset by that origin, so (260, 70) becomes (360, 270), and an unknown name returns the default
 * passed in.
 */
using Celeste.Mod;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Xunit;

namespace BonkersCave.Tests;

public class MarkerTests
{
    [Fact]
    public void GetGivesTheNamedMarkersPositionOrTheDefault()
    {
        LevelRun run = Levels.Start("""
            { "name": "melvariaBonkersCave/PlacementMarker", "x": 40, "y": 50, "attributes": { "name": "left" } },
            { "name": "melvariaBonkersCave/PlacementMarker", "x": 260, "y": 70, "attributes": { "name": "right" } }
            """, bounds: "[100, 200, 320, 180]");
        run.Step();
        Assert.Equal(new Vector2(360, 270), PlacementMarker.Get(run.Level, "right"));
        // (40, 50) + (100, 200) = (140, 250); the default is ignored when the name is found.
        Assert.Equal(new Vector2(140, 250), PlacementMarker.Get(run.Level, "left", new Vector2(1, 2)));
        Assert.Equal(new Vector2(1, 2), PlacementMarker.Get(run.Level, "nowhere", new Vector2(1, 2)));
    }
}
