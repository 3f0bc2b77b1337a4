// Stand-in for the engine's (Monocle) entity base class: position, components, a collider and the collision helpers the game uses.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>
/// Holds a position, a component list and a collider, passes scene events and each frame's update
/// and render on to its components, and answers collision queries against the scene tracker's
/// entities of a type.
/// </summary>
public class Entity
{
    public Vector2 Position;
    public bool Active = true;
    public bool Visible = true;
    public bool Collidable = true;

    private Collider collider;

    public Entity()
    {
        Components = new ComponentList(this);
    }

    public Entity(Vector2 position) : this()
    {
        Position = position;
    }

    public Scene Scene { get; private set; }

    public ComponentList Components { get; }

    /// <summary>
    /// A plain value in this stub; Monocle's setter also moves the entity to its new place in the
    /// scene's depth order.
    /// </summary>
    public int Depth { get; set; }

    public float X
    {
        get => Position.X;
        set => Position.X = value;
    }

    public float Y
    {
        get => Position.Y;
        set => Position.Y = value;
    }

    /// <summary>Setting it points the collider at this entity.</summary>
    public Collider Collider
    {
        get => collider;
        // Monocle calls Removed on the old collider and Added on the new one; this stub only sets
        // the new collider's Entity, so a replaced collider still points here.
        set
        {
            collider = value;
            if (value != null)
                value.Entity = this;
        }
    }

    // ---- Collider-relative geometry (the position itself when there is no collider) ----

    public float Width => collider?.Width ?? 0f;

    public float Height => collider?.Height ?? 0f;

    public float Left
    {
        get => collider == null ? X : X + collider.Left;
        set => X = collider == null ? value : value - collider.Left;
    }

    public float Right
    {
        get => collider == null ? X : X + collider.Right;
        set => X = collider == null ? value : value - collider.Right;
    }

    public float Top
    {
        get => collider == null ? Y : Y + collider.Top;
        set => Y = collider == null ? value : value - collider.Top;
    }

    public float Bottom
    {
        get => collider == null ? Y : Y + collider.Bottom;
        set => Y = collider == null ? value : value - collider.Bottom;
    }

    public float CenterX => collider == null ? X : X + collider.CenterX;

    public float CenterY => collider == null ? Y : Y + collider.CenterY;

    public Vector2 Center => new Vector2(CenterX, CenterY);

    public Vector2 TopCenter => new Vector2(CenterX, Top);

    public Vector2 TopRight => new Vector2(Right, Top);

    public Vector2 BottomCenter => new Vector2(CenterX, Bottom);

    // ---- Scene life cycle ----

    public virtual void Added(Scene scene)
    {
        Scene = scene;
        foreach (Component component in Components.ToList())
            component.EntityAdded(scene);
    }

    public virtual void Removed(Scene scene)
    {
        foreach (Component component in Components.ToList())
            component.EntityRemoved(scene);
        Scene = null;
    }

    public virtual void Awake(Scene scene)
    {
        foreach (Component component in Components.ToList())
        {
            if (component.Entity == this)
                component.EntityAwake();
        }
    }

    public virtual void SceneEnd(Scene scene)
    {
        foreach (Component component in Components.ToList())
            component.SceneEnd(scene);
    }

    public virtual void Update()
    {
        // Walks a copy and skips components removed earlier in this pass, unlike Monocle, whose
        // list holds adds and removes until the pass ends.
        foreach (Component component in Components.ToList())
        {
            if (component.Active && component.Entity == this)
                component.Update();
        }
    }

    public virtual void Render()
    {
        foreach (Component component in Components.ToList())
        {
            if (component.Visible && component.Entity == this)
                component.Render();
        }
    }

    public void RemoveSelf()
    {
        Scene?.Remove(this);
    }

    public T SceneAs<T>() where T : Scene => Scene as T;

    // ---- Components (applied at once) ----

    public void Add(Component component)
    {
        Components.Add(component);
    }

    public void Add(params Component[] components)
    {
        foreach (Component component in components)
            Components.Add(component);
    }

    public void Remove(Component component)
    {
        Components.Remove(component);
    }

    public T Get<T>() where T : Component => Components.Get<T>();

    // ---- Collision helpers (others must be Collidable; the entity itself is skipped) ----

    public bool CollideCheck(Entity other)
    {
        return other != null && other != this && other.Collidable
            && collider != null && other.collider != null
            && collider.Collide(other.collider);
    }

    public bool CollideCheck(Entity other, Vector2 at)
    {
        Vector2 old = Position;
        Position = at;
        bool result = CollideCheck(other);
        Position = old;
        return result;
    }

    public bool CollideCheck<T>() where T : Entity
    {
        return CollideFirst<T>() != null;
    }

    public bool CollideCheck<T>(Vector2 at) where T : Entity
    {
        return CollideFirst<T>(at) != null;
    }

    /// <summary>Whether a T not touched now would be touched at the given position.</summary>
    public bool CollideCheckOutside<T>(Vector2 at) where T : Entity
    {
        return CollideFirstOutside<T>(at) != null;
    }

    public T CollideFirst<T>() where T : Entity
    {
        if (Scene == null || collider == null)
            return null;
        foreach (Entity other in Scene.Tracker.GetEntities<T>())
        {
            if (CollideCheck(other))
                return (T)other;
        }
        return null;
    }

    public T CollideFirst<T>(Vector2 at) where T : Entity
    {
        Vector2 old = Position;
        Position = at;
        T result = CollideFirst<T>();
        Position = old;
        return result;
    }

    /// <summary>The first T not touched now that would be touched at the given position.</summary>
    public T CollideFirstOutside<T>(Vector2 at) where T : Entity
    {
        if (Scene == null || collider == null)
            return null;
        foreach (Entity other in Scene.Tracker.GetEntities<T>())
        {
            if (!CollideCheck(other) && CollideCheck(other, at))
                return (T)other;
        }
        return null;
    }

    public List<Entity> CollideAll<T>() where T : Entity
    {
        var list = new List<Entity>();
        if (Scene == null || collider == null)
            return list;
        foreach (Entity other in Scene.Tracker.GetEntities<T>())
        {
            if (CollideCheck(other))
                list.Add(other);
        }
        return list;
    }

    public List<Entity> CollideAll<T>(Vector2 at) where T : Entity
    {
        Vector2 old = Position;
        Position = at;
        List<Entity> result = CollideAll<T>();
        Position = old;
        return result;
    }
}
