// Stand-in for the engine's (Monocle) immediate-mode drawing helpers: there is no screen here, so they draw nothing.
using Microsoft.Xna.Framework;

namespace Monocle;

public static class Draw
{
    public static void Rect(Vector2 position, float width, float height, Color color) { }

    public static void Rect(float x, float y, float width, float height, Color color) { }

    public static void Rect(Collider collider, Color color) { }

    public static void HollowRect(float x, float y, float width, float height, Color color) { }

    public static void Line(Vector2 start, Vector2 end, Color color) { }

    public static void Circle(Vector2 position, float radius, Color color, int resolution) { }

    public static void Circle(Vector2 position, float radius, Color color, float thickness, int resolution) { }
}
