/*
 * Shared helpers. They load the mod once, wrap entity fragments into a level JSON with a
 * 3600-frame limit and down transitions disabled, and extend LevelRun with stepping and trace
 * searches. Parallel runs are turned off because Everest.Modules is static state that LoadTests
 * unloads and loads again.
 */
using System;
using System.Linq;
using Celeste.Mod;
using Celeste.Mod.Code;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BonkersCave.Tests;

/// <summary>
/// Loads the mod as the loader does and starts levels from JSON, the way the example runs them.
/// </summary>
internal static class Levels
{
    public const string Floor = """{ "name": "solid", "x": 0, "y": 160, "width": 320, "height": 20 }""";

    public static void EnsureLoaded()
    {
        // Loads only while no module is registered, so each Start loads once and a load after
        // Everest.Unload restores the mod.
        if (Everest.Modules.Count == 0)
            Everest.Load(typeof(BonkersCaveModule).Assembly);
    }

    public static LevelRun Start(string entities, string input = "[]", string flags = "[]", bool debugVisuals = false, string bounds = "[0, 0, 320, 180]")
    {
        EnsureLoaded();
        // `entities` goes inside the array brackets, so callers pass comma-separated objects
        // without brackets, while bounds, flags and input must be complete JSON values.
        return new LevelRun($$"""
            { "bounds": {{bounds}}, "frames": 3600, "disableDownTransition": true,
              "settings": { "DebugVisuals": {{(debugVisuals ? "true" : "false")}} },
              "flags": {{flags}}, "entities": [ {{entities}} ], "input": {{input}} }
            """);
    }

    public static void Steps(this LevelRun run, int frames)
    {
        for (int i = 0; i < frames; i++)
            run.Step();
    }

    /// <summary>Steps until the condition holds; fails the test when it never does.</summary>
    public static void StepUntil(this LevelRun run, Func<bool> condition, int maxFrames = 600)
    {
        // The condition is checked before each step, so one that already holds takes no step; the
        // final assert checks again, so a condition met on the last allowed frame still passes.
        for (int i = 0; i < maxFrames && !condition(); i++)
            run.Step();
        Assert.True(condition(), $"not reached within {maxFrames} frames; trace tail:\n" + string.Join("\n", run.Trace.TakeLast(15)));
    }

    /// <summary>
    /// Matches a substring anywhere in any trace line, not a whole line.
    /// </summary>
    public static bool Traced(this LevelRun run, string text) => run.Trace.Any(l => l.Contains(text));

    public static int CountTraced(this LevelRun run, string text) => run.Trace.Count(l => l.Contains(text));
}
