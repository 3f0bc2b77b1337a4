// Stand-in for the engine's (Monocle) colliders: Collider, Hitbox, Circle and ColliderList, tested against each other, points, rectangles and lines.
using System;
using Microsoft.Xna.Framework;

namespace Monocle;

public abstract class Collider
{
    /// <summary>Offset from the entity's position.</summary>
    public Vector2 Position;

    /// <summary>
    /// Here any code can set this. Monocle's Collider keeps the setter private and sets the entity
    /// when the collider is added to one.
    /// </summary>
    public virtual Entity Entity { get; set; }

    public abstract float Width { get; }
    public abstract float Height { get; }
    public abstract float Left { get; }
    public abstract float Top { get; }
    public abstract float Right { get; }
    public abstract float Bottom { get; }

    public float CenterX => Left + Width / 2f;

    public float CenterY => Top + Height / 2f;

    /// <summary>The centre relative to the entity.</summary>
    public Vector2 Center => new Vector2(CenterX, CenterY);

    public Vector2 AbsolutePosition => Entity == null ? Position : Entity.Position + Position;
    public float AbsoluteLeft => (Entity?.X ?? 0f) + Left;
    public float AbsoluteRight => (Entity?.X ?? 0f) + Right;
    public float AbsoluteTop => (Entity?.Y ?? 0f) + Top;
    public float AbsoluteBottom => (Entity?.Y ?? 0f) + Bottom;

    public Rectangle Bounds => new Rectangle((int)AbsoluteLeft, (int)AbsoluteTop, (int)Width, (int)Height);

    /// <summary>
    /// A collider of a type not matched here gives false in this stub. Monocle's Collider.Collide
    /// throws for a collider type it does not handle.
    /// </summary>
    public bool Collide(Collider other)
    {
        return other switch
        {
            Hitbox hitbox => CollideHitbox(hitbox),
            Circle circle => CollideCircle(circle),
            ColliderList list => CollideList(list),
            _ => false,
        };
    }

    public bool Collide(Entity entity)
    {
        return entity?.Collider != null && Collide(entity.Collider);
    }

    public abstract bool Collide(Vector2 point);
    public abstract bool Collide(Rectangle rect);
    public abstract bool Collide(Vector2 from, Vector2 to);
    public abstract Collider Clone();

    internal abstract bool CollideHitbox(Hitbox hitbox);
    internal abstract bool CollideCircle(Circle circle);

    internal bool CollideList(ColliderList list)
    {
        foreach (Collider collider in list.colliders)
        {
            if (Collide(collider))
                return true;
        }
        return false;
    }

    // ---- Geometry shared by the colliders (touching edges do not count) ----

    internal static bool RectRect(float l1, float t1, float r1, float b1, float l2, float t2, float r2, float b2)
    {
        return l1 < r2 && r1 > l2 && t1 < b2 && b1 > t2;
    }

    internal static bool RectPoint(float l, float t, float r, float b, Vector2 p)
    {
        return p.X >= l && p.X < r && p.Y >= t && p.Y < b;
    }

    internal static bool CircleRect(Vector2 center, float radius, float l, float t, float r, float b)
    {
        float x = Math.Clamp(center.X, l, r);
        float y = Math.Clamp(center.Y, t, b);
        return Vector2.DistanceSquared(center, new Vector2(x, y)) < radius * radius;
    }

    internal static Vector2 ClosestOnSegment(Vector2 from, Vector2 to, Vector2 p)
    {
        Vector2 d = to - from;
        float lengthSq = d.LengthSquared();
        if (lengthSq <= 0f)
            return from;
        float t = Math.Clamp(Vector2.Dot(p - from, d) / lengthSq, 0f, 1f);
        return from + d * t;
    }

    internal static bool CircleLine(Vector2 center, float radius, Vector2 from, Vector2 to)
    {
        return Vector2.DistanceSquared(center, ClosestOnSegment(from, to, center)) < radius * radius;
    }

    internal static bool SegmentSegment(Vector2 a1, Vector2 a2, Vector2 b1, Vector2 b2)
    {
        Vector2 r = a2 - a1;
        Vector2 s = b2 - b1;
        float denominator = r.X * s.Y - r.Y * s.X;
        if (denominator == 0f)
            return false;
        Vector2 q = b1 - a1;
        float t = (q.X * s.Y - q.Y * s.X) / denominator;
        float u = (q.X * r.Y - q.Y * r.X) / denominator;
        return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
    }

    internal static bool RectLine(float l, float t, float r, float b, Vector2 from, Vector2 to)
    {
        if (RectPoint(l, t, r, b, from) || RectPoint(l, t, r, b, to))
            return true;
        var tl = new Vector2(l, t);
        var tr = new Vector2(r, t);
        var bl = new Vector2(l, b);
        var br = new Vector2(r, b);
        return SegmentSegment(from, to, tl, tr) || SegmentSegment(from, to, tr, br)
            || SegmentSegment(from, to, br, bl) || SegmentSegment(from, to, bl, tl);
    }
}

/// <summary>An axis-aligned box; Position is its top-left relative to the entity.</summary>
public class Hitbox : Collider
{
    private float width;
    private float height;

