/*
 * Moves one boss image to a weighted average of animation-node positions, each node carrying a
 * fixed offset. SetNodes records offsets from the part's current position, so the nodes must be
 * placed first. Apply then recomputes the position each time it is called, and an optional tracker
 * entity is moved to match the part's world position.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Celeste.Mod.BonkersCave.Boss;

// Helper class for defining how parts of the boss move to follow the position nodes
internal class ControllableBossPart
{
    public List<BossPartNodeConnection> Nodes { get; set; }
    /// <summary>
    /// Sum of all connection strengths, recomputed whenever the node list is replaced; Apply
    /// divides by it.
    /// </summary>
    float TotalStrength { get; set; }

    public Image Img { get; set; }
    public Monocle.Entity Tracker { get; set; } // Entity whose position is updated to match the actual position on screen

    public Sprite Spr { get => Img as Sprite; set => Img = value; }
    /// <summary>
    /// Sets the image's position relative to its entity; when both a tracker and an owning entity
    /// exist, the tracker moves to the matching world position.
    /// </summary>
    public Vector2 Position
    {
        get => Img?.Position ?? Vector2.Zero;
        set {
            if (Img != null)
            {
                Img.Position = value;
                if (Tracker != null && Img?.Entity != null)
                    Tracker.Position = Img.Entity.Position + value;
            }
        }
    }

    public ControllableBossPart(Image img) :
        this(null, img, System.Array.Empty<Tuple<BossAnimNode, float>>())
    { }

    public ControllableBossPart(Image img, params Tuple<BossAnimNode, float>[] nodes) :
        this(null, img, nodes)
    { }

    public ControllableBossPart(Monocle.Entity tracker, Image img, params Tuple<BossAnimNode, float>[] nodes)
    {
        Img = img;
        Tracker = tracker;
        SetNodes(nodes);
    }

    /// <summary>
    /// Weighted average of node position plus offset. With two nodes of strength 1 and 3, the
    /// result is 0.25 of the first target plus 0.75 of the second.
    /// </summary>
    public void Apply()
    {
        Vector2 newPos = Vector2.Zero;
        foreach (var node in Nodes)
        {
            newPos += (node.Node.Position + node.Offset) * node.Strength;
        }
        newPos /= TotalStrength;
        Position = newPos;
    }

    // Node must already be positioned according to its animation before this is called
    public void SetNodes(params Tuple<BossAnimNode, float>[] nodes)
    {
        // Each offset is the part's current position minus the node's, so calling Apply right
        // after this leaves the part where it was.
        var conArr = nodes.Select(node => new BossPartNodeConnection(node.Item1, Position - node.Item1.Position, node.Item2)).ToArray();
        SetNodes(conArr);
    }

    public void SetNodes(params BossPartNodeConnection[] nodes)
    {
        Nodes = new(nodes);
        TotalStrength = nodes.Aggregate(0f, (float str, BossPartNodeConnection con) => str + con.Strength);
    }

    internal void DebugRender(Vector2 offset)
    {
        foreach (var conn in Nodes)
        {
            Draw.Line(Position + offset, conn.Node.Position + offset, Color.LightPink * 0.3f);
        }
    }
}

internal struct BossPartNodeConnection
{
    /// <summary>
    /// Offset is relative to the node, and Strength is this connection's weight in the average.
    /// </summary>
    public BossAnimNode Node;
    public Vector2 Offset;
    public float Strength;

    public BossPartNodeConnection(BossAnimNode node, Vector2 offset, float strength)
    { Node = node; Offset = offset; Strength = strength; }
}
