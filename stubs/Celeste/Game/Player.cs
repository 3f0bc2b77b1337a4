// Stand-in for the game's player (states normal, dash, launch, fall), its dead body and the components that react to it: plain, written from how the mod calls it.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public enum Facings
{
    Right = 1,
    Left = -1,
}

public enum PlayerSpriteMode
{
    Madeline,
    MadelineNoBackpack,
    Badeline,
}

[Tracked]
public class Player : Actor
{
    public const int StNormal = 0;
    public const int StDash = 2;
    public const int StLaunch = 7;
    public const int StFall = 18;

    public const float Gravity = 900f;
    public const float MaxFall = 160f;
    public const float MaxRun = 90f;
    public const float RunAccel = 1000f;
    public const float RunReduce = 400f;
    public const float DashSpeed = 240f;
    public const float EndDashSpeed = 160f;
    public const float DashTime = 0.15f;
    public const float DashAttackTime = 0.3f;
    public const float DashCooldown = 0.2f;
    public const float LaunchTime = 0.5f;
    public const float ReboundSpeed = 120f;
    public const float PointBounceSpeed = 220f;
    public const float MaxStamina = 110f;

    public Vector2 Speed;
    public Facings Facing = Facings.Right;
    public StateMachine StateMachine;
    public VertexLight Light;
    public bool Dead;
    public bool AutoJump;
    public int Dashes = 1;
    public int MaxDashes = 1;
    public float Stamina = MaxStamina;
    public Vector2 DashDir;
    public float varJumpTimer;
    public float explodeLaunchBoostTimer;
    public float explodeLaunchBoostSpeed;

    private float dashTimer;
    private float dashAttackTimer;
    private float dashCooldownTimer;
    private float launchTimer;
    private bool leftLevel;
    private readonly Collision onCollideH;
    private readonly Collision onCollideV;
    private readonly HashSet<Trigger> triggersInside = new();

    public Player(Vector2 position, PlayerSpriteMode spriteMode) : base(position)
    {
        onCollideH = OnCollideH;
        onCollideV = OnCollideV;
        global::On.Celeste.Player.Run_ctor(static (self, at, mode) => self.Init(), this, position, spriteMode);
    }

    // The constructor's own body (the part the ctor hook wraps).
    private void Init()
    {
        Collider = new Hitbox(8f, 11f, -4f, -11f);
        StateMachine = new StateMachine(StFall + 1);
        for (int i = 0; i <= StFall; i++)
        {
            int state = i;
            switch (state)
            {
                case StNormal:
                    StateMachine.AddState("Normal", NormalUpdate, null, () => TraceState(state));
                    break;
                case StDash:
                    StateMachine.AddState("Dash", DashUpdate, null, () => { TraceState(state); DashBegin(); });
                    break;
                case StLaunch:
                    StateMachine.AddState("Launch", LaunchUpdate, null, () => { TraceState(state); launchTimer = LaunchTime; });
                    break;
                case StFall:
                    StateMachine.AddState("Fall", FallUpdate, null, () => { TraceState(state); Speed.X = 0f; });
                    break;
                default:
                    // Every state number without its own case only falls back to normal in this
                    // stub. In the game, these numbers are real states, such as climbing, swimming
                    // and dream dashing.
                    StateMachine.AddState("Unused" + state, () => StNormal);
                    break;
            }
        }
        Add(StateMachine);
        Add(Light = new VertexLight(Color.White, 1f, 32, 64));
    }

    private static void TraceState(int state) => Engine.Trace($"player state {state}");

    public bool DashAttacking => dashAttackTimer > 0f;

    public PlayerInventory Inventory =>
        Scene is Level level && level.Session != null ? level.Session.Inventory : new PlayerInventory { Dashes = 1 };

    public override void Added(Scene scene)
    {
        base.Added(scene);
        MaxDashes = Math.Max(1, Inventory.Dashes);
        Dashes = MaxDashes;
    }

