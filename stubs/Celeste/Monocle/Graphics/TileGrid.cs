// Stand-in for the engine's (Monocle) tile grid component: its size and placement only, no tiles are drawn.
using Microsoft.Xna.Framework;

namespace Monocle;

public class TileGrid : Component
{
    public Vector2 Position;
    public Color Color = Color.White;
    public float Alpha = 1f;

    public TileGrid(int tileWidth, int tileHeight, int tilesX, int tilesY) : base(false, true)
    {
        TileWidth = tileWidth;
        TileHeight = tileHeight;
        TilesX = tilesX;
        TilesY = tilesY;
    }

    public int TileWidth { get; }

    public int TileHeight { get; }

    public int TilesX { get; }

    public int TilesY { get; }

    public int Width => TileWidth * TilesX;

    public int Height => TileHeight * TilesY;
}
