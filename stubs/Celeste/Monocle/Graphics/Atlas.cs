// Stand-in for the engine's (Monocle) texture atlas: the mod's own PNGs by path (size read from each PNG header), a plain 8x8 texture for any other path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Monocle;

public class Atlas
{
    /// <summary>Size of the texture handed out for paths that are not among the mod's PNGs (the game's own art).</summary>
    public const int PlainSize = 8;

    private readonly Dictionary<string, MTexture> modTextures = new Dictionary<string, MTexture>(StringComparer.Ordinal);
    private readonly Dictionary<string, MTexture> plainTextures = new Dictionary<string, MTexture>(StringComparer.Ordinal);

    /// <summary>An atlas with no PNGs of its own: every path gives a plain texture.</summary>
    public Atlas() : this(null)
    {
    }

    /// <summary>
    /// Reads every PNG under directory (e.g. the mod's Graphics/Atlases/Gameplay); a file
    /// "objects/a/b00.png" there is found as "objects/a/b00". A missing directory gives an empty atlas.
    /// </summary>
    public Atlas(string directory)
    {
        Directory = directory;
        if (directory == null || !System.IO.Directory.Exists(directory))
            return;
        foreach (string file in System.IO.Directory.EnumerateFiles(directory, "*.png", SearchOption.AllDirectories))
        {
            string relative = Path.GetRelativePath(directory, file).Replace('\\', '/');
            string id = relative.Substring(0, relative.Length - ".png".Length);
            (int width, int height) = ReadPngSize(file);
            modTextures[id] = new MTexture(id, width, height);
        }
    }

    /// <summary>The folder the PNGs were read from, or null.</summary>
    public string Directory { get; }

    /// <summary>Paths of the PNGs read from Directory.</summary>

    public MTexture this[string id]
    {
        get
        {
            if (modTextures.TryGetValue(id, out MTexture texture))
                return texture;
            if (!plainTextures.TryGetValue(id, out texture))
                plainTextures[id] = texture = new MTexture(id, PlainSize, PlainSize);
            return texture;
        }
    }

    /// <summary>True when the path is one of the mod's PNGs.</summary>
    public bool Has(string id) => modTextures.ContainsKey(id);

    /// <summary>The mod's PNGs named key plus a number ("key00", "key01", ...), in number order; empty if none.</summary>
    public List<MTexture> GetAtlasSubtextures(string key)
    {
        var found = new List<(long number, MTexture texture)>();
        foreach (KeyValuePair<string, MTexture> entry in modTextures)
        {
            if (entry.Key.Length <= key.Length || !entry.Key.StartsWith(key, StringComparison.Ordinal))
                continue;
            string rest = entry.Key.Substring(key.Length);
            if (rest.Length <= 9 && rest.All(char.IsAsciiDigit))
                found.Add((long.Parse(rest), entry.Value));
        }
        return found.OrderBy(f => f.number).Select(f => f.texture).ToList();
    }

    /// <summary>Width and height from a PNG's IHDR chunk (bytes 16-23, big-endian).</summary>
    public static (int Width, int Height) ReadPngSize(string file)
    {
        byte[] header = new byte[24];
        using (FileStream stream = File.OpenRead(file))
        {
            if (stream.Read(header, 0, header.Length) != header.Length)
                throw new InvalidDataException($"{file}: too short to be a PNG");
        }
        byte[] signature = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };
        if (!header.AsSpan(0, 8).SequenceEqual(signature) || header[12] != 'I' || header[13] != 'H' || header[14] != 'D' || header[15] != 'R')
            throw new InvalidDataException($"{file}: not a PNG");
        int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
        int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
        return (width, height);
    }
}
