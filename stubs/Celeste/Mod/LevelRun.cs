// Stand-in for the game running one level: feeds the level file's scripted input frame by frame and keeps the trace.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Monocle;

namespace Celeste.Mod
{
    public class LevelRun
    {
        public readonly LevelFile File;
        public readonly Session Session;
        // Every trace line of this run, `[frame] text`.
        public readonly List<string> Trace = new();
        private readonly Level first;

        // Frames stepped so far; the input for frame n is fed on the step that starts at Frame == n.
        public int Frame { get; private set; }

        // The level being run (a respawn replaces it).
        public Level Level => Engine.Scene as Level ?? first;

        public Player Player => Level.Tracker.GetEntity<Player>();

        public bool Ended => Level.Ended;

        public LevelRun(string json)
            : this(LevelFile.Parse(json))
        {
        }

        // Starts the level on a fresh engine: the file's settings on each loaded module, a fresh session for each
        // module and for the level, the file's flags set. `output` also gets each trace line (e.g. Console.WriteLine).
        public LevelRun(LevelFile file, Action<string> output = null)
        {
            File = file;
            Engine.Reset();
            Input.Reset();
            Engine.TraceOutput = line =>
            {
                Trace.Add(line);
                output?.Invoke(line);
            };
            foreach (EverestModule module in Everest.Modules)
            {
                ApplySettings(module._Settings, file.Settings);
                Everest.NewSession(module);
            }
            Session = new Session { LevelData = file.NewLevelData() };
            foreach (string flag in file.Flags)
                Session.Flags.Add(flag);
            first = new Level(file, Session);
            Engine.Scene = first;
        }

        private static void ApplySettings(EverestModuleSettings settings, Dictionary<string, JsonElement> values)
        {
            if (settings == null)
                return;
            foreach (var (name, value) in values)
            {
                var property = settings.GetType().GetProperty(name);
                property?.SetValue(settings, value.Deserialize(property.PropertyType));
            }
        }

        // Feeds this frame's scripted input, then steps the engine one frame.
        public void Step()
        {
            int moveX = 0, moveY = 0;
            bool dash = false, grab = false;
            Vector2 aim = Vector2.Zero;
            List<Keys> keys = new();
            foreach (InputEntry entry in File.Input.Where(e => e.Covers(Frame)))
            {
                moveX = entry.MoveX != 0 ? entry.MoveX : moveX;
                moveY = entry.MoveY != 0 ? entry.MoveY : moveY;
                if (entry.Dash is Vector2 d)
                {
                    dash = true;
                    aim = d;
                }
                grab |= entry.Grab;
                keys.AddRange(entry.Keys);
            }
            Input.SetFrame(moveX, moveY, dash, aim, grab, keys);
            Engine.Step();
            Frame++;
        }

        // Runs to the file's frame count or until the level ends.
        public void Run()
        {
            while (Frame < File.Frames && !Ended)
                Step();
        }
    }
}
