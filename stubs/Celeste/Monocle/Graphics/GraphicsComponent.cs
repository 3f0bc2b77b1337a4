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

    public bool FlipY
    {
        get => (Effects & SpriteEffects.FlipVertically) != 0;
        set => Effects = value ? Effects | SpriteEffects.FlipVertically : Effects & ~SpriteEffects.FlipVertically;
    }

    /// <summary>Where it would be drawn: the entity's position plus this component's Position.</summary>
    public Vector2 RenderPosition
    {
        get => (Entity?.Position ?? Vector2.Zero) + Position;
        set => Position = value - (Entity?.Position ?? Vector2.Zero);
    }
}
