/*
 * Provides named skeleton points, each keeping the position it was created at and its current
 * position, so its displacement can be read as an offset.
 */
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BonkersCave.Boss;

internal class BossAnimNode
{
    /// <summary>
    /// Each of these properties builds a new node on every access, so a caller must keep the
    /// instance it gets if it wants to share that node's position.
    /// </summary>
    public static BossAnimNode Head => new BossAnimNode(new Vector2(0, 0));

    public static BossAnimNode ElbowL => new BossAnimNode(new Vector2(-72, 24));
    public static BossAnimNode ElbowR => new BossAnimNode(new Vector2(72, 24));

    public static BossAnimNode HandL => new BossAnimNode(new Vector2(-120, 48));
    public static BossAnimNode HandR => new BossAnimNode(new Vector2(120, 48));

    public static BossAnimNode Trunk => new BossAnimNode(new Vector2(0, 88));


    private BossAnimNode(Vector2 startPos)
    {
        this.StartPosition = startPos;
        this.Position = startPos;
    }

    public Vector2 StartPosition { get; private set; }
    public Vector2 Position { get; set; }
    /// <summary>
    /// For example, start (72,24) and position (80,20) give (8,-4); the private setter adds the
    /// start back onto the given value.
    /// </summary>
    public Vector2 OffsetFromStart { get => this.Position - this.StartPosition; private set => this.Position = value + this.StartPosition; }
}
