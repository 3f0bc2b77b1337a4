// Stand-in for the engine's (Monocle) single-texture image component: keeps its texture and origin, draws nothing.
using Microsoft.Xna.Framework;

namespace Monocle;

public class Image : GraphicsComponent
{
    public MTexture Texture;

    public Image(MTexture texture) : base(false)
    {
        Texture = texture;
    }

    public Image(MTexture texture, bool active) : base(active)
    {
        Texture = texture;
    }

    public virtual float Width => Texture?.Width ?? 0;

    public virtual float Height => Texture?.Height ?? 0;

    /// <summary>Sets the origin to a fraction of the size: (0.5, 0.5) is the centre.</summary>
    public Image JustifyOrigin(Vector2 at)
    {
        Origin = new Vector2(Width * at.X, Height * at.Y);
        return this;
    }

    public Image JustifyOrigin(float x, float y) => JustifyOrigin(new Vector2(x, y));

    public Image CenterOrigin() => JustifyOrigin(0.5f, 0.5f);
}
