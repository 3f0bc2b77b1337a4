// Stand-in for the game's level scene, its session and save data: plain, written from how the mod calls it.
using System.Collections;
using System.Collections.Generic;
using Celeste.Mod;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

public class Level : Scene
{
    public LevelFile File;
    public Session Session;
    public LightingRenderer Lighting = new();
    public DisplacementRenderer Displacement = new();
    public Camera Camera = new();
    public float BaseLightingAlpha;
    public ParticleSystem Particles = new(0, 0);
    public ParticleSystem ParticlesBG = new(0, 0);
    public ParticleSystem ParticlesFG = new(0, 0);
    public bool PauseLock;
    public bool Frozen;
    // True once the area is completed or the player left into the room below: the run stops.
    public bool Ended;

    public Rectangle Bounds => Session.LevelData.Bounds;

    // Builds every entity of the level file; they join the scene when it begins.
    public Level(LevelFile file, Session session)
    {
        File = file;
        Session = session;
        Camera.Position = new Vector2(Bounds.Left, Bounds.Top);
        foreach (EntityData data in file.Entities)
            LoadEntity(data, new Vector2(Bounds.Left, Bounds.Top));
    }

    private void LoadEntity(EntityData data, Vector2 offset)
    {
        Vector2 at = data.Position + offset;
        Entity entity = data.Name switch
        {
            "player" => SpawnPlayer(at),
            "solid" => new Solid(at, data.Width, data.Height, true),
            "dashBlock" => new DashBlock(at, data.Char("tiletype", '3'), data.Width, data.Height,
                false, true, true, new EntityID(data.Level.Name, data.ID)),
            "crystalStaticSpinner" => new CrystalStaticSpinner(data, offset),
            _ => Everest.CreateEntity(data, offset),
        };
        if (entity == null)
            Engine.Trace($"cannot build {data.Name}");
        else
            Add(entity);
    }

    private static Player SpawnPlayer(Vector2 at)
    {
        Engine.Trace($"player spawned at ({(int)at.X}, {(int)at.Y})");
        return new Player(at, PlayerSpriteMode.Madeline);
    }

    public override void Begin()
    {
        // Lighting comes from the session, so a respawn keeps what the session holds.
        Lighting.Alpha = BaseLightingAlpha + Session.LightingAlphaAdd;
        base.Begin();
    }

    // Respawn: the same level file and session, every entity made again.
    public void Reload()
    {
        Engine.Trace("respawn");
        Engine.Scene = new Level(File, Session);
    }

    public void TransitionDown()
    {
        Engine.Trace("transition to the room below");
        Ended = true;
    }

    public ScreenWipe CompleteArea(bool spotlightWipe = true, bool skipScreenWipe = false, bool skipCompleteScreen = false)
    {
        Engine.Trace("area complete");
        Ended = true;
        return null;
    }

    public void EnforceBounds(Player player)
    {
        if (player.Left < Bounds.Left)
        {
            player.Left = Bounds.Left;
            player.Speed.X = 0f;
        }
        else if (player.Right > Bounds.Right)
        {
            player.Right = Bounds.Right;
            player.Speed.X = 0f;
        }
        if (player.Top < Bounds.Top - 24)
        {
            player.Top = Bounds.Top - 24;
            player.Speed.Y = 0f;
        }
    }

    // Shakes, flashes and zooms show nothing here; a zoom still takes its time.
    public void Shake(float duration = 0.3f)
    {
    }

    public void Flash(Color color, bool drawPlayerOver = false)
    {
    }

    public IEnumerator ZoomTo(Vector2 screenSpaceFocusPoint, float zoom, float duration)
    {
        yield return duration;
    }

    public void ResetZoom()
    {
    }
}

public class Session
{
    public HashSet<string> Flags = new();
    /// <summary>Dashes begun this session; a respawn keeps the session and the count.</summary>
    public int Dashes;
    public PlayerInventory Inventory = PlayerInventory.Default;
    public float LightingAlphaAdd;

    public LevelData LevelData { get; set; }

    public bool GetFlag(string flag) => Flags.Contains(flag);

    public void SetFlag(string flag, bool setTo = true)
    {
        bool changed = setTo ? Flags.Add(flag) : Flags.Remove(flag);
        if (changed)
            Engine.Trace($"flag {flag} = {(setTo ? "true" : "false")}");
    }
}

public class LevelData
{
    public string Name;
    public Rectangle Bounds;
    public bool DisableDownTransition;
}

public struct PlayerInventory
{
    public static readonly PlayerInventory Default = new() { Dashes = 1 };

    public int Dashes;
    public bool NoRefills;
}

public class SaveData
{
    public static SaveData Instance = new();

    public Assists Assists;
}

public struct Assists
{
    public bool Invincible;
}

public class LightingRenderer
{
    public float Alpha;
}

public class DisplacementRenderer
{
    public class Burst
    {
    }

    // Draws nothing.
    public Burst AddBurst(Vector2 position, float duration, float radiusFrom, float radiusTo, float alpha = 1f,
        Ease.Easer alphaEaser = null, Ease.Easer radiusEaser = null) => null;
}
