// Stand-in for the engine's (Monocle) scene: an entity list with queued adds and removes, updated and rendered once a frame.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Scene
{
    private readonly List<Entity> entities = new List<Entity>();
    private readonly List<Entity> toAdd = new List<Entity>();
    private readonly List<Entity> toRemove = new List<Entity>();

    /// <summary>Seconds of (scaled) time this scene has been updated.</summary>
    public float TimeActive;

    public Scene()
    {
        Tracker = new Tracker(this);
    }

    public Tracker Tracker { get; }

    /// <summary>The entities in the scene, in add order (read-only use).</summary>
    public List<Entity> Entities => entities;

    /// <summary>Queues an entity to join the scene at the next UpdateLists.</summary>
    public void Add(Entity entity)
    {
        if (entity == null || toAdd.Contains(entity))
            return;
        toRemove.Remove(entity);
        if (!entities.Contains(entity))
            toAdd.Add(entity);
    }

    /// <summary>Queues an entity to leave the scene at the next UpdateLists.</summary>
    public void Remove(Entity entity)
    {
        if (entity == null || toRemove.Contains(entity))
            return;
        if (toAdd.Remove(entity))
            return;
        if (entities.Contains(entity))
            toRemove.Add(entity);
    }

    /// <summary>Applies the queued adds (Added for each, then Awake for each of that batch) and removes (Removed).</summary>
    public void UpdateLists()
    {
        if (toAdd.Count > 0)
        {
            var batch = toAdd.ToList();
            toAdd.Clear();
            foreach (Entity entity in batch)
            {
                entities.Add(entity);
                TraceEntity("added", entity);
                entity.Added(this);
            }
            foreach (Entity entity in batch)
            {
                if (entity.Scene == this)
                    entity.Awake(this);
            }
        }

        if (toRemove.Count > 0)
        {
            var batch = toRemove.ToList();
            toRemove.Clear();
            foreach (Entity entity in batch)
            {
                if (!entities.Remove(entity))
                    continue;
                TraceEntity("removed", entity);
                entity.Removed(this);
            }
        }
    }

    private static void TraceEntity(string what, Entity entity)
    {
        Type type = entity.GetType();
        if (type.Assembly == typeof(Entity).Assembly)
            return;
        Engine.Trace($"{what} {type.Name} at ({(int)Math.Round(entity.X)}, {(int)Math.Round(entity.Y)})");
    }

    public virtual void Begin()
    {
        UpdateLists();
    }

    public virtual void End()
    {
        foreach (Entity entity in entities.ToList())
            entity.SceneEnd(this);
    }

    public virtual void BeforeUpdate()
    {
        TimeActive += Engine.DeltaTime;
        UpdateLists();
    }

    public virtual void Update()
    {
        foreach (Entity entity in entities.ToList())
        {
            if (entity.Active && entity.Scene == this)
                entity.Update();
        }
        UpdateLists();
    }

    public virtual void AfterUpdate()
    {
    }

    /// <summary>Calls Render on the visible entities, deepest (highest Depth) first.</summary>
    public virtual void Render()
    {
        foreach (Entity entity in entities.OrderByDescending(e => e.Depth).ToList())
        {
            if (entity.Visible && entity.Scene == this)
                entity.Render();
        }
    }

    /// <summary>True on the frames where TimeActive crosses a multiple of the interval.</summary>
    public bool OnInterval(float interval)
    {
        return (int)((TimeActive - Engine.DeltaTime) / interval) < (int)(TimeActive / interval);
    }

    /// <summary>Whether the line from..to touches a collidable T in the scene.</summary>
    public bool CollideCheck<T>(Vector2 from, Vector2 to) where T : Entity
    {
        foreach (Entity entity in Tracker.GetEntities<T>())
        {
            if (entity.Collidable && entity.Collider != null && entity.Collider.Collide(from, to))
                return true;
        }
        return false;
    }
}