    public override void Update()
    {
        if (Dead)
            return;
        float dt = Engine.DeltaTime;
        if (dashAttackTimer > 0f)
            dashAttackTimer -= dt;
        if (dashCooldownTimer > 0f)
            dashCooldownTimer -= dt;
        if (varJumpTimer > 0f)
            varJumpTimer -= dt;
        // A pending launch boost is taken by holding toward it before the timer runs out.
        if (explodeLaunchBoostTimer > 0f)
        {
            if (explodeLaunchBoostSpeed != 0f && Math.Sign(Input.MoveX.Value) == Math.Sign(explodeLaunchBoostSpeed))
            {
                Speed.X = explodeLaunchBoostSpeed;
                explodeLaunchBoostTimer = 0f;
            }
            else
            {
                explodeLaunchBoostTimer -= dt;
            }
        }

        // Components, the state machine among them.
        base.Update();
        if (Dead)
            return;

        MoveH(Speed.X * dt, onCollideH);
        if (Dead)
            return;
        MoveV(Speed.Y * dt, onCollideV);
        if (Dead)
            return;

        if (StateMachine.State != StDash && !Inventory.NoRefills && OnGround())
            RefillDash();

        CheckPlayerColliders();
        if (Dead)
            return;
        CheckTriggers();
        if (Dead)
            return;
        CheckLevelBottom();
    }

