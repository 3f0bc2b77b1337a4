/*
 * Shows a translucent red warning rectangle that fades in over the given duration, fades out over
 * a further 0.3 of it, and removes itself. Meanwhile the rectangle grows from its centre line
 * across its width (vertical style) or its height (horizontal style).
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Boss;

public class BossAttackIndicator : Entity
{
    private readonly AttackIndicatorStyle Style;
    private readonly Vector2 size;
    private readonly float animTime;

    private float lerp;
    private static readonly float totalVisible = 1.3f;

    /// <summary>
    /// Peak opacity is 0.25 at lerp 1. For example, at lerp 1.15 the fade-out input is
    /// 0.15/0.3=0.5, CubeOut gives 0.875, and the opacity is about 0.22.
    /// </summary>
    private float Opacity
    {
        get
        {
            if (lerp <= 1f)
            {
                return Calc.LerpClamp(0f, 0.25f, Ease.CubeOut(lerp));
            }
            else
            {
                return Calc.LerpClamp(0f, 0.25f, Ease.CubeOut((totalVisible - lerp) / (totalVisible - 1f)));
            }
        }
    }

    public BossAttackIndicator(Vector2 pos, Vector2 _size, AttackIndicatorStyle style, float duration)
        : base(pos)
    {
        this.size = _size;
        this.Style = style;
        this.animTime = duration;
        lerp = 0f;
        this.Depth = 8950;
    }

    public override void Update()
    {
        base.Update();
        // lerp reaches 1 after duration seconds, so the entity lives for 1.3 times the duration.
        lerp += Engine.DeltaTime / animTime;

        if (lerp >= totalVisible)
        {
            RemoveSelf();
        }
    }

    public override void Render()
    {
        base.Render();

        if (this.Style == AttackIndicatorStyle.Vertical)
        {
            // For example, with size.X 40 at lerp 0.4, CubeIn(0.5) is 0.125, so the width is 5,
            // shifted right by 17.5 to stay centred.
            float width = Calc.LerpClamp(0f, this.size.X, Ease.CubeIn(lerp + 0.1f));
            Vector2 centredPos = this.Position + (this.size.X - width) / 2 * Vector2.UnitX;

            Draw.Rect(centredPos, width, this.size.Y, Color.Red * Opacity);
        }
        else if (this.Style == AttackIndicatorStyle.Horizontal)
        {
            float height = Calc.LerpClamp(0f, this.size.Y, Ease.CubeIn(lerp + 0.1f));
            Vector2 centredPos = this.Position + (this.size.Y - height) / 2 * Vector2.UnitY;

            Draw.Rect(centredPos, this.size.X, height, Color.Red * Opacity);
        }
    }
}
