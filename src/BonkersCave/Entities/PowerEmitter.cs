/*
 * Telegraphs and fires a boss attack from a point: a glint ring fades and scales in, then a
 * coroutine picked by the pattern waits, spawns the attack entities and sets lifespan. Update
 * advances aliveTime, follows an optional sprite, derives the sprite's alpha and scale from
 * aliveTime, FadeTime and lifespan, and removes the entity once lifespan is reached. End cuts the
 * attack short with the same fade-out. OnExplode registers a callback for the explosion patterns.
 */
using Celeste;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Celeste.Mod.BonkersCave.Entities;


// Produces various effects

[Tracked]
public partial class PowerEmitter : Entity
{
    public enum AttackPattern
    {
        FastBlasts,
        FastBloops,
        Bloops,
        SlowBloops,
        OneBigLaser_NoRing,
        Shockwave_Down,
        Shockwave_Side,
        GrenadeBurst,
        MediumExplosion,
        HugeExplosion,
    }

    public float FadeTime { get; set; } = 1.0f;
    public float Delay { get; set; } = 0.0f;
    public AttackPattern Pattern = AttackPattern.FastBlasts;
    private Sprite sprite;
    private Coroutine coroutine;
    private float aliveTime = 0f;
    /// <summary>
    /// Stays -1 until a coroutine or End sets it to aliveTime plus FadeTime. While it is not
    /// positive there is no fade-out and no removal.
    /// </summary>
    private float lifespan = -1f;
    private Action _onExplode = null;

    private Sprite followSprite;
    private Vector2 followOffset;
    private Boss.BossBeam beam;

    /// <param name="followSprite">Instead of a sprite setting its position, a relative position will be calculated based on this sprite's position.</param>
    public PowerEmitter(Vector2 posOrOffset, AttackPattern pat, float fadeTime = 1.0f, float delay = 0.0f, Sprite followSprite = null) : base(posOrOffset)
    {
        Depth = -8490;

        lifespan = -1f;
        FadeTime = fadeTime;
        Pattern = pat;
        Delay = delay;

        // For the explosion patterns this forces FadeTime to zero, overriding the fadeTime
        // argument.
        AddSprite(pat);

        // posOrOffset then becomes an offset from that sprite and is reapplied on every Update.
        if (followSprite is not null) {
            this.followSprite = followSprite;
            this.followOffset = posOrOffset;
        }

        // The three bloop patterns share one routine and differ only in the seconds between
        // bloops.
        switch (pat) {
            case AttackPattern.FastBlasts:
                Add(coroutine = new Coroutine(FastBlastsRou()));
                break;
            case AttackPattern.FastBloops:
                Add(coroutine = new Coroutine(BloopsRou(0.7f)));
                break;
            case AttackPattern.Bloops:
                Add(coroutine = new Coroutine(BloopsRou(1.3f)));
                break;
            case AttackPattern.SlowBloops:
                Add(coroutine = new Coroutine(BloopsRou(1.6f)));
                break;
            case AttackPattern.OneBigLaser_NoRing:
                Add(coroutine = new Coroutine(OneBigLaserRou()));
                break;
            case AttackPattern.Shockwave_Down:
                Add(coroutine = new Coroutine(ShockwaveDownRou()));
                break;
            case AttackPattern.Shockwave_Side:
                Add(coroutine = new Coroutine(ShockwaveSideRou()));
                break;
            case AttackPattern.GrenadeBurst:
                Add(coroutine = new Coroutine(GrenadeBurstRou()));
                break;
            case AttackPattern.MediumExplosion:
                Add(coroutine = new Coroutine(MediumExplosionRou()));
                break;
            case AttackPattern.HugeExplosion:
                Add(coroutine = new Coroutine(HugeExplosionRou()));
                break;
        }
    }

    private void AddSprite(AttackPattern p)
    {
        switch (p) {
            // The laser adds its swirl only after Delay.
            case AttackPattern.OneBigLaser_NoRing:
                break;
            case AttackPattern.MediumExplosion:
            case AttackPattern.HugeExplosion:
                // Zero FadeTime makes GetFadeLerp return 1 and stops Update from rescaling the
                // swirl.
                FadeTime = 0f;
                break;
            default:
                Add(sprite = GFX.SpriteBank.Create("melvariaBonkersCaveGlintRing"));
                sprite.Color = Color.White * 0f;
                break;
        }
    }