    private int NormalUpdate()
    {
        if (CanDash)
            return StDash;
        int moveX = Input.MoveX.Value;
        if (moveX != 0)
            Facing = (Facings)Math.Sign(moveX);
        bool onGround = OnGround();
        if (onGround)
            AutoJump = false;
        float mult = onGround ? 1f : 0.65f;
        float dt = Engine.DeltaTime;
        if (Math.Abs(Speed.X) > MaxRun && Math.Sign(Speed.X) == moveX)
            Speed.X = Calc.Approach(Speed.X, MaxRun * moveX, RunReduce * mult * dt);
        else
            Speed.X = Calc.Approach(Speed.X, MaxRun * moveX, RunAccel * mult * dt);
        if (!onGround || Speed.Y < 0f)
            Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * dt);
        return StNormal;
    }

    private bool CanDash => Input.Dash.Pressed && Dashes > 0 && dashCooldownTimer <= 0f;

    // Hooked (On.Celeste.Player.DashBegin): uses a dash, aims it and tells the dash listeners.
    public void DashBegin() =>
        global::On.Celeste.Player.Run_DashBegin(static self => self.DashBeginBody(), this);

    private void DashBeginBody()
    {
        Dashes = Math.Max(0, Dashes - 1);
        if (Scene is Level level && level.Session != null)
            level.Session.Dashes++;
        dashTimer = DashTime;
        dashAttackTimer = DashAttackTime;
        dashCooldownTimer = DashCooldown;
        DashDir = Input.GetAimVector(Facing);
        if (DashDir.X != 0f)
            Facing = (Facings)Math.Sign(DashDir.X);
        Speed = DashDir * DashSpeed;
        if (Scene != null)
        {
            foreach (Component component in Scene.Tracker.GetComponents<DashListener>())
                ((DashListener)component).OnDash?.Invoke(DashDir);
        }
    }

    private int DashUpdate()
    {
        dashTimer -= Engine.DeltaTime;
        if (dashTimer > 0f)
            return StDash;
        // Out of the dash: keep going at the end speed, then normal physics take over.
        if (Speed != Vector2.Zero)
            Speed = Vector2.Normalize(Speed) * Math.Min(Speed.Length(), EndDashSpeed);
        return StNormal;
    }

    private int LaunchUpdate()
    {
        if (CanDash)
            return StDash;
        Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        launchTimer -= Engine.DeltaTime;
        if (launchTimer <= 0f || (Speed.Y >= 0f && OnGround()))
            return StNormal;
        return StLaunch;
    }

    private int FallUpdate()
    {
        Speed.X = 0f;
        if (Speed.Y >= 0f && OnGround())
            return StNormal;
        Speed.Y = Calc.Approach(Speed.Y, MaxFall, Gravity * Engine.DeltaTime);
        return StFall;
    }

    // Hooked (On.Celeste.Player.OnCollideH): the collide callback of the player's horizontal moves.
    public void OnCollideH(CollisionData data) =>
        global::On.Celeste.Player.Run_OnCollideH(static (self, d) => self.OnCollideBody(d, true), this, data);

    // Hooked (On.Celeste.Player.OnCollideV): the collide callback of the player's vertical moves.
    public void OnCollideV(CollisionData data) =>
        global::On.Celeste.Player.Run_OnCollideV(static (self, d) => self.OnCollideBody(d, false), this, data);

    private void OnCollideBody(CollisionData data, bool horizontal)
    {
        if (StateMachine.State == StDash && data.Hit?.OnDashCollide != null)
        {
            switch (data.Hit.OnDashCollide(this, DashDir))
            {
                case DashCollisionResults.Rebound:
                    Rebound(data.Direction, horizontal);
                    return;
                case DashCollisionResults.Bounce:
                    if (horizontal)
                    {
                        Speed.X = -Speed.X;
                        DashDir.X = -DashDir.X;
                    }
                    else
                    {
                        Speed.Y = -Speed.Y;
                        DashDir.Y = -DashDir.Y;
                    }
                    return;
                case DashCollisionResults.Ignore:
                    return;
            }
        }
        if (horizontal)
            Speed.X = 0f;
        else
            Speed.Y = 0f;
    }

    // Bounced back off what the dash hit, out of the dash.
    private void Rebound(Vector2 direction, bool horizontal)
    {
        if (horizontal)
        {
            Speed.X = -Math.Sign(direction.X) * ReboundSpeed;
            Speed.Y = -ReboundSpeed;
        }
        else
        {
            Speed.X *= 0.5f;
            Speed.Y = -Math.Sign(direction.Y) * ReboundSpeed;
        }
        dashAttackTimer = 0f;
        StateMachine.State = StNormal;
    }

    public bool RefillDash()
    {
        if (Dashes >= MaxDashes)
            return false;
        Dashes = MaxDashes;
        return true;
    }

    public bool UseRefill(bool twoDashes)
    {
        int dashes = twoDashes ? 2 : MaxDashes;
        if (Dashes >= dashes && Stamina >= 20f)
            return false;
        Dashes = Math.Max(Dashes, dashes);
        RefillStamina();
        return true;
    }

    public void RefillStamina() => Stamina = MaxStamina;

    // Bounced away from a point, out of a dash, with the dash refilled.
    public void PointBounce(Vector2 from)
    {
        if (StateMachine.State == StDash)
            StateMachine.State = StNormal;
        dashAttackTimer = 0f;
        Vector2 dir = Center - from;
        dir = dir == Vector2.Zero ? -Vector2.UnitY : Vector2.Normalize(dir);
        Speed = dir * PointBounceSpeed;
        RefillDash();
        RefillStamina();
    }

    public override void OnSquish(CollisionData data)
    {
        // Squishing kills at once here. The game's player first tries to wiggle free of the
        // squishing solid and dies only if that fails.
        Die(Vector2.Zero);
    }

    /// <summary>
    /// registerDeathInStats is ignored in this stub. In the game, it decides whether the death is
    /// added to the session and save-data death counts.
    /// </summary>
    public PlayerDeadBody Die(Vector2 direction, bool evenIfInvincible = false, bool registerDeathInStats = true)
    {
        if (Dead || Scene == null)
            return null;
        if (!evenIfInvincible && SaveData.Instance != null && SaveData.Instance.Assists.Invincible)
            return null;
        Dead = true;
        Engine.Trace("player died");
        Speed = Vector2.Zero;
        Collidable = false;
        PlayerDeadBody body = new PlayerDeadBody(this, direction);
        Scene.Add(body);
        RemoveSelf();
        return body;
    }

    private void CheckPlayerColliders()
    {
        if (Scene == null)
            return;
        foreach (Component component in Scene.Tracker.GetComponents<PlayerCollider>().ToArray())
        {
            if (Dead)
                return;
            PlayerCollider playerCollider = (PlayerCollider)component;
            if (playerCollider.Entity != null && playerCollider.Check(this))
                playerCollider.OnCollide?.Invoke(this);
        }
    }

    private void CheckTriggers()
    {
        if (Scene == null)
            return;
        triggersInside.RemoveWhere(t => t.Scene != Scene);
        foreach (Entity entity in Scene.Tracker.GetEntities<Trigger>().ToArray())
        {
            if (Dead)
                return;
            Trigger trigger = (Trigger)entity;
            if (CollideCheck(trigger))
            {
                if (triggersInside.Add(trigger))
                {
                    trigger.PlayerIsInside = true;
                    trigger.OnEnter(this);
                }
                trigger.OnStay(this);
            }
            else if (triggersInside.Remove(trigger))
            {
                trigger.PlayerIsInside = false;
                trigger.OnLeave(this);
            }
        }
    }

    public void CleanUpTriggers()
    {
        foreach (Trigger trigger in new List<Trigger>(triggersInside))
        {
            trigger.PlayerIsInside = false;
            trigger.OnLeave(this);
        }
        triggersInside.Clear();
    }

    // Below the level: into the room below when that is open, else death.
    private void CheckLevelBottom()
    {
        if (leftLevel || Scene is not Level level || level.Session?.LevelData == null)
            return;
        if (Top <= level.Bounds.Bottom)
            return;
        if (!level.Session.LevelData.DisableDownTransition)
        {
            leftLevel = true;
            level.TransitionDown();
        }
        else if (Die(-Vector2.UnitY) == null && !Dead)
        {
            // Invincible: thrown back up into the level.
            Bottom = level.Bounds.Bottom;
            Speed.Y = -330f;
        }
    }
}

