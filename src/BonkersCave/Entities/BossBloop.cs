using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Entities;

/// <summary>
/// An orb sent by a PowerEmitter: it flies at a steady speed toward the point it was aimed at and
/// on past it, kills the player it touches, and removes itself on a solid or outside the level.
/// </summary>
public class BossBloop : Entity
{
    private const float Speed = 120f;
    private const float Radius = 6f;

    private readonly Vector2 velocity;

    public BossBloop(Vector2 position, Vector2 target) : base(position)
    {
        Depth = -8500;
        velocity = Calc.SafeNormalize(target - position) * Speed;
        Collider = new Circle(Radius);
        Add(new PlayerCollider(OnPlayer));
    }

    private void OnPlayer(Player player)
    {
        player.Die(Vector2.Zero, registerDeathInStats: false, evenIfInvincible: true);
    }

    public override void Update()
    {
        base.Update();
        Position += velocity * Engine.DeltaTime;
        if (CollideCheck<Solid>() || !SceneAs<Level>().Bounds.Contains((int)X, (int)Y))
            RemoveSelf();
    }

    public override void Render()
    {
        base.Render();
        Draw.Circle(Position, Radius, Color.HotPink, 8);
    }
}
