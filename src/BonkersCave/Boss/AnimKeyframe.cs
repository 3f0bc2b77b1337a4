/*
 * Holds a position paired with a time and an easing function; DebugRender draws a 4x4 blue square
 * centred on that position plus an offset.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Boss;

internal class AnimKeyframe
{
    public float Time { get; set; } = 0.0f;
    public Vector2 Pos = Vector2.Zero;
    public Ease.Easer Easer { get; set; }

    public void DebugRender(Vector2 offset) {
        Draw.Rect(Pos + offset - Vector2.One * 2f, 4f, 4f, Color.Blue);
    }
}
