// Stand-in for the engine's (Monocle) render target wrapper: there is no graphics device, so it converts to null.
using Microsoft.Xna.Framework.Graphics;

namespace Monocle;

public class VirtualRenderTarget
{
    public static implicit operator RenderTarget2D(VirtualRenderTarget target) => null;
}
