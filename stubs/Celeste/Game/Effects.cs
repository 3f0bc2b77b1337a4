// Stand-in for the game's sound, effect, text and render helpers: they trace what they would play or show, and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste;

// The game class; the mod only freezes the game with it.
public class Celeste
{
    public static void Freeze(float time)
    {
        Engine.FreezeTimer = Math.Max(Engine.FreezeTimer, time);
    }
}

public static class Audio
{
    public static EventInstance Play(string path)
    {
        Engine.Trace($"sound {path}");
        return new EventInstance();
    }

    public static EventInstance Play(string path, Vector2 position) => Play(path);

    public static EventInstance CreateSnapshot(string name, bool start = true) => new();

    public static void BusStopAll(string path, bool immediate = false)
    {
    }

    public static void ReleaseSnapshot(EventInstance snapshot)
    {
    }
}

public class SoundEmitter : Entity
{
    public SoundEmitter(string sfx, Entity follow, Vector2 offset)
        : base(follow == null ? offset : follow.Position + offset)
    {
        Audio.Play(sfx);
    }
}

public static class CrystalDebris
{
    public static void Burst(Vector2 position, Color color, bool boss, int count = 1)
    {
    }
}

public class SlashFx : Entity
{
    public static SlashFx Burst(Vector2 position, float direction) => null;
}

// Shows its dialog line as a trace line when added.
public class MiniTextbox : Entity
{
    private readonly string dialogId;

    public MiniTextbox(string dialogId)
    {
        this.dialogId = dialogId;
    }

    public override void Added(Scene scene)
    {
        base.Added(scene);
        Engine.Trace($"dialog {dialogId}: {Dialog.Clean(dialogId)}");
    }
}

// A wipe adds itself to the scene, waits Duration and then calls onComplete.
public class ScreenWipe : Entity
{
    public float Duration = 0.5f;
    private readonly Action onComplete;
    private float time;

    public ScreenWipe(Scene scene, bool wipeIn, Action onComplete = null)
    {
        this.onComplete = onComplete;
        scene.Add(this);
    }

    public override void Update()
    {
        base.Update();
        time += Engine.RawDeltaTime;
        if (time >= Duration)
        {
            onComplete?.Invoke();
            RemoveSelf();
        }
    }
}

public class FadeWipe : ScreenWipe
{
    public FadeWipe(Scene scene, bool wipeIn, Action onComplete = null)
        : base(scene, wipeIn, onComplete)
    {
    }
}

public static class GameplayBuffers
{
    public static VirtualRenderTarget Lightning;
}

public class GameplayRenderer
{
    public static void Begin()
    {
    }

    public static void End()
    {
    }
}

public class VertexLight : Component
{
    public float Alpha;

    public VertexLight(Color color, float alpha, int startFade, int endFade)
        : base(false, true)
    {
        Alpha = alpha;
    }
}

public class BloomPoint : Component
{
    public BloomPoint(float alpha, float radius)
        : base(false, true)
    {
    }
}

// The mod's dialog lines, read from Dialog/English.txt: `KEY= text`, more text on the lines after, `#` comments.
public static class Dialog
{
    private static readonly Dictionary<string, string> lines = new(StringComparer.OrdinalIgnoreCase);

    public static void Load(string modFolder)
    {
        lines.Clear();
        string path = Path.Combine(modFolder, "Dialog", "English.txt");
        if (!File.Exists(path))
            return;
        string key = null;
        foreach (string raw in File.ReadAllLines(path))
        {
            string line = raw.Trim();
            if (line.StartsWith('#'))
                continue;
            Match match = Regex.Match(line, @"^([\w.\-]+)\s*=(.*)$");
            if (match.Success)
            {
                key = match.Groups[1].Value;
                lines[key] = match.Groups[2].Value.Trim();
            }
            else if (key != null && line.Length > 0)
            {
                lines[key] = (lines[key] + " " + line).Trim();
            }
        }
    }

    // The text without its {formatting} tags; `[key]` for a key it does not know.
    public static string Clean(string name)
    {
        if (!lines.TryGetValue(name, out string text))
            return $"[{name}]";
        return Regex.Replace(Regex.Replace(text, @"\{[^}]*\}", ""), @"\s+", " ").Trim();
    }
}
