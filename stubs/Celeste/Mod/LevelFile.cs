// Stand-in for the mod loader's level data: a level read from the JSON level file (see README.md), and its entity data.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Celeste.Mod
{
    public class LevelFile
    {
        public string Name = "level";
        public Rectangle Bounds = new(0, 0, 320, 180);
        public int Frames = 600;
        public bool DisableDownTransition;
        public Dictionary<string, JsonElement> Settings = new();
        public List<string> Flags = new();
        public List<EntityData> Entities = new();
        public List<InputEntry> Input = new();

        // What the entities' data name as their level.
        public LevelData LevelData;

        public static LevelFile Load(string path) =>
            Parse(File.ReadAllText(path), Path.GetFileNameWithoutExtension(path));

        public static LevelFile Parse(string json, string name = "level")
        {
            using JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip,
            });
            JsonElement root = doc.RootElement;
            LevelFile file = new() { Name = name };
            if (root.TryGetProperty("bounds", out JsonElement b))
                file.Bounds = new Rectangle(b[0].GetInt32(), b[1].GetInt32(), b[2].GetInt32(), b[3].GetInt32());
            if (root.TryGetProperty("frames", out JsonElement frames))
                file.Frames = frames.GetInt32();
            if (root.TryGetProperty("disableDownTransition", out JsonElement down))
                file.DisableDownTransition = down.GetBoolean();
            if (root.TryGetProperty("settings", out JsonElement settings))
                foreach (JsonProperty p in settings.EnumerateObject())
                    file.Settings[p.Name] = p.Value.Clone();
            if (root.TryGetProperty("flags", out JsonElement flags))
                foreach (JsonElement f in flags.EnumerateArray())
                    file.Flags.Add(f.GetString());
            file.LevelData = file.NewLevelData();
            if (root.TryGetProperty("entities", out JsonElement entities))
            {
                int index = 0;
                foreach (JsonElement e in entities.EnumerateArray())
                    file.Entities.Add(ReadEntity(e, file.LevelData, ++index));
            }
            if (root.TryGetProperty("input", out JsonElement input))
                foreach (JsonElement i in input.EnumerateArray())
                    file.Input.Add(InputEntry.Read(i));
            return file;
        }

        // A fresh copy for a session: the mod may change it (DisableDownTransition).
        public LevelData NewLevelData() => new()
        {
            Name = Name,
            Bounds = Bounds,
            DisableDownTransition = DisableDownTransition,
        };

        private static EntityData ReadEntity(JsonElement e, LevelData level, int index)
        {
            EntityData data = new() { Level = level, ID = index };
            foreach (JsonProperty p in e.EnumerateObject())
            {
                switch (p.Name)
                {
                    case "name": data.Name = p.Value.GetString(); break;
                    case "x": data.Position.X = p.Value.GetSingle(); break;
                    case "y": data.Position.Y = p.Value.GetSingle(); break;
                    case "width": data.Width = p.Value.GetInt32(); break;
                    case "height": data.Height = p.Value.GetInt32(); break;
                    case "id": data.ID = p.Value.GetInt32(); break;
                    case "nodes":
                        List<Vector2> nodes = new();
                        foreach (JsonElement n in p.Value.EnumerateArray())
                            nodes.Add(new Vector2(n[0].GetSingle(), n[1].GetSingle()));
                        data.Nodes = nodes.ToArray();
                        break;
                    // For attribute names taken by the keys above (a marker's "name"): each one is an attribute.
                    case "attributes":
                        foreach (JsonProperty a in p.Value.EnumerateObject())
                            data.Values[a.Name] = AttributeText(a.Value);
                        break;
                    default: data.Values[p.Name] = AttributeText(p.Value); break;
                }
            }
            return data;
        }

        private static string AttributeText(JsonElement v) => v.ValueKind switch
        {
            JsonValueKind.String => v.GetString(),
            JsonValueKind.True => "true",
            JsonValueKind.False => "false",
            _ => v.GetRawText(),
        };
    }

    // One line of scripted input: `at` one frame, or `from`..`to` inclusive.
    public class InputEntry
    {
        public int From;
        public int To;
        public int MoveX;
        public int MoveY;
        public Vector2? Dash;
        public bool Grab;
        public List<Keys> Keys = new();

        public bool Covers(int frame) => frame >= From && frame <= To;

        public static InputEntry Read(JsonElement e)
        {
            InputEntry entry = new();
            if (e.TryGetProperty("at", out JsonElement at))
                entry.From = entry.To = at.GetInt32();
            if (e.TryGetProperty("from", out JsonElement from))
                entry.From = from.GetInt32();
            if (e.TryGetProperty("to", out JsonElement to))
                entry.To = to.GetInt32();
            if (e.TryGetProperty("moveX", out JsonElement moveX))
                entry.MoveX = moveX.GetInt32();
            if (e.TryGetProperty("moveY", out JsonElement moveY))
                entry.MoveY = moveY.GetInt32();
            if (e.TryGetProperty("dash", out JsonElement dash))
                entry.Dash = new Vector2(dash[0].GetSingle(), dash[1].GetSingle());
            if (e.TryGetProperty("grab", out JsonElement grab))
                entry.Grab = grab.GetBoolean();
            if (e.TryGetProperty("key", out JsonElement key))
            {
                if (key.ValueKind == JsonValueKind.Array)
                    foreach (JsonElement k in key.EnumerateArray())
                        entry.Keys.Add(Enum.Parse<Keys>(k.GetString(), true));
                else
                    entry.Keys.Add(Enum.Parse<Keys>(key.GetString(), true));
            }
            return entry;
        }
    }
}

namespace Celeste
{
    // One entity of the level file; Position is relative to the level's top-left.
    public class EntityData
    {
        public string Name;
        public Vector2 Position;
        public int Width;
        public int Height;
        public Vector2[] Nodes = Array.Empty<Vector2>();
        public int ID;
        public LevelData Level;
        public Dictionary<string, object> Values = new();

        public string Attr(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out object v) ? Convert.ToString(v, CultureInfo.InvariantCulture) : defaultValue;

        /// <summary>
        /// Convert.ToSingle throws on text that is not a number, such as "abc". Celeste's
        /// EntityData.Float returns the default for a value that does not parse.
        /// </summary>
        public float Float(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out object v) ? Convert.ToSingle(v, CultureInfo.InvariantCulture) : defaultValue;

        /// <summary>
        /// Convert.ToBoolean accepts only "true" or "false" text, in any case, and throws on
        /// anything else, such as "1" or "yes". Celeste's EntityData.Bool returns the default for a
        /// value that does not parse.
        /// </summary>
        public bool Bool(string key, bool defaultValue = false) =>
            Values.TryGetValue(key, out object v) ? Convert.ToBoolean(v, CultureInfo.InvariantCulture) : defaultValue;

        public char Char(string key, char defaultValue = '\0')
        {
            string text = Attr(key, null);
            return string.IsNullOrEmpty(text) ? defaultValue : text[0];
        }
    }

    public struct EntityID
    {
        public string Level;
        public int ID;

        public EntityID(string level, int entityID)
        {
            Level = level;
            ID = entityID;
        }

        public override string ToString() => $"{Level}:{ID}";
    }
}
