// Stand-in for the engine's (Monocle) quadratic Bezier curve.
using Microsoft.Xna.Framework;

namespace Monocle;

public struct SimpleCurve
{
    public Vector2 Begin;
    public Vector2 End;
    public Vector2 Control;

    public SimpleCurve(Vector2 begin, Vector2 end, Vector2 control)
    {
        Begin = begin;
        End = end;
        Control = control;
    }

    public Vector2 GetPoint(float percent)
    {
        float inverse = 1f - percent;
        return inverse * inverse * Begin + 2f * inverse * percent * Control + percent * percent * End;
    }

    /// <summary>The length measured along `resolution` straight pieces.</summary>
    public float GetLengthParametric(int resolution)
    {
        float length = 0f;
        Vector2 last = Begin;
        for (int i = 1; i <= resolution; i++)
        {
            Vector2 point = GetPoint(i / (float)resolution);
            length += Vector2.Distance(last, point);
            last = point;
        }
        return length;
    }
}
