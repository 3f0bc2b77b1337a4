// Stand-in for the game's input bindings: plain values set once a frame from the scripted input.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste;

public enum RumbleStrength
{
    Climb,
    Light,
    Medium,
    Strong,
}

public enum RumbleLength
{
    Short,
    Medium,
    Long,
    FullSecond,
}

public static class Input
{
    public static VirtualIntegerAxis MoveX = new();
    public static VirtualIntegerAxis MoveY = new();
    public static VirtualButton Dash = new();
    public static VirtualButton Grab = new();
    // The dash direction of this frame, zero when none is given.
    public static Vector2 Aim;

    public static bool GrabCheck => Grab.Check;

    // The aim if given, else the held direction, else the facing; normalized.
    public static Vector2 GetAimVector(Facings defaultFacing = Facings.Right)
    {
        Vector2 aim = Aim;
        if (aim == Vector2.Zero)
            aim = new Vector2(MoveX.Value, MoveY.Value);
        if (aim == Vector2.Zero)
            aim = new Vector2((int)defaultFacing, 0f);
        return Vector2.Normalize(aim);
    }

    // No rumble here.
    public static void Rumble(RumbleStrength strength, RumbleLength length)
    {
    }

    // Sets everything for one frame.
    public static void SetFrame(int moveX, int moveY, bool dash, Vector2 aim, bool grab, IEnumerable<Keys> keys)
    {
        MoveX.Value = Math.Sign(moveX);
        MoveY.Value = Math.Sign(moveY);
        Dash.SetDown(dash);
        Grab.SetDown(grab);
        Aim = aim;
        MInput.SetKeys(keys ?? Array.Empty<Keys>());
    }

    // Nothing held, nothing pressed before (for a new run).
    public static void Reset()
    {
        MoveX = new VirtualIntegerAxis();
        MoveY = new VirtualIntegerAxis();
        Dash = new VirtualButton();
        Grab = new VirtualButton();
        Aim = Vector2.Zero;
        MInput.SetKeys(Array.Empty<Keys>());
    }
}
