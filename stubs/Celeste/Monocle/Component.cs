// Stand-in for the engine's (Monocle) component base class and an entity's component list.
using System.Collections;
using System.Collections.Generic;

namespace Monocle;

/// <summary>
/// Components learn their entity through Added and lose it through Removed, and reach the scene
/// only through that entity; the other hooks are empty for subclasses to override.
/// </summary>
public class Component
{
    public bool Active;
    public bool Visible;

    public Component(bool active, bool visible)
    {
        Active = active;
        Visible = visible;
    }

    public Entity Entity { get; private set; }

    public Scene Scene => Entity?.Scene;

    public virtual void Added(Entity entity)
    {
        Entity = entity;
    }

    public virtual void Removed(Entity entity)
    {
        Entity = null;
    }

    public virtual void EntityAdded(Scene scene)
    {
    }

    public virtual void EntityRemoved(Scene scene)
    {
    }

    public virtual void EntityAwake()
    {
    }

    public virtual void SceneEnd(Scene scene)
    {
    }

    public virtual void Update()
    {
    }

    public virtual void Render()
    {
    }

    public void RemoveSelf()
    {
        Entity?.Remove(this);
    }
}

/// <summary>An entity's components in add order; adds and removes apply at once.</summary>
public class ComponentList : IEnumerable<Component>
{
    private readonly Entity entity;
    private readonly List<Component> components = new List<Component>();

    public ComponentList(Entity entity)
    {
        this.entity = entity;
    }

    public void Add(Component component)
    {
        if (component == null || components.Contains(component))
            return;
        components.Add(component);
        component.Added(entity);
    }

    public void Remove(Component component)
    {
        if (component != null && components.Remove(component))
            component.Removed(entity);
    }

    public T Get<T>() where T : Component
    {
        foreach (Component component in components)
        {
            if (component is T t)
                return t;
        }
        return null;
    }

    public IEnumerator<Component> GetEnumerator() => components.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