    public override void Update()
    {
        base.Update();

        aliveTime += Engine.DeltaTime;
        UpdatePosition();

        if (sprite is not null) {
            float lerp = GetFadeLerp();
            sprite.Color = Color.White * lerp;
            // With no fade (the explosions), the scale their swirl was given is kept.
            if (FadeTime > 0f)
                sprite.Scale = Vector2.One * Ease.CubeOut(lerp);
        }

        if (lifespan > 0.0f && aliveTime >= lifespan) {
            RemoveSelf();
        }
    }

    /// <summary>
    /// Before lifespan is set, or in its first half, alpha rises from 0 to 1 over FadeTime.
    /// Afterwards it falls to 0 over the last FadeTime seconds: FadeTime 1 and lifespan 6.5 give
    /// 0.5 at aliveTime 6.0. A FadeTime below 0.017 counts as no fade.
    /// </summary>
    private float GetFadeLerp()
    {
        if (FadeTime < 0.017f) {
            return 1f;
        }
        if (lifespan <= 0.0f || aliveTime <= lifespan * 0.5f) {
            return Calc.ClampedMap(aliveTime, 0f, FadeTime, 0f, 1f);
        }
        return Calc.ClampedMap(aliveTime, lifespan - FadeTime, lifespan, 1f, 0f);
    }

    private void UpdatePosition()
    {
        if (followSprite?.Entity is null)
            return;
        // Sprite.Position is relative to its entity, so the entity's position is added.
        Position = followSprite.Entity.Position + followSprite.Position + followOffset;
    }

