/*
 * Drives the boss's sprite pieces from six named skeleton nodes: each piece follows a weighted mix
 * of one to three nodes, and ApplyNodes pushes the current node state into every piece. In Update,
 * node positions come from one of two sources. A node dragged with the move input while grab is
 * held takes priority; otherwise the current animation supplies them. Do installs an animation,
 * optionally blending from where the nodes are now, along with a completion callback that Update
 * fires once when the animation reports it is done. Dragging starts only through BeginNodeManip
 * and ends when grab is released.
 */
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections.Generic;

namespace Celeste.Mod.BonkersCave.Boss;

internal class BossAnimator
{
    /// <summary>
    /// Keys here are the names an animation is asked for in Update and the keys of the snapshot
    /// handed to AddTransition.
    /// </summary>
    private Dictionary<string, BossAnimNode> Nodes = new();

    private List<ControllableBossPart> Parts = new();

    private BossSprite sprite;

    /// <summary>
    /// Non-null while a node is being dragged; this blocks Do and replaces animation playback in
    /// Update.
    /// </summary>
    private BossAnimNode manipNode;

    private BossAnimation currentAnimation;

    public Action OnAnimationComplete { get; set; } = null;

    public BossAnimator(BossSprite s)
    {
        sprite = s;

        // Each node is fetched once and stored, because every read of these static properties
        // creates a fresh instance that the parts below must share.
        this.Nodes.Add("head", BossAnimNode.Head);
        this.Nodes.Add("handL", BossAnimNode.HandL);
        this.Nodes.Add("handR", BossAnimNode.HandR);
        this.Nodes.Add("elbowL", BossAnimNode.ElbowL);
        this.Nodes.Add("elbowR", BossAnimNode.ElbowR);
        this.Nodes.Add("trunk", BossAnimNode.Trunk);

        // The weights in each part sum to 100; shoulders, lower arms, body and chest pieces blend
        // nodes so they stretch between joints.
        this.Parts.Add(new ControllableBossPart(s.Hurtbox, s.Head, new Tuple<BossAnimNode, float>(Nodes["head"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.HandL, new Tuple<BossAnimNode, float>(Nodes["handL"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.HandR, new Tuple<BossAnimNode, float>(Nodes["handR"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.ShoulderL,
            new Tuple<BossAnimNode, float>(Nodes["head"], 70f),
            new Tuple<BossAnimNode, float>(Nodes["elbowL"], 30f)
        ));
        this.Parts.Add(new ControllableBossPart(s.ShoulderR,
            new Tuple<BossAnimNode, float>(Nodes["head"], 70f),
            new Tuple<BossAnimNode, float>(Nodes["elbowR"], 30f)
        ));

        this.Parts.Add(new ControllableBossPart(s.ArmLA, new Tuple<BossAnimNode, float>(Nodes["elbowL"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.ArmRA, new Tuple<BossAnimNode, float>(Nodes["elbowR"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.ArmLB,
            new Tuple<BossAnimNode, float>(Nodes["elbowL"], 70f),
            new Tuple<BossAnimNode, float>(Nodes["handL"], 30f)
        ));
        this.Parts.Add(new ControllableBossPart(s.ArmRB,
            new Tuple<BossAnimNode, float>(Nodes["elbowR"], 70f),
            new Tuple<BossAnimNode, float>(Nodes["handR"], 30f)
        ));

        this.Parts.Add(new ControllableBossPart(s.BodyA,
            new Tuple<BossAnimNode, float>(Nodes["trunk"], 50f),
            new Tuple<BossAnimNode, float>(Nodes["head"], 50f)
        ));
        this.Parts.Add(new ControllableBossPart(s.BodyB, new Tuple<BossAnimNode, float>(Nodes["trunk"], 100f)));
        this.Parts.Add(new ControllableBossPart(s.ChestL,
            new Tuple<BossAnimNode, float>(Nodes["head"], 50f),
            new Tuple<BossAnimNode, float>(Nodes["elbowL"], 35f),
            new Tuple<BossAnimNode, float>(Nodes["trunk"], 15f)
        ));
        this.Parts.Add(new ControllableBossPart(s.ChestR,
            new Tuple<BossAnimNode, float>(Nodes["head"], 50f),
            new Tuple<BossAnimNode, float>(Nodes["elbowR"], 35f),
            new Tuple<BossAnimNode, float>(Nodes["trunk"], 15f)
        ));
    }

    /// <summary>
    /// Picks the node nearest to pos by squared distance, which orders the same as true distance
    /// without a square root; on a tie the node found first is kept.
    /// </summary>
    internal void BeginNodeManip(Vector2 pos)
    {
        BossAnimNode closest = null;
        float minDst = float.MaxValue;
        foreach (var node in Nodes.Values)
        {
            float dst = (node.Position - pos).LengthSquared();
            if (dst < minDst)
            {
                minDst = dst;
                closest = node;
            }
        }

        this.manipNode = closest;
    }

    internal void DebugRender(Vector2 offset)
    {
        // Debug shapes are drawn only while a node is being dragged.
        if (manipNode != null)
        {
            foreach (var n in this.Nodes.Values)
            {
                Draw.Circle(n.Position + offset, 6f, Color.LightPink * 0.3f, 3);
            }

            foreach (var p in this.Parts)
                p.DebugRender(offset);

            Draw.Circle(manipNode.Position + offset, 12f, Color.Red * 0.3f, 3);
        }
    }

    /// <summary>
    /// A null animation clears playback even during dragging. Any other animation is ignored while
    /// dragging. Otherwise it replaces the current one, and a pending completion callback is
    /// dropped without being called.
    /// </summary>
    internal void Do(BossAnimation anim, float transitionTime = 0.8f, Action onComplete = null)
    {
        if (anim == null)
        {
            currentAnimation = null;
            return;
        }

        if (manipNode != null)
            return;

        // The transition starts from a snapshot of every node's present position, so the new
        // animation blends from the current pose instead of jumping.
        if (transitionTime > 0.01f)
        {
            Dictionary<string, Vector2> start = new Dictionary<string, Vector2>();
            foreach (var n in Nodes)
            {
                start[n.Key] = n.Value.Position;
            }

            anim.AddTransition(transitionTime, start);
        }

        anim.Sprite = this.sprite;
        currentAnimation = anim;
        this.OnAnimationComplete = onComplete;
    }

    internal void PrintState()
    {
        var message = "======= Node State =======";
        foreach (var kvp in Nodes)
        {
            var key = kvp.Key;
            var node = kvp.Value;
            message += $"\nNode '{key}' - at '{node.Position}'";
        }

        Engine.Commands.Log(message);
    }

    internal void Update()
    {
        if (manipNode != null)
        {
            // Releasing grab ends the drag, and this frame applies nothing.
            if (!Input.GrabCheck)
            {
                manipNode = null;
                return;
            }

            // The node moves 2 units per frame along each input axis.
            this.manipNode.Position += new Vector2(Input.MoveX, Input.MoveY) * 2;
            ApplyNodes();
            return;
        }

        if (currentAnimation != null)
        {
            bool done = currentAnimation.Update();
            foreach (var n in Nodes)
            {
                // Every node, not only the animated ones, is overwritten from the animation each
                // frame.
                n.Value.Position = currentAnimation.GetPos(n.Key);
            }

            ApplyNodes();

            if (done)
            {
                // The callback is cleared before it runs, so it fires once and may safely call Do
                // to queue a new callback.
                var oc = this.OnAnimationComplete;
                this.OnAnimationComplete = null;
                oc?.Invoke();
            }
        }
    }

    private void ApplyNodes()
    {
        foreach (var p in this.Parts)
        {
            p.Apply();
        }
    }

    internal void Removed(Scene scene)
    {
        this.currentAnimation?.Removed(scene);
    }
}