// What is left of a dead player; after a moment its End (hooked) reloads the level.
public class PlayerDeadBody : Entity
{
    public const float EndTime = 1f;

    public Vector2 Direction;
    private float timer;
    private bool ended;

    public PlayerDeadBody(Player player, Vector2 direction) : base(player.Position)
    {
        Direction = direction;
        Depth = -1000000;
    }

    public override void Update()
    {
        base.Update();
        if (ended)
            return;
        timer += Engine.DeltaTime;
        if (timer >= EndTime)
        {
            ended = true;
            // Here End reloads the level straight away. In the game, End starts a screen wipe, and
            // at its end the body's death action runs, which is a level reload unless another
            // action has been set.
            End();
        }
    }

    // Hooked (On.Celeste.PlayerDeadBody.End).
    public void End() =>
        global::On.Celeste.PlayerDeadBody.Run_End(static self => (self.Scene as Level)?.Reload(), this);
}

// Calls back when the player touches its entity (through its own collider if it has one).
public class PlayerCollider : Component
{
    public Action<Player> OnCollide;
    public Collider Collider;
    public Collider FeatherCollider;

    public PlayerCollider(Action<Player> onCollide, Collider collider = null, Collider featherCollider = null)
        : base(false, false)
    {
        OnCollide = onCollide;
        Collider = collider;
        FeatherCollider = featherCollider;
    }

    /// <summary>
    /// FeatherCollider is never consulted here. The game swaps it in while the player is in feather
    /// flight. The game's Check also calls OnCollide itself when it hits, which in this stub the
    /// player's own loop does instead.
    /// </summary>
    public bool Check(Player player)
    {
        if (Collider == null)
            return player.CollideCheck(Entity);
        Collider old = Entity.Collider;
        Entity.Collider = Collider;
        bool hit = player.CollideCheck(Entity);
        Entity.Collider = old;
        return hit;
    }
}

// Calls back with the direction of each dash the player starts.
public class DashListener : Component
{
    public Action<Vector2> OnDash;

    public DashListener(Action<Vector2> onDash) : base(false, false)
    {
        OnDash = onDash;
    }
}

// Marks an entity that stays solid for an invincible player; nothing more here.
[Tracked]
public class SolidOnInvinciblePlayer : Component
{
    public SolidOnInvinciblePlayer() : base(false, false)
    {
    }
}

// An area the player walks into: OnEnter on the first overlap, OnStay while inside, OnLeave after.
[Tracked(true)]
public class Trigger : Entity
{
    public bool PlayerIsInside;

    public Trigger(EntityData data, Vector2 offset) : base(data.Position + offset)
    {
        Collider = new Hitbox(data.Width, data.Height);
        Visible = false;
    }

    public virtual void OnEnter(Player player)
    {
    }

    public virtual void OnStay(Player player)
    {
    }

    public virtual void OnLeave(Player player)
    {
    }
}
