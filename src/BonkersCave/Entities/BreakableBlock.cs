using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Entities;

/// <summary>
/// A block that only a friendly power blast breaks.
/// </summary>
[CustomEntity("melvariaBonkersCave/BreakableBlock")]
[Tracked]
internal class BreakableBlock : Solid
{
    private readonly char tileType;

    public BreakableBlock(EntityData data, Vector2 offset) : base(data.Position + offset, data.Width, data.Height, false)
    {
        tileType = data.Char("tiletype", 'a');
        Add(GFX.FGAutotiler.GenerateBox(tileType, data.Width / 8, data.Height / 8).TileGrid);
    }

    public void OnPowerBlast(PowerBlast blast)
    {
        Audio.Play("event:/game/general/wall_break_stone", Position);
        // One piece of debris per tile, thrown away from the blast.
        for (int i = 0; i < Width * Height / 64f; i++) {
            Vector2 pos = Position + new Vector2(Calc.NextFloat(Calc.Random, Width), Calc.NextFloat(Calc.Random, Height));
            Scene.Add(Engine.Pooler.Create<Debris>().Init(pos, tileType, true).BlastFrom(blast.Position));
        }
        RemoveSelf();
    }
}
