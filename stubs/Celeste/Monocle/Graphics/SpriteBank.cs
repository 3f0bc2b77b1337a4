// Stand-in for the engine's (Monocle) sprite bank: reads Sprites.xml files and makes Sprites from their ids.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Monocle;

/// <summary>
/// Sprites.xml: &lt;Sprites&gt;&lt;someId path="dir/" start="anim"&gt; with &lt;Loop id path delay frames/&gt;,
/// &lt;Anim id path delay frames goto/&gt; and optionally &lt;Center/&gt;, &lt;Justify x y/&gt; or &lt;Origin x y/&gt;.
/// An animation's frames are the atlas textures path+animPath+number. Without a frames attribute
/// they are all the mod's PNGs of that name, in number order. With one (e.g. "0-3", "0,2,4",
/// "5*3" for frame 5 three times) the numbers index those PNGs, or, when the mod has none (the
/// game's own art), name plain textures path+animPath+NN.
/// </summary>
public class SpriteBank
{
    public Atlas Atlas;

    /// <summary>Each sprite id's XML element; a later file's id replaces an earlier one's.</summary>
    public readonly Dictionary<string, XElement> SpriteData = new Dictionary<string, XElement>(StringComparer.Ordinal);

    /// <summary>Reads each of the given Sprites.xml files that exists, in order.</summary>
    public SpriteBank(Atlas atlas, params string[] xmlPaths)
    {
        Atlas = atlas;
        foreach (string xmlPath in xmlPaths)
        {
            if (xmlPath != null && File.Exists(xmlPath))
                Load(XDocument.Load(xmlPath));
        }
    }

    public void Load(XDocument document)
    {
        XElement root = document.Root;
        if (root == null || root.Name.LocalName != "Sprites")
            throw new InvalidDataException("Sprites.xml: the root element must be <Sprites>");
        foreach (XElement sprite in root.Elements())
            SpriteData[sprite.Name.LocalName] = sprite;
    }

    public bool Has(string id) => id != null && SpriteData.ContainsKey(id);

    public Sprite Create(string id)
    {
        if (id == null || !SpriteData.TryGetValue(id, out XElement xml))
            throw new ArgumentException($"sprite bank has no sprite '{id}'", nameof(id));

        var sprite = new Sprite();
        string path = (string)xml.Attribute("path") ?? "";
        foreach (XElement anim in xml.Elements())
        {
            string kind = anim.Name.LocalName;
            if (kind != "Loop" && kind != "Anim")
                continue;
            string animId = (string)anim.Attribute("id")
                ?? throw new InvalidDataException($"sprite '{id}': <{kind}> without an id");
            float delay = ParseFloat((string)anim.Attribute("delay"), 0f);
            string goTo = kind == "Loop" ? animId : (string)anim.Attribute("goto");
            string prefix = path + ((string)anim.Attribute("path") ?? "");
            sprite.AddAnimation(animId, delay, goTo, Frames(id, animId, prefix, (string)anim.Attribute("frames")));
        }

        string start = (string)xml.Attribute("start");
        if (!string.IsNullOrEmpty(start))
            sprite.Play(start);

        if (xml.Element("Center") != null)
            sprite.CenterOrigin();
        if (xml.Element("Justify") is XElement justify)
            sprite.JustifyOrigin(ParseFloat((string)justify.Attribute("x"), 0.5f), ParseFloat((string)justify.Attribute("y"), 0.5f));
        if (xml.Element("Origin") is XElement origin)
            sprite.Origin = new Vector2(ParseFloat((string)origin.Attribute("x"), 0f), ParseFloat((string)origin.Attribute("y"), 0f));
        return sprite;
    }

    private MTexture[] Frames(string spriteId, string animId, string prefix, string frames)
    {
        List<MTexture> pngs = Atlas.GetAtlasSubtextures(prefix);
        if (frames == null)
        {
            if (pngs.Count == 0)
                throw new InvalidDataException($"sprite '{spriteId}', animation '{animId}': no PNGs {prefix}NN in the atlas and no frames attribute");
            return pngs.ToArray();
        }

        var result = new List<MTexture>();
        foreach (int number in ParseFrames(frames))
        {
            if (pngs.Count == 0)
                result.Add(Atlas[prefix + number.ToString("D2", CultureInfo.InvariantCulture)]);
            else if (number >= 0 && number < pngs.Count)
                result.Add(pngs[number]);
            else
                throw new InvalidDataException($"sprite '{spriteId}', animation '{animId}': frame {number} but only {pngs.Count} PNGs {prefix}NN");
        }
        if (result.Count == 0)
            throw new InvalidDataException($"sprite '{spriteId}', animation '{animId}': empty frames attribute");
        return result.ToArray();
    }

    /// <summary>"0-3" → 0,1,2,3; "0,2" → 0,2; "5*3" → 5,5,5; parts joined by commas.</summary>
    public static List<int> ParseFrames(string frames)
    {
        var result = new List<int>();
        foreach (string raw in frames.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            int dash = raw.IndexOf('-');
            int star = raw.IndexOf('*');
            if (dash > 0)
            {
                int from = int.Parse(raw.Substring(0, dash), CultureInfo.InvariantCulture);
                int to = int.Parse(raw.Substring(dash + 1), CultureInfo.InvariantCulture);
                for (int i = from; from <= to ? i <= to : i >= to; i += from <= to ? 1 : -1)
                    result.Add(i);
            }
            else if (star > 0)
            {
                int frame = int.Parse(raw.Substring(0, star), CultureInfo.InvariantCulture);
                int count = int.Parse(raw.Substring(star + 1), CultureInfo.InvariantCulture);
                result.AddRange(Enumerable.Repeat(frame, count));
            }
            else
            {
                result.Add(int.Parse(raw, CultureInfo.InvariantCulture));
            }
        }
        return result;
    }

    private static float ParseFloat(string text, float fallback) =>
        text == null ? fallback : float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
}
