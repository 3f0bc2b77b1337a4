/*
 * Marks a named position in a map. Get returns the position of the first tracked marker with that
 * name, or dflt if none matches, which needs the Tracked attribute for the Tracker lookup.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System.Linq;
namespace Celeste.Mod.BonkersCave.Entities;

[CustomEntity("melvariaBonkersCave/PlacementMarker")]
[Tracked]
public class PlacementMarker : Entity {
    public string Name { get; private set; }

    public PlacementMarker(EntityData data, Vector2 offset) : base(data.Position + offset) {
        this.Name = data.Attr("name");
    }

    public static Vector2 Get(Scene scene, string name, Vector2 dflt = default)
        => scene.Tracker.GetEntities<PlacementMarker>()
            .FirstOrDefault(e => e is PlacementMarker pm && pm.Name == name)?.Position
                ?? dflt;
}
