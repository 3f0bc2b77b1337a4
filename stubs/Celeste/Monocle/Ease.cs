// Stand-in for the engine's (Monocle) easing functions: the handful the game uses.
using System;

namespace Monocle;

public static class Ease
{
    public delegate float Easer(float t);

    public static readonly Easer CubeIn = t => t * t * t;
    public static readonly Easer CubeOut = t => 1f - CubeIn(1f - t);
    public static readonly Easer CubeInOut = t => t <= 0.5f ? CubeIn(t * 2f) / 2f : 0.5f + CubeOut(t * 2f - 1f) / 2f;
    public static readonly Easer QuadIn = t => t * t;
    public static readonly Easer SineInOut = t => (1f - MathF.Cos(MathF.PI * t)) / 2f;
}
