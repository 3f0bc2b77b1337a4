// Stand-in for the game's graphics registry (GFX) and foreground autotiler: textures and sprites from the mod's folder, tile grids of the asked size.
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;

namespace Celeste;

public static class GFX
{
    /// <summary>The gameplay atlas; before Load it holds no PNGs, so every path gives a plain texture.</summary>
    public static Atlas Game = new Atlas();

    /// <summary>The sprite bank; before Load it knows only the stand-in's own Content/Sprites.xml.</summary>
    public static SpriteBank SpriteBank = new SpriteBank(Game, GameSpritesXml);

    public static Autotiler FGAutotiler = new Autotiler();

    /// <summary>The stand-in's Sprites.xml for the game's own sprite ids, copied next to the Celeste assembly.</summary>
    public static string GameSpritesXml
    {
        get
        {
            string dir = Path.GetDirectoryName(typeof(GFX).Assembly.Location);
            string file = Path.Combine(string.IsNullOrEmpty(dir) ? AppContext.BaseDirectory : dir, "Content", "Sprites.xml");
            return File.Exists(file) ? file : Path.Combine(AppContext.BaseDirectory, "Content", "Sprites.xml");
        }
    }

    /// <summary>
    /// Called by the loader with the mod's folder (the one holding everest.yaml): reads the PNGs
    /// under modFolder/Graphics/Atlases/Gameplay and the sprites of the stand-in's Content/Sprites.xml
    /// and modFolder/Graphics/Sprites.xml (the mod's ids win). Calling it again starts over.
    /// </summary>
    public static void Load(string modFolder)
    {
        Game = new Atlas(Path.Combine(modFolder, "Graphics", "Atlases", "Gameplay"));
        SpriteBank = new SpriteBank(Game, GameSpritesXml, Path.Combine(modFolder, "Graphics", "Sprites.xml"));
    }

    /// <summary>Draws nothing: there is no rendering here.</summary>
    public static void DrawVertices<T>(Matrix matrix, T[] vertices, int vertexCount, Effect effect = null, BlendState blendState = null)
        where T : struct, IVertexType
    {
    }
}

public class Autotiler
{
    public struct Generated
    {
        public TileGrid TileGrid;
    }

    /// <summary>A filled box of tilesX by tilesY 8-pixel tiles of the given tile type.</summary>
    public Generated GenerateBox(char id, int tilesX, int tilesY)
    {
        return new Generated { TileGrid = new TileGrid(8, 8, tilesX, tilesY) };
    }
}
