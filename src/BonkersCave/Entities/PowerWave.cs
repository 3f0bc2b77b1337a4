/*
 * A killing wave travels from its start point at 200 px/s, slowing linearly to 30% of that over
 * its 1.5 s life. It fades over the last 0.5 s and then removes itself. Unless silent, it plays a
 * sound when added and carries a looping emitter along.
 */
using Celeste;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Celeste.Mod.BonkersCave.Entities;

public class PowerWave : Entity {

    // Velocity decreases over time (purposely not implementing acceleration here, for reuse)
    private Vector2 Speed => new Vector2(
        Calc.ClampedMap(timer, 0, lifespan, originalSpeed.X, originalSpeed.X * 0.3f),
        Calc.ClampedMap(timer, 0, lifespan, originalSpeed.Y, originalSpeed.Y * 0.3f)
    );
    /// <summary>
    /// Speed at timer t is originalSpeed scaled from 1 down to 0.3 over lifespan, so at 0.75 s a
    /// 200 px/s wave moves at 130.
    /// </summary>
    private Vector2 originalSpeed;

    private Sprite sprite;
    private PlayerCollider playerCollider;
    private float width;
    private float timer = 0f;
    private float lifespan = 1.5f;
    private float fadeTime = 0.5f;
    private SoundEmitter soundEmitter;
    private bool silent = false;

    public static PowerWave SmallDown(Vector2 pos)
    {
        return new PowerWave(pos, Vector2.UnitY, 48, false);
    }

    /// <param name="top">The wave stands on pos instead of being centred on it.</param>
    public PowerWave(Vector2 pos, Vector2 dir, int width, bool silent = false, bool top = false) : base(pos) {
        Depth = 2000;
        if (top)
            Position.Y -= width / 2f;
        this.width = width;
        this.silent = silent;

        // Only the direction of dir matters, since every wave starts at 200 px/s.
        originalSpeed = Calc.SafeNormalize(dir) * 200f;


        Add(sprite = GFX.SpriteBank.Create("melvariaBonkersCavePowerWave"));
        // Stretches the sprite across the wave's width.
        sprite.Scale.Y = width / sprite.Height;
        sprite.Rotation = Calc.Angle(dir);
        Vector2 ortho = Calc.SafeNormalize(Calc.Rotate(dir, (float)Math.PI / 2f));
        List<Collider> circles = new List<Collider>();
        // Pairs of radius-4 circles are laid out along the perpendicular. Width 48 gives i = 0, 1,
        // 2 and circles at ±4, ±12 and ±20, spanning 48 pixels.
        for (int i = 0; i < width / 8f * 0.5f; i++) {
            Vector2 offset = ortho * (i + 0.5f) * 8f;
            circles.Add(new Monocle.Circle(4f, offset.X, offset.Y));
            circles.Add(new Monocle.Circle(4f, -offset.X, -offset.Y));
        }
        Collider = new ColliderList(circles.ToArray());

        Add(playerCollider = new PlayerCollider(OnPlayerCollide));
    }

    public override void Added(Scene scene) {
        base.Added(scene);

        if (!silent) {
            Audio.Play("event:/game/03_resort/forcefield_vanish", Position);
            scene.Add(soundEmitter = new SoundEmitter("event:/game/03_resort/suite_bad_intro", this, Vector2.Zero));
        }
    }

    public override void Removed(Scene scene) {
        base.Removed(scene);

        soundEmitter?.RemoveSelf();
        soundEmitter = null;
    }

    private void OnPlayerCollide(Player player)
    {
        // The player dies pushed along the wave's current direction of travel.
        player?.Die(Calc.SafeNormalize(Speed, Vector2.Zero), false, true);
    }

    public override void Update()
    {
        base.Update();

        timer += Engine.DeltaTime;
        Position += Speed * Engine.DeltaTime;
        if (soundEmitter is not null)
               soundEmitter.Position = Position;

        if (timer > lifespan) {
            RemoveSelf();
            return;
        }

        // At timer 1.25, alpha is 1 - 0.25 / 0.5 = 0.5.
        if (timer > lifespan - fadeTime)
            sprite.Color = Color.White * (1f - ((timer - (lifespan - fadeTime)) / fadeTime));
    }
}
