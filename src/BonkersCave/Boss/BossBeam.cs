using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BonkersCave.Boss;

/// <summary>
/// The boss's mouth laser: it charges while turning toward the player it was aimed at, holds its
/// line for a moment, fires along it, kills a player it crosses, then removes itself. Its whole
/// life fits within the 2.4 s the boss holds its mouth open.
/// </summary>
[Tracked]
public class BossBeam : Entity
{
    public enum Variant
    {
        Huge,
    }

    private const float ChargeTime = 0.7f;
    private const float LockTime = 0.15f;
    private const float FireTime = 0.35f;
    private const float TurnSpeed = MathF.PI / 2f;
    private const float Length = 2000f;
    // Half the width of the Huge beam, the only variant.
    private const float HalfWidth = 8f;

    private Player target;
    private float angle;
    private float timer = 0f;
    private bool fired = false;
    private Sprite followSprite;
    private Vector2 followOffset;

    private Vector2 Direction => Calc.AngleToVector(angle, 1f);

    private BossBeam(Vector2 position) : base(position)
    {
        Depth = -8500;
    }

    public static BossBeam Create(Scene scene, Vector2 position, Variant variant)
    {
        return new BossBeam(position);
    }

    public BossBeam Aim(Player player)
    {
        target = player;
        angle = Calc.Angle(player.Center - Position);
        return this;
    }

    /// <summary>
    /// Keeps the beam's origin at the sprite's place plus the offset, as a following PowerEmitter
    /// does.
    /// </summary>
    public void FollowSprite(Sprite sprite, Vector2 offset)
    {
        followSprite = sprite;
        followOffset = offset;
        UpdatePosition();
    }

    private void UpdatePosition()
    {
        if (followSprite?.Entity is null)
            return;
        Position = followSprite.Entity.Position + followSprite.Position + followOffset;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Audio.Play("event:/char/badeline/boss_laser_charge", Position);
    }

    public override void Update()
    {
        base.Update();
        UpdatePosition();
        timer += Engine.DeltaTime;

        if (timer < ChargeTime) {
            if (target is { Dead: false }) {
                float diff = MathHelper.WrapAngle(Calc.Angle(target.Center - Position) - angle);
                angle += Math.Clamp(diff, -TurnSpeed * Engine.DeltaTime, TurnSpeed * Engine.DeltaTime);
            }
            return;
        }
        if (timer < ChargeTime + LockTime)
            return;

        if (!fired) {
            fired = true;
            Audio.Play("event:/char/badeline/boss_laser_fire", Position);
        }
        KillPlayerInLine();

        if (timer >= ChargeTime + LockTime + FireTime)
            RemoveSelf();
    }

    private void KillPlayerInLine()
    {
        Player player = Scene.Tracker.GetEntity<Player>();
        if (player is null || player.Dead || player.Collider is null)
            return;
        Vector2 side = Calc.TurnRight(Direction) * HalfWidth;
        Vector2 end = Position + Direction * Length;
        for (int i = -1; i <= 1; i++) {
            if (player.Collider.Collide(Position + side * i, end + side * i)) {
                player.Die(Direction, false, true);
                return;
            }
        }
    }

    public override void Render()
    {
        base.Render();
        Vector2 end = Position + Direction * Length;
        if (timer < ChargeTime + LockTime) {
            Draw.Line(Position, end, Color.HotPink * 0.4f);
            return;
        }
        Vector2 side = Calc.TurnRight(Direction);
        for (float o = -HalfWidth; o <= HalfWidth; o += 1f)
            Draw.Line(Position + side * o, end + side * o, Color.White);
    }
}
