// Stand-in for the engine's (Monocle) texture region: only its atlas path and size, no pixels.
namespace Monocle;

public class MTexture
{
    public MTexture(string atlasPath, int width, int height)
    {
        AtlasPath = atlasPath;
        Width = width;
        Height = height;
    }

    /// <summary>The path it was looked up by in its atlas, e.g. "objects/melvaria/BonkersCave/Boss/HandA00".</summary>
    public string AtlasPath { get; }

    public int Width { get; }

    public int Height { get; }

    public override string ToString() => $"{AtlasPath} ({Width}x{Height})";
}
