// Stand-in for the engine's (Monocle) input: VirtualButton, VirtualIntegerAxis and MInput's keyboard, all fed once a frame by the scripted input.
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;

namespace Monocle;

public class VirtualButton
{
    private bool down;
    private bool wasDown;

    public bool Check => down;

    public bool Pressed => down && !wasDown;


    /// <summary>Called once a frame with whether the button is held this frame.</summary>
    public void SetDown(bool down)
    {
        wasDown = this.down;
        this.down = down;
    }

    /// <summary>One keyboard key, read from MInput.Keyboard.</summary>
    public class KeyboardKey
    {
        public Keys Key;

        public KeyboardKey(Keys key)
        {
            Key = key;
        }

        public bool Check => MInput.Keyboard.Check(Key);

        public bool Pressed => MInput.Keyboard.Pressed(Key);
    }
}

public class VirtualIntegerAxis
{
    /// <summary>-1, 0 or 1 this frame.</summary>
    public int Value;

    public static implicit operator float(VirtualIntegerAxis axis) => axis.Value;
}

public static class MInput
{
    public static readonly KeyboardData Keyboard = new KeyboardData();

    /// <summary>Called once a frame with the keys held this frame.</summary>
    public static void SetKeys(IEnumerable<Keys> down)
    {
        Keyboard.Previous = Keyboard.Current;
        Keyboard.Current = down == null ? new HashSet<Keys>() : new HashSet<Keys>(down);
    }

    internal static void Clear()
    {
        Keyboard.Previous = new HashSet<Keys>();
        Keyboard.Current = new HashSet<Keys>();
    }

    public class KeyboardData
    {
        internal HashSet<Keys> Previous = new HashSet<Keys>();
        internal HashSet<Keys> Current = new HashSet<Keys>();

        public bool Check(Keys key) => Current.Contains(key);

        public bool Pressed(Keys key) => Current.Contains(key) && !Previous.Contains(key);
    }
}
