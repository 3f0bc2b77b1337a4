// Stand-in for the engine's (Monocle) particles: ParticleType holds settings, ParticleSystem and ParticleEmitter emit nothing.
using Microsoft.Xna.Framework;

namespace Monocle;

public class ParticleType
{
    public enum ColorModes
    {
        Static,
        Fade,
    }

    public enum FadeModes
    {
        None,
        Late,
    }

    public MTexture Source;
    public Chooser<MTexture> SourceChooser;
    public Color Color = Color.White;
    public Color Color2 = Color.White;
    public ColorModes ColorMode;
    public FadeModes FadeMode;
    public Vector2 Acceleration;
    public float LifeMin;
    public float LifeMax;
    public float Size = 1f;
    public float SizeRange;
    public float Direction;
    public float DirectionRange;
    public float SpeedMin;
    public float SpeedMax;
    public float SpeedMultiplier = 1f;
    public bool ScaleOut;
    public float Friction;
}

/// <summary>An entity that would draw particles; here Emit does nothing.</summary>
public class ParticleSystem : Entity
{
    public ParticleSystem(int depth, int maxParticles)
    {
        Depth = depth;
    }

    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange) { }

    public void Emit(ParticleType type, int amount, Vector2 position, Vector2 positionRange, float direction) { }
}

/// <summary>A component that would emit particles at an interval; here it does nothing.</summary>
public class ParticleEmitter : Component
{
    public ParticleSystem System;
    public ParticleType Type;
    public Vector2 Position;
    public Vector2 Range;
    public int Amount;
    public float Interval;

    public ParticleEmitter(ParticleSystem system, ParticleType type, Vector2 position, Vector2 range, int amount, float interval)
        : base(true, false)
    {
        System = system;
        Type = type;
        Position = position;
        Range = range;
        Amount = amount;
        Interval = interval;
    }
}
