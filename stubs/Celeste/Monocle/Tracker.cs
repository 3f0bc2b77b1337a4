// Stand-in for the engine's (Monocle) entity/component tracker and its [Tracked] attribute: answers for every type by scanning the scene.
using System;
using System.Collections.Generic;

namespace Monocle;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
public class Tracked : Attribute
{
    public bool Inherited;

    public Tracked(bool inherited = false)
    {
        Inherited = inherited;
    }
}

public class Tracker
{
    private readonly Scene scene;

    public Tracker(Scene scene)
    {
        this.scene = scene;
    }

    /// <summary>Every entity in the scene that is a T, in add order (a new list each call).</summary>
    public List<Entity> GetEntities<T>() where T : Entity
    {
        var list = new List<Entity>();
        foreach (Entity entity in scene.Entities)
        {
            if (entity is T)
                list.Add(entity);
        }
        return list;
    }

    /// <summary>The first entity in the scene that is a T, or null.</summary>
    public T GetEntity<T>() where T : Entity
    {
        foreach (Entity entity in scene.Entities)
        {
            if (entity is T t)
                return t;
        }
        return null;
    }

    /// <summary>Every component that is a T on an entity in the scene (a new list each call).</summary>
    public List<Component> GetComponents<T>() where T : Component
    {
        var list = new List<Component>();
        foreach (Entity entity in scene.Entities)
        {
            foreach (Component component in entity.Components)
            {
                if (component is T)
                    list.Add(component);
            }
        }
        return list;
    }

    /// <summary>The first component that is a T on an entity in the scene, or null.</summary>
    public T GetComponent<T>() where T : Component
    {
        foreach (Entity entity in scene.Entities)
        {
            foreach (Component component in entity.Components)
            {
                if (component is T t)
                    return t;
            }
        }
        return null;
    }
}
