// Stand-in for the game's dash blocks, crystal spinners, debris, spikes and bumpers: plain, written from how the mod calls it.
using System;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

// A solid that breaks (hooked Break) into debris; a dash breaks it when canDash is set.
[Tracked]
public class DashBlock : Solid
{
    public EntityID id;
    public char TileType;
    public bool Permanent;
    public bool CanDash;
    private bool broken;

    /// <summary>
    /// blendIn is ignored and no tile grid is built, so this block draws nothing, unlike the
    /// game's, which shows it as tiles.
    /// </summary>
    public DashBlock(Vector2 position, char tiletype, float width, float height, bool blendIn, bool permanent, bool canDash, EntityID id)
        : base(position, width, height, true)
    {
        this.id = id;
        TileType = tiletype;
        Permanent = permanent;
        CanDash = canDash;
        if (canDash)
            OnDashCollide = OnDashed;
    }

    private DashCollisionResults OnDashed(Player player, Vector2 direction)
    {
        Break(player.Center, direction, true, true);
        return DashCollisionResults.Rebound;
    }

    // Hooked (On.Celeste.DashBlock.Break_Vector2_Vector2_bool_bool).
    public void Break(Vector2 from, Vector2 direction, bool playSound = true, bool playDebrisSound = true) =>
        global::On.Celeste.DashBlock.Run_Break(static (self, f, d, s, ds) => self.BreakBody(f, d, s, ds),
            this, from, direction, playSound, playDebrisSound);

    private void BreakBody(Vector2 from, Vector2 direction, bool playSound, bool playDebrisSound)
    {
        if (broken)
            return;
        broken = true;
        if (playSound)
            Audio.Play("event:/game/general/wall_break_stone", Position);
        if (Scene != null)
        {
            for (int x = 0; x < Width / 8f; x++)
            {
                for (int y = 0; y < Height / 8f; y++)
                    Scene.Add(Engine.Pooler.Create<Debris>().Init(Position + new Vector2(4 + x * 8, 4 + y * 8), TileType, playDebrisSound).BlastFrom(from));
            }
        }
        Collidable = false;
        DestroyStaticMovers();
        // Permanent and id go unused; the game's block, when permanent, also records its id so it
        // stays gone after a reload.
        RemoveSelf();
    }
}

// A crystal spinner: kills the player on touch.
[Tracked]
public class CrystalStaticSpinner : Entity
{
    public CrystalStaticSpinner(Vector2 position, bool attachToSolid = false) : base(position)
    {
        Collider = new ColliderList(new Circle(6f), new Hitbox(16f, 4f, -8f, -3f));
        Depth = -8500;
        Add(new PlayerCollider(OnPlayer));
        if (attachToSolid)
            Add(new StaticMover { SolidChecker = s => s.CollideCheck(this) });
    }

    public CrystalStaticSpinner(EntityData data, Vector2 offset) : this(data.Position + offset, data.Bool("attachToSolid"))
    {
    }

    private void OnPlayer(Player player)
    {
        Vector2 dir = player.Center - Position;
        player.Die(dir == Vector2.Zero ? Vector2.Zero : Vector2.Normalize(dir));
    }

    public void Destroy(bool boss = false)
    {
        CrystalDebris.Burst(Position, Color.CornflowerBlue, boss, 8);
        RemoveSelf();
    }
}

// A piece of rubble: falls, bounces off solids, is gone after a moment.
public class Debris : Actor
{
    public Vector2 speed;
    public char TileSet;
    private float lifeTimer;

    public Debris() : base(Vector2.Zero)
    {
        Collider = new Hitbox(4f, 4f, -2f, -2f);
        AllowPushing = false;
    }

    public Debris Init(Vector2 pos, char tileset, bool playSound = true)
    {
        Position = pos;
        TileSet = tileset;
        speed = Vector2.Zero;
        movementCounter = Vector2.Zero;
        lifeTimer = 1f + Calc.Random.NextFloat();
        return this;
    }

    public Debris BlastFrom(Vector2 from)
    {
        Vector2 dir = Position - from;
        dir = dir == Vector2.Zero ? -Vector2.UnitY : Vector2.Normalize(dir);
        speed = dir * (60f + Calc.Random.NextFloat() * 60f);
        return this;
    }

    public override void Update()
    {
        base.Update();
        float dt = Engine.DeltaTime;
        speed.Y = Calc.Approach(speed.Y, 280f, 400f * dt);
        MoveH(speed.X * dt, _ => speed.X *= -0.8f);
        MoveV(speed.Y * dt, _ => speed.Y *= -0.5f);
        lifeTimer -= dt;
        if (lifeTimer <= 0f)
            RemoveSelf();
    }
}

/// <summary>
/// Only the Directions enum is here: these spikes have no collider and kill nothing, unlike the
/// game's.
/// </summary>
public class Spikes : Entity
{
    public enum Directions
    {
        Up,
        Down,
        Left,
        Right,
    }
}

public class Bumper : Entity
{
    // No particles here.
    public static ParticleType P_Ambience;
}
