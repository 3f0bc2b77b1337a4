// Stand-in for the game's platforms and actors (Platform, Solid, JumpThru, Actor, StaticMover): plain whole-pixel physics, written from how the mod calls it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public delegate void Collision(CollisionData data);

public delegate DashCollisionResults DashCollision(Player player, Vector2 direction);

public enum DashCollisionResults
{
    NormalCollision,
    Rebound,
    Bounce,
    Ignore,
}

public struct CollisionData
{
    public Vector2 Direction;
    public Vector2 Moved;
    public Vector2 TargetPosition;
    public Platform Hit;
    public Solid Pusher;
}

// Something actors stand on: moves in whole pixels, the fraction kept in movementCounter.
public abstract class Platform : Entity
{
    public Vector2 movementCounter;
    public Vector2 LiftSpeed;
    public DashCollision OnDashCollide;
    public bool Safe;
    public List<StaticMover> staticMovers = new();

    public Vector2 ExactPosition => Position + movementCounter;

    public Platform(Vector2 position, bool safe) : base(position)
    {
        Safe = safe;
    }

    public override void Awake(Scene scene)
    {
        base.Awake(scene);
        foreach (Component component in scene.Tracker.GetComponents<StaticMover>())
            TryAttach((StaticMover)component);
    }

    // LiftSpeed holds this frame's moves only.
    public override void Update()
    {
        // This clears LiftSpeed before the components update, so moves they make keep their
        // LiftSpeed into the next frame; the game's Platform clears it after base.Update instead.
        LiftSpeed = Vector2.Zero;
        base.Update();
    }

    // Whether a static mover wants to stick to this platform.
    internal abstract bool Accepts(StaticMover mover);

    internal bool TryAttach(StaticMover mover)
    {
        if (mover.Platform != null || mover.Entity == null || mover.Entity == this || !Accepts(mover))
            return false;
        mover.Platform = this;
        staticMovers.Add(mover);
        mover.OnAttach?.Invoke(this);
        return true;
    }

    public void MoveStaticMovers(Vector2 amount)
    {
        foreach (StaticMover mover in staticMovers.ToArray())
            mover.Move(amount);
    }

    public void DestroyStaticMovers()
    {
        foreach (StaticMover mover in staticMovers.ToArray())
            mover.Destroy();
        staticMovers.Clear();
    }

    public void MoveH(float moveH)
    {
        LiftSpeed.X = Engine.DeltaTime == 0f ? 0f : moveH / Engine.DeltaTime;
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move != 0)
        {
            movementCounter.X -= move;
            MoveHExact(move);
        }
    }

    public void MoveV(float moveV)
    {
        LiftSpeed.Y = Engine.DeltaTime == 0f ? 0f : moveV / Engine.DeltaTime;
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move != 0)
        {
            movementCounter.Y -= move;
            MoveVExact(move);
        }
    }

    public void MoveTo(Vector2 position)
    {
        MoveH(position.X - ExactPosition.X);
        MoveV(position.Y - ExactPosition.Y);
    }

    public abstract void MoveHExact(int move);

    public abstract void MoveVExact(int move);
}

// A wall or floor: blocks actors, carries its riders and pushes the actors it moves into.
[Tracked(true)]
public class Solid : Platform
{
    // Filled by GetRiders for one move, cleared at its end.
    public static HashSet<Actor> riders = new();

    public bool AllowStaticMovers = true;

    public Solid(Vector2 position, float width, float height, bool safe) : base(position, safe)
    {
        Collider = new Hitbox(width, height);
    }

    internal override bool Accepts(StaticMover mover) =>
        AllowStaticMovers && mover.SolidChecker != null && mover.SolidChecker(this);

    public void GetRiders()
    {
        if (Scene == null)
            return;
        foreach (Entity entity in Scene.Tracker.GetEntities<Actor>())
        {
            Actor actor = (Actor)entity;
            if (actor.IsRiding(this))
                riders.Add(actor);
        }
    }

    public Player GetPlayerRider()
    {
        if (Scene == null)
            return null;
        foreach (Entity entity in Scene.Tracker.GetEntities<Player>())
        {
            Player player = (Player)entity;
            if (player.IsRiding(this))
                return player;
        }
        return null;
    }

    public override void MoveHExact(int move)
    {
        if (Scene == null)
        {
            X += move;
            return;
        }
        GetRiders();
        X += move;
        MoveActors(new Vector2(move, 0f));
        riders.Clear();
        // Static movers move after the actors here; the game's Solid moves them before it pushes
        // or carries actors.
        MoveStaticMovers(new Vector2(move, 0f));
    }

