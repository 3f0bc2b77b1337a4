// Stand-in for the engine's (Monocle) game class: a plain fixed-step frame loop with no window, no drawing and no sound.
using System;
using Microsoft.Xna.Framework;

namespace Monocle;

public class Engine
{
    private static Scene scene;
    private static Scene nextScene;
    private static bool switchPending;

    /// <summary>Scales DeltaTime; the mod slows or stops time through it.</summary>
    public static float TimeRate = 1f;

    /// <summary>While above zero a frame only counts it down (by RawDeltaTime) and updates nothing.</summary>
    public static float FreezeTimer;

    /// <summary>Where Trace writes its lines; standard output unless a test replaces it.</summary>
    public static Action<string> TraceOutput = Console.WriteLine;

    public static float RawDeltaTime => 1f / 60f;

    public static float DeltaTime => RawDeltaTime * TimeRate;

    /// <summary>Frames stepped since the last Reset.</summary>
    public static int FrameCount { get; private set; }

    /// <summary>No graphics device here: always null.</summary>
    public static GraphicsDeviceManager Graphics => null;

    public static Pooler Pooler { get; } = new Pooler();

    public static Commands Commands { get; } = new Commands();

    /// <summary>
    /// The current scene. Setting it schedules a switch applied at the start of the next Step
    /// (old scene's End, then the new scene's Begin).
    /// </summary>
    public static Scene Scene
    {
        get => scene;
        set
        {
            nextScene = value;
            switchPending = true;
        }
    }

    /// <summary>Runs one frame: the pending scene switch, then the update (or the freeze countdown), then Render.</summary>
    public static void Step()
    {
        if (switchPending)
        {
            switchPending = false;
            Scene old = scene;
            Scene next = nextScene;
            nextScene = null;
            if (old != next)
            {
                old?.End();
                scene = next;
                next?.Begin();
            }
        }

        if (scene != null)
        {
            if (FreezeTimer > 0f)
            {
                FreezeTimer = Math.Max(FreezeTimer - RawDeltaTime, 0f);
            }
            else
            {
                scene.BeforeUpdate();
                scene.Update();
                scene.AfterUpdate();
            }
            scene.Render();
        }
        FrameCount++;
    }

    /// <summary>Writes one trace line: "[frame] text".</summary>
    public static void Trace(string text)
    {
        TraceOutput?.Invoke($"[{FrameCount}] {text}");
    }

    /// <summary>Forgets the scene and timing state, for a new run.</summary>
    public static void Reset()
    {
        scene = null;
        nextScene = null;
        switchPending = false;
        FrameCount = 0;
        TimeRate = 1f;
        FreezeTimer = 0f;
        Calc.Random = new Random(0);
        MInput.Clear();
    }
}

/// <summary>Stand-in for the engine's entity pool: simply makes a new entity each time.</summary>
public class Pooler
{
    public T Create<T>() where T : Entity, new() => new T();
}

/// <summary>Stand-in for the engine's debug console: its log goes to the trace.</summary>
public class Commands
{
    public void Log(object obj)
    {
        Engine.Trace($"log: {obj}");
    }
}
