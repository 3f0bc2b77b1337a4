/*
 * Implements a one-shot blast circle. When added to a scene, it removes overlapping crystal
 * spinners with debris bursts and breaks overlapping DashBlocks. It then draws a fading, shrinking
 * ring for AnimationTime seconds before removing itself.
 */
using Monocle;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System;
namespace Celeste.Mod.BonkersCave.Entities;

public class DestroyField : Entity {
    private readonly float radius;
    private Color color;
    private float lerpTime;
    public float AnimationTime = 1f;


    public DestroyField(Vector2 position, float radius, Color color) : base(position) {
        this.radius = radius;
        this.color = color;
        this.lerpTime = 0f;
        this.Collider = new Monocle.Circle(radius);
    }

    public override void Added(Scene scene) {
        base.Added(scene);

        List<Entity> crystals = this.CollideAll<CrystalStaticSpinner>();
        if (crystals.Count > 0) {
            float colliderArea = this.radius * this.radius;
            // Debris scales with radius squared; radius 16 gives ceil(256 / 30) = 9, split over 3
            // crystals is 3 each, clamped to 1..8 per crystal.
            int amountToBurst = (int)Math.Ceiling(colliderArea / 30f);
            int toEach = Calc.Clamp(amountToBurst / crystals.Count, 1, 8);
            Audio.Play("event:/game/06_reflection/fall_spike_smash", this.Position).setVolume(4f);
            foreach (Entity crystal in crystals) {
                crystal.RemoveSelf();
                CrystalDebris.Burst(crystal.Position, Color.AliceBlue, true, toEach);
            }
        }

        bool sound = true;
        List<Entity> dashblocks = this.CollideAll<DashBlock>();
        foreach (var dashblock in dashblocks) {
            (dashblock as DashBlock)?.Break(this.Position, -Vector2.UnitY, sound);
            // Only the first broken block plays its break sound.
            sound = false;
        }
    }

    public override void Update() {
        base.Update();
        this.lerpTime += Engine.DeltaTime / this.AnimationTime;
        if (this.lerpTime > 1f)
            this.RemoveSelf();
    }

    public override void Render() {
        // Alpha falls from 0.6 to 0 while the ring shrinks from radius - 8 to 0.4 * radius on a
        // quadratic ease; radius 16 at halfway gives alpha 0.45 and ring 7.6.
        float colorAlpha = Calc.LerpClamp(0.6f, 0f, Ease.QuadIn(this.lerpTime));
        float radius = Calc.LerpClamp(this.radius - 8f, this.radius * 0.4f, Ease.QuadIn(this.lerpTime));
        Draw.Circle(this.Position, radius, this.color * colorAlpha, 2f, 10);
    }
}