    public override void MoveVExact(int move)
    {
        if (Scene == null)
        {
            Y += move;
            return;
        }
        GetRiders();
        Y += move;
        MoveActors(new Vector2(0f, move));
        riders.Clear();
        MoveStaticMovers(new Vector2(0f, move));
    }

    // After the solid moved by one axis step: actors it now overlaps are pushed out of it (a push
    // into another solid squishes them), its riders are carried along.
    private void MoveActors(Vector2 move)
    {
        if (!Collidable)
            return;
        bool horizontal = move.X != 0f;
        foreach (Entity entity in Scene.Tracker.GetEntities<Actor>())
        {
            Actor actor = (Actor)entity;
            if (!actor.AllowPushing)
                continue;
            bool collidable = actor.Collidable;
            actor.Collidable = true;
            if (!actor.TreatNaive && CollideCheck(actor, Position))
            {
                Collidable = false;
                if (horizontal)
                    actor.MoveHExact((int)(move.X > 0 ? Right - actor.Left : Left - actor.Right), actor.SquishCallback, this);
                else
                    actor.MoveVExact((int)(move.Y > 0 ? Bottom - actor.Top : Top - actor.Bottom), actor.SquishCallback, this);
                actor.LiftSpeed = LiftSpeed;
                Collidable = true;
            }
            else if (riders.Contains(actor))
            {
                Collidable = false;
                if (actor.TreatNaive)
                    actor.NaiveMove(move);
                else if (horizontal)
                    actor.MoveHExact((int)move.X);
                else
                    actor.MoveVExact((int)move.Y);
                actor.LiftSpeed = LiftSpeed;
                Collidable = true;
            }
            actor.Collidable = collidable;
        }
    }
}

// A one-way platform: actors land on it from above and ride it.
[Tracked(true)]
public class JumpThru : Platform
{
    public JumpThru(Vector2 position, int width, bool safe) : base(position, safe)
    {
        Collider = new Hitbox(width, 5f);
    }

    internal override bool Accepts(StaticMover mover) =>
        mover.JumpThruChecker != null && mover.JumpThruChecker(this);

    public override void MoveHExact(int move) => MoveExact(new Vector2(move, 0f));

    public override void MoveVExact(int move) => MoveExact(new Vector2(0f, move));

    private void MoveExact(Vector2 move)
    {
        List<Actor> riding = new();
        if (Scene != null && Collidable)
        {
            foreach (Entity entity in Scene.Tracker.GetEntities<Actor>())
            {
                if (entity is Actor actor && actor.IsRiding(this))
                    riding.Add(actor);
            }
        }
        Position += move;
        foreach (Actor actor in riding)
        {
            if (actor.TreatNaive)
                actor.NaiveMove(move);
            else if (move.X != 0f)
                actor.MoveHExact((int)move.X);
            else
                actor.MoveVExact((int)move.Y);
            actor.LiftSpeed = LiftSpeed;
        }
        MoveStaticMovers(move);
    }
}

// Something that moves by whole pixels and stops at solids: the player, debris, blasts.
[Tracked(true)]
public class Actor : Entity
{
    public Collision SquishCallback;
    public bool TreatNaive;
    public bool AllowPushing = true;
    public bool IgnoreJumpThrus;
    public Vector2 movementCounter;

    /// <summary>
    /// This is a plain property; the game's Actor keeps the last non-zero lift speed for a short
    /// grace time and returns it while the current one is zero.
    /// </summary>
    public Vector2 LiftSpeed { get; set; }

    public Actor(Vector2 position) : base(position)
    {
        SquishCallback = OnSquish;
    }

    // Pushed into a solid: gone (the player dies instead).
    public virtual void OnSquish(CollisionData data)
    {
        // The game's Actor first tries to wiggle out of the solid and removes itself only when
        // that fails; this stub removes the actor at once.
        RemoveSelf();
    }

    public virtual bool IsRiding(Solid solid) => CollideCheck(solid, Position + Vector2.UnitY);

    public virtual bool IsRiding(JumpThru jumpThru) =>
        !CollideCheck(jumpThru) && CollideCheck(jumpThru, Position + Vector2.UnitY);

    public bool OnGround(int downCheck = 1)
    {
        Vector2 at = Position + Vector2.UnitY * downCheck;
        return CollideCheck<Solid>(at) || (!IgnoreJumpThrus && CollideCheckOutside<JumpThru>(at));
    }

