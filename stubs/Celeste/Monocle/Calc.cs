// Stand-in for the engine's (Monocle) math helpers: the clamps, maps, vectors, colours and random helpers the game uses.
using System;
using System.Globalization;
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Calc
{
    public const float DoublePI = MathF.PI * 2f;

    /// <summary>The shared random source (Engine.Reset reseeds it so runs repeat).</summary>
    public static Random Random = new Random(0);

    // ---- Numbers ----

    public static float Approach(float val, float target, float maxMove)
    {
        return val > target ? Math.Max(val - maxMove, target) : Math.Min(val + maxMove, target);
    }

    public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

    public static float Clamp(float value, float min, float max) => Math.Min(Math.Max(value, min), max);

    public static float ClampedMap(float val, float min, float max, float newMin = 0f, float newMax = 1f)
    {
        // When max equals min this gives newMin; Monocle's ClampedMap divides by zero there
        // instead.
        float t = max == min ? 0f : Clamp((val - min) / (max - min), 0f, 1f);
        return newMin + (newMax - newMin) * t;
    }

    public static float LerpClamp(float value1, float value2, float lerp)
    {
        return value1 + (value2 - value1) * Clamp(lerp, 0f, 1f);
    }

    public static float Max(params float[] values)
    {
        float result = values[0];
        for (int i = 1; i < values.Length; i++)
            result = Math.Max(result, values[i]);
        return result;
    }

    // ---- Vectors ----

    public static Vector2 Clamp(this Vector2 val, float minX, float minY, float maxX, float maxY)
    {
        return new Vector2(Clamp(val.X, minX, maxX), Clamp(val.Y, minY, maxY));
    }

    /// <summary>Lerps, then snaps to value2 when the result is within sqrt(snapThresholdSq) of it.</summary>
    public static Vector2 LerpSnap(Vector2 value1, Vector2 value2, float amount, float snapThresholdSq = 0.1f)
    {
        Vector2 result = Vector2.Lerp(value1, value2, amount);
        return (result - value2).LengthSquared() <= snapThresholdSq ? value2 : result;
    }

    public static Vector2 Floor(this Vector2 val) => new Vector2(MathF.Floor(val.X), MathF.Floor(val.Y));

    public static float Angle(this Vector2 vector) => MathF.Atan2(vector.Y, vector.X);

    public static Vector2 AngleToVector(float angleRadians, float length)
    {
        return new Vector2(MathF.Cos(angleRadians) * length, MathF.Sin(angleRadians) * length);
    }

    public static Vector2 Rotate(this Vector2 vec, float angleRadians)
    {
        float cos = MathF.Cos(angleRadians);
        float sin = MathF.Sin(angleRadians);
        return new Vector2(vec.X * cos - vec.Y * sin, vec.X * sin + vec.Y * cos);
    }

    public static Vector2 SafeNormalize(this Vector2 vec) => SafeNormalize(vec, Vector2.Zero);

    public static Vector2 SafeNormalize(this Vector2 vec, Vector2 ifZero)
    {
        return vec == Vector2.Zero ? ifZero : Vector2.Normalize(vec);
    }

    /// <summary>A quarter turn clockwise on screen (y points down): right becomes down.</summary>
    public static Vector2 TurnRight(this Vector2 vec) => new Vector2(-vec.Y, vec.X);

    // ---- Colours ----

    /// <summary>"rrggbb" (a leading '#' is allowed).</summary>
    public static Color HexToColor(string hex)
    {
        hex = hex.TrimStart('#');
        return new Color(HexByte(hex, 0), HexByte(hex, 2), HexByte(hex, 4));
    }

    /// <summary>"rrggbbaa" (a leading '#' is allowed).</summary>
    public static Color HexToColorWithAlpha(string hex)
    {
        hex = hex.TrimStart('#');
        return new Color(HexByte(hex, 0), HexByte(hex, 2), HexByte(hex, 4), HexByte(hex, 6));
    }

    private static int HexByte(string hex, int at)
    {
        return at + 2 <= hex.Length ? int.Parse(hex.Substring(at, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture) : 255;
    }

    // ---- Random ----

    public static float NextFloat(this Random random) => (float)random.NextDouble();

    public static float NextFloat(this Random random, float max) => random.NextFloat() * max;

    public static float NextAngle(this Random random) => random.NextFloat() * DoublePI;

    public static float Range(this Random random, float min, float max) => min + random.NextFloat(max - min);

    public static int Range(this Random random, int min, int max) => min + random.Next(max - min);

    public static T Choose<T>(this Random random, T a, T b) => random.Next(2) == 0 ? a : b;
}
