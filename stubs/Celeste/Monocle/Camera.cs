// Stand-in for the engine's (Monocle) camera: a position and the view matrix translating by it (no zoom, no rotation).
using Microsoft.Xna.Framework;

namespace Monocle;

public class Camera
{
    public Vector2 Position { get; set; }

    public float X
    {
        get => Position.X;
        set => Position = new Vector2(value, Position.Y);
    }

    public float Y
    {
        get => Position.Y;
        set => Position = new Vector2(Position.X, value);
    }

    /// <summary>World to screen: a translation by minus the position.</summary>
    public Matrix Matrix => Matrix.CreateTranslation(-Position.X, -Position.Y, 0f);
}