    public void NaiveMove(Vector2 amount)
    {
        movementCounter += amount;
        int moveX = (int)Math.Round(movementCounter.X);
        int moveY = (int)Math.Round(movementCounter.Y);
        Position += new Vector2(moveX, moveY);
        movementCounter -= new Vector2(moveX, moveY);
    }

    public bool MoveH(float moveH, Collision onCollide = null, Solid pusher = null)
    {
        movementCounter.X += moveH;
        int move = (int)Math.Round(movementCounter.X);
        if (move == 0)
            return false;
        movementCounter.X -= move;
        return MoveHExact(move, onCollide, pusher);
    }

    public bool MoveV(float moveV, Collision onCollide = null, Solid pusher = null)
    {
        movementCounter.Y += moveV;
        int move = (int)Math.Round(movementCounter.Y);
        if (move == 0)
            return false;
        movementCounter.Y -= move;
        return MoveVExact(move, onCollide, pusher);
    }

    // Steps one pixel at a time; true (and onCollide called) when a solid stops it.
    public bool MoveHExact(int moveH, Collision onCollide = null, Solid pusher = null)
    {
        Vector2 target = Position + Vector2.UnitX * moveH;
        int sign = Math.Sign(moveH);
        int moved = 0;
        while (moveH != 0)
        {
            Solid hit = CollideFirst<Solid>(Position + Vector2.UnitX * sign);
            if (hit != null)
            {
                movementCounter.X = 0f;
                onCollide?.Invoke(new CollisionData
                {
                    Direction = Vector2.UnitX * sign,
                    Moved = Vector2.UnitX * moved,
                    TargetPosition = target,
                    Hit = hit,
                    Pusher = pusher,
                });
                return true;
            }
            moved += sign;
            moveH -= sign;
            X += sign;
        }
        return false;
    }

    public bool MoveVExact(int moveV, Collision onCollide = null, Solid pusher = null)
    {
        Vector2 target = Position + Vector2.UnitY * moveV;
        int sign = Math.Sign(moveV);
        int moved = 0;
        while (moveV != 0)
        {
            Vector2 at = Position + Vector2.UnitY * sign;
            Platform hit = CollideFirst<Solid>(at);
            if (hit == null && sign > 0 && !IgnoreJumpThrus)
                hit = CollideFirstOutside<JumpThru>(at);
            if (hit != null)
            {
                movementCounter.Y = 0f;
                onCollide?.Invoke(new CollisionData
                {
                    Direction = Vector2.UnitY * sign,
                    Moved = Vector2.UnitY * moved,
                    TargetPosition = target,
                    Hit = hit,
                    Pusher = pusher,
                });
                return true;
            }
            moved += sign;
            moveV -= sign;
            Y += sign;
        }
        return false;
    }
}

// Sticks an entity to the platform its checker finds; the platform's moves move it too.
public class StaticMover : Component
{
    public Func<Solid, bool> SolidChecker;
    public Func<JumpThru, bool> JumpThruChecker;
    public Action<Platform> OnAttach;
    public Action OnEnable;
    public Action OnDisable;
    public Action OnDestroy;
    public Platform Platform;

    public StaticMover() : base(false, false)
    {
    }

    // Looks for a platform when its entity wakes up (platforms also look when they wake up).
    public override void EntityAwake()
    {
        base.EntityAwake();
        if (Platform != null || Scene == null)
            return;
        foreach (Entity entity in Scene.Tracker.GetEntities<Solid>())
        {
            if (((Platform)entity).TryAttach(this))
                return;
        }
        foreach (Entity entity in Scene.Tracker.GetEntities<JumpThru>())
        {
            if (((Platform)entity).TryAttach(this))
                return;
        }
    }

    public override void Removed(Entity entity)
    {
        Platform?.staticMovers.Remove(this);
        Platform = null;
        base.Removed(entity);
    }

    public override void EntityRemoved(Scene scene)
    {
        Platform?.staticMovers.Remove(this);
        Platform = null;
        base.EntityRemoved(scene);
    }

    public bool IsRiding(Solid solid) => SolidChecker != null && SolidChecker(solid);

    public bool IsRiding(JumpThru jumpThru) => JumpThruChecker != null && JumpThruChecker(jumpThru);

    /// <summary>
    /// The unhooked body shifts the entity's Position; the game's StaticMover calls an OnMove
    /// callback instead when one is set, and this stub has no such field.
    /// </summary>
    public void Move(Vector2 amount) =>
        global::On.Celeste.StaticMover.Run_Move(static (self, a) => self.Entity.Position += a, this, amount);

    public void Destroy()
    {
        Platform = null;
        if (OnDestroy != null)
            OnDestroy();
        else
            Entity?.RemoveSelf();
    }
}
