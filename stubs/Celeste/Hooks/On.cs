// Stand-in for the hooking library's generated On.Celeste hooks: static events whose handlers wrap the method, the last added running first.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace On.Celeste;

// The handlers of one hooked method, in the order they were added.
internal sealed class HookList<THook> where THook : Delegate
{
    private readonly List<THook> hooks = new();

    public void Add(THook hook)
    {
        if (hook != null)
            hooks.Add(hook);
    }

    public void Remove(THook hook)
    {
        int index = hooks.LastIndexOf(hook);
        if (index >= 0)
            hooks.RemoveAt(index);
    }

    // The method's body innermost, each handler wrapped around the ones added before it, so the
    // last added runs first and its orig calls the next one down to the body.
    public TOrig Chain<TOrig>(TOrig body, Func<THook, TOrig, TOrig> wrap)
    {
        TOrig call = body;
        foreach (THook hook in hooks.ToArray())
            call = wrap(hook, call);
        return call;
    }
}

public static class Player
{
    public delegate void orig_ctor(global::Celeste.Player self, Vector2 position, global::Celeste.PlayerSpriteMode spriteMode);
    public delegate void hook_ctor(orig_ctor orig, global::Celeste.Player self, Vector2 position, global::Celeste.PlayerSpriteMode spriteMode);
    public delegate void orig_DashBegin(global::Celeste.Player self);
    public delegate void hook_DashBegin(orig_DashBegin orig, global::Celeste.Player self);
    public delegate void orig_OnCollideH(global::Celeste.Player self, global::Celeste.CollisionData data);
    public delegate void hook_OnCollideH(orig_OnCollideH orig, global::Celeste.Player self, global::Celeste.CollisionData data);
    public delegate void orig_OnCollideV(global::Celeste.Player self, global::Celeste.CollisionData data);
    public delegate void hook_OnCollideV(orig_OnCollideV orig, global::Celeste.Player self, global::Celeste.CollisionData data);

    private static readonly HookList<hook_ctor> ctorHooks = new();
    private static readonly HookList<hook_DashBegin> dashBeginHooks = new();
    private static readonly HookList<hook_OnCollideH> onCollideHHooks = new();
    private static readonly HookList<hook_OnCollideV> onCollideVHooks = new();

    public static event hook_ctor ctor { add => ctorHooks.Add(value); remove => ctorHooks.Remove(value); }
    public static event hook_DashBegin DashBegin { add => dashBeginHooks.Add(value); remove => dashBeginHooks.Remove(value); }
    public static event hook_OnCollideH OnCollideH { add => onCollideHHooks.Add(value); remove => onCollideHHooks.Remove(value); }
    public static event hook_OnCollideV OnCollideV { add => onCollideVHooks.Add(value); remove => onCollideVHooks.Remove(value); }

    /// <summary>
    /// The handlers run only when code calls these Run methods with a body; the generated On hooks
    /// detour the game method itself, so every call to it goes through them.
    /// </summary>
    internal static void Run_ctor(orig_ctor body, global::Celeste.Player self, Vector2 position, global::Celeste.PlayerSpriteMode spriteMode) =>
        ctorHooks.Chain(body, (hook, next) => (s, p, m) => hook(next, s, p, m))(self, position, spriteMode);

    internal static void Run_DashBegin(orig_DashBegin body, global::Celeste.Player self) =>
        dashBeginHooks.Chain(body, (hook, next) => s => hook(next, s))(self);

    internal static void Run_OnCollideH(orig_OnCollideH body, global::Celeste.Player self, global::Celeste.CollisionData data) =>
        onCollideHHooks.Chain(body, (hook, next) => (s, d) => hook(next, s, d))(self, data);

    internal static void Run_OnCollideV(orig_OnCollideV body, global::Celeste.Player self, global::Celeste.CollisionData data) =>
        onCollideVHooks.Chain(body, (hook, next) => (s, d) => hook(next, s, d))(self, data);
}

public static class PlayerDeadBody
{
    public delegate void orig_End(global::Celeste.PlayerDeadBody self);
    public delegate void hook_End(orig_End orig, global::Celeste.PlayerDeadBody self);

    private static readonly HookList<hook_End> endHooks = new();

    public static event hook_End End { add => endHooks.Add(value); remove => endHooks.Remove(value); }

    internal static void Run_End(orig_End body, global::Celeste.PlayerDeadBody self) =>
        endHooks.Chain(body, (hook, next) => s => hook(next, s))(self);
}

public static class DashBlock
{
    public delegate void orig_Break_Vector2_Vector2_bool_bool(global::Celeste.DashBlock self, Vector2 from, Vector2 direction, bool playSound, bool playDebrisSound);
    public delegate void hook_Break_Vector2_Vector2_bool_bool(orig_Break_Vector2_Vector2_bool_bool orig, global::Celeste.DashBlock self, Vector2 from, Vector2 direction, bool playSound, bool playDebrisSound);

    private static readonly HookList<hook_Break_Vector2_Vector2_bool_bool> breakHooks = new();

    public static event hook_Break_Vector2_Vector2_bool_bool Break_Vector2_Vector2_bool_bool { add => breakHooks.Add(value); remove => breakHooks.Remove(value); }

    internal static void Run_Break(orig_Break_Vector2_Vector2_bool_bool body, global::Celeste.DashBlock self, Vector2 from, Vector2 direction, bool playSound, bool playDebrisSound) =>
        breakHooks.Chain(body, (hook, next) => (s, f, d, ps, pd) => hook(next, s, f, d, ps, pd))(self, from, direction, playSound, playDebrisSound);
}

public static class StaticMover
{
    public delegate void orig_Move(global::Celeste.StaticMover self, Vector2 amount);
    public delegate void hook_Move(orig_Move orig, global::Celeste.StaticMover self, Vector2 amount);

    private static readonly HookList<hook_Move> moveHooks = new();

    public static event hook_Move Move { add => moveHooks.Add(value); remove => moveHooks.Remove(value); }

    internal static void Run_Move(orig_Move body, global::Celeste.StaticMover self, Vector2 amount) =>
        moveHooks.Chain(body, (hook, next) => (s, a) => hook(next, s, a))(self, amount);
}
