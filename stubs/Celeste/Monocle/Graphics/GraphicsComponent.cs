// Stand-in for the engine's (Monocle) drawable component base: placement fields only, nothing is drawn.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public abstract class GraphicsComponent : Component
{
    public Vector2 Position;
    public Vector2 Origin;
    public Vector2 Scale = Vector2.One;
    public float Rotation;
    public Color Color = Color.White;
    public SpriteEffects Effects = SpriteEffects.None;

    public GraphicsComponent(bool active) : base(active, true)
    {
    }

    public bool FlipX
    {
        get => (Effects & SpriteEffects.FlipHorizontally) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipHorizontally : Effects & ~SpriteEffects.FlipHorizontally;
    }
}