    public Hitbox(float width, float height, float x = 0f, float y = 0f)
    {
        this.width = width;
        this.height = height;
        Position = new Vector2(x, y);
    }

    public override float Width => width;
    public override float Height => height;
    public override float Left => Position.X;
    public override float Top => Position.Y;
    public override float Right => Position.X + width;
    public override float Bottom => Position.Y + height;

    public override bool Collide(Vector2 point)
        => RectPoint(AbsoluteLeft, AbsoluteTop, AbsoluteRight, AbsoluteBottom, point);

    public override bool Collide(Rectangle rect)
        => RectRect(AbsoluteLeft, AbsoluteTop, AbsoluteRight, AbsoluteBottom, rect.Left, rect.Top, rect.Right, rect.Bottom);

    public override bool Collide(Vector2 from, Vector2 to)
        => RectLine(AbsoluteLeft, AbsoluteTop, AbsoluteRight, AbsoluteBottom, from, to);

    public override Collider Clone() => new Hitbox(width, height, Position.X, Position.Y);

    internal override bool CollideHitbox(Hitbox other)
        => RectRect(AbsoluteLeft, AbsoluteTop, AbsoluteRight, AbsoluteBottom,
            other.AbsoluteLeft, other.AbsoluteTop, other.AbsoluteRight, other.AbsoluteBottom);

    internal override bool CollideCircle(Circle circle)
        => CircleRect(circle.AbsolutePosition, circle.Radius, AbsoluteLeft, AbsoluteTop, AbsoluteRight, AbsoluteBottom);
}

/// <summary>A circle; Position is its centre relative to the entity.</summary>
public class Circle : Collider
{
    public float Radius;

    public Circle(float radius, float x = 0f, float y = 0f)
    {
        Radius = radius;
        Position = new Vector2(x, y);
    }

    public override float Width => Radius * 2f;
    public override float Height => Radius * 2f;
    public override float Left => Position.X - Radius;
    public override float Top => Position.Y - Radius;
    public override float Right => Position.X + Radius;
    public override float Bottom => Position.Y + Radius;

    public override bool Collide(Vector2 point)
        => Vector2.DistanceSquared(AbsolutePosition, point) < Radius * Radius;

    public override bool Collide(Rectangle rect)
        => CircleRect(AbsolutePosition, Radius, rect.Left, rect.Top, rect.Right, rect.Bottom);

    public override bool Collide(Vector2 from, Vector2 to)
        => CircleLine(AbsolutePosition, Radius, from, to);

    public override Collider Clone() => new Circle(Radius, Position.X, Position.Y);

    internal override bool CollideHitbox(Hitbox hitbox) => hitbox.CollideCircle(this);

    internal override bool CollideCircle(Circle other)
    {
        float reach = Radius + other.Radius;
        return Vector2.DistanceSquared(AbsolutePosition, other.AbsolutePosition) < reach * reach;
    }
}

/// <summary>Several colliders acting as one; each keeps its own offset from the entity.</summary>
public class ColliderList : Collider
{
    public Collider[] colliders;

    public ColliderList(params Collider[] colliders)
    {
        this.colliders = colliders ?? Array.Empty<Collider>();
    }

    /// <summary>Setting it points every member at the same entity.</summary>
    public override Entity Entity
    {
        get => base.Entity;
        set
        {
            base.Entity = value;
            foreach (Collider collider in colliders)
                collider.Entity = value;
        }
    }

    public override float Width => Right - Left;
    public override float Height => Bottom - Top;
    public override float Left => Min(c => c.Left);
    public override float Top => Min(c => c.Top);
    public override float Right => Max(c => c.Right);
    public override float Bottom => Max(c => c.Bottom);

    private float Min(Func<Collider, float> get)
    {
        if (colliders.Length == 0)
            return 0f;
        float result = float.MaxValue;
        foreach (Collider collider in colliders)
            result = Math.Min(result, get(collider));
        return result;
    }

    private float Max(Func<Collider, float> get)
    {
        if (colliders.Length == 0)
            return 0f;
        float result = float.MinValue;
        foreach (Collider collider in colliders)
            result = Math.Max(result, get(collider));
        return result;
    }

    private bool Any(Func<Collider, bool> test)
    {
        foreach (Collider collider in colliders)
        {
            if (test(collider))
                return true;
        }
        return false;
    }

    public override bool Collide(Vector2 point) => Any(c => c.Collide(point));

    public override bool Collide(Rectangle rect) => Any(c => c.Collide(rect));

    public override bool Collide(Vector2 from, Vector2 to) => Any(c => c.Collide(from, to));

    public override Collider Clone()
    {
        var clones = new Collider[colliders.Length];
        for (int i = 0; i < colliders.Length; i++)
            clones[i] = colliders[i].Clone();
        return new ColliderList(clones);
    }

    internal override bool CollideHitbox(Hitbox hitbox) => Any(c => c.CollideHitbox(hitbox));

    internal override bool CollideCircle(Circle circle) => Any(c => c.CollideCircle(circle));
}