    private IEnumerator FastBlastsRou()
    {
        yield return FadeTime;
        yield return Delay;

        Player p = Scene.Tracker.GetEntity<Player>();
        // Six shots go out 0.8 s apart, each aimed at the player's current position. The break
        // skips a wait after the last shot, so the fade-out starts at once.
        for (int i = 0; i <= 5; i++) {
            if (p is null || p.Dead)
                yield break;
            Scene.Add(new PowerBlast(Position, Calc.SafeNormalize(p.Position - Position), false));
            if (i == 5)
                break;
            yield return 0.8f;
        }

        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator BloopsRou(float timeBetween)
    {
        yield return FadeTime;
        yield return Delay;

        Player p = Scene.Tracker.GetEntity<Player>();
        // Five bloops are aimed at the player's center, timeBetween seconds apart.
        for (int i = 0; i <= 4; i++) {
            if (p is null || p.Dead || p.Scene is not Level level)
                yield break;
            level.Add(new BossBloop(Position, p.Center));
            if (i == 4)
                break;
            yield return timeBetween;
        }

        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator OneBigLaserRou()
    {
        // Only Delay is waited here. The swirl's alpha and scale then ramp in through Update.
        yield return Delay;
        Add(sprite = GFX.SpriteBank.Create("melvariaBonkersCaveGlintSwirl"));
        sprite.Color = Color.White * 0f;
        // Clearing the field on the swirl's last frame ends the wait below.
        sprite.OnLastFrame = _ => { sprite.RemoveSelf(); sprite = null; };
        while (sprite is not null)
            yield return null;

        Player p = Scene.Tracker.GetEntity<Player>();
        if (p?.Dead == false) {
            Scene.Add(beam = Boss.BossBeam.Create(Scene, Position, Boss.BossBeam.Variant.Huge).Aim(p));
            if (followSprite is not null) {
                beam.FollowSprite(followSprite, followOffset);
            }
        }

        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator ShockwaveDownRou()
    {
        yield return FadeTime;
        yield return Delay;
        SceneAs<Level>().Add(PowerWave.SmallDown(Position));
        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator ShockwaveSideRou()
    {
        yield return FadeTime;
        yield return Delay;
        SceneAs<Level>().Add(new PowerWave(Position, Vector2.UnitX, 48));
        SceneAs<Level>().Add(new PowerWave(Position, -Vector2.UnitX, 48));
        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator GrenadeBurstRou()
    {
        yield return FadeTime;
        yield return Delay;
        const int Count = 6;
        // Six grenades go out at 60° steps, 0.05 s apart. For example, i = 1 gives angle π/3 and
        // dir (0.5, 0.866).
        for (int i = 0; i < Count; i++) {
            float angle = (float)(i * Math.PI * 2 / Count);
            Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            var grenade = new CrystalGrenade(Position, Position + Vector2.UnitY * 180, Position + dir * 100 - Vector2.UnitY * 64, 200);
            grenade.Quiet = i != 0;
            Scene.Add(grenade);
            yield return 0.05f;
        }
        lifespan = aliveTime + FadeTime;
    }

    private IEnumerator MediumExplosionRou()
    {
        return ExplosionRou(64);
    }
    private IEnumerator HugeExplosionRou()
    {
        return ExplosionRou(96);
    }
    private IEnumerator ExplosionRou(float radius)
    {
        sprite?.RemoveSelf();
        yield return Delay;

        Level level = SceneAs<Level>();
        // Warning particles spray during the wait below.
        var pe = new ParticleEmitter(level.ParticlesFG, P_PreExplosion, Vector2.Zero, Vector2.Zero, 3, 0.01f);
        Add(pe);

        if (Pattern == AttackPattern.HugeExplosion) {
            yield return 3.0f; // So the player can see it coming
        } else {
            yield return 1.0f;
        }

        Add(sprite = GFX.SpriteBank.Create("melvariaBonkersCaveGlintSwirl"));
        sprite.Scale = Vector2.One * 2f;
        // On the swirl's last frame the particles stop, a huge explosion first kills a player in
        // line of sight, a Shockwave of the given radius is added, and the OnExplode callback
        // runs.
        sprite.OnLastFrame = _ => {
            pe?.RemoveSelf();
            if (Pattern == AttackPattern.HugeExplosion)
                KillPlayerIfVisible();
            Scene.Add(new Shockwave(Position, Shockwave.Variant.Circular, radius: radius));
            _onExplode?.Invoke();
            sprite.RemoveSelf();
            sprite = null;
        };
        Add(sprite);
        while (sprite is not null)
            yield return null;

        // With FadeTime zero, lifespan is reached at once and the entity removes itself.
        lifespan = aliveTime + FadeTime;
    }

    public void End()
    {
        // Stops the pattern mid-sequence and schedules the fade-out from now.
        coroutine?.Cancel();
        lifespan = aliveTime + FadeTime;
    }

    public PowerEmitter OnExplode(Action action)
    {
        _onExplode = action;
        return this;
    }

    /// <summary>
    /// Checks for unobstructed lines from the emitter to the first living player's top center, then
    /// bottom center. The first clear line kills the player, pushed toward the emitter. Returns
    /// true only when both lines hit a Solid.
    /// </summary>
    private bool KillPlayerIfVisible() // Returns true if the player is hidden behind solids
    {
        Level l = SceneAs<Level>();
        if (l.Tracker.GetEntities<Player>().FirstOrDefault(p => p is Player { Dead: false }) is not Player p)
            return false;

        Vector2 v = p.TopCenter;
        if (!l.CollideCheck<Solid>(Position, v)) {
            p.Die(Calc.SafeNormalize(Position - v), false, true);
            return false;
        }
        v = p.BottomCenter;
        if (!l.CollideCheck<Solid>(Position, v)) {
            p.Die(Calc.SafeNormalize(Position - v), false, true);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Translucent pink fire particles are thrown in all directions at 80–120 px/s, slowing by
    /// friction and shrinking as they fade.
    /// </summary>
    private static readonly ParticleType P_PreExplosion = new ParticleType {
        Color = Calc.HexToColor("ff4f7d") * 0.7f,
        ColorMode = ParticleType.ColorModes.Static,
        FadeMode = ParticleType.FadeModes.Late,
        Friction = 0.95f,
        LifeMin = 1f,
        LifeMax = 1.5f,
        DirectionRange = Calc.DoublePI,
        Size = 0.8f,
        SizeRange = 0.4f,
        Source = GFX.Game["particles/fire"],
        SpeedMin = 80f,
        SpeedMax = 120f,
        ScaleOut = true,
    };

}
