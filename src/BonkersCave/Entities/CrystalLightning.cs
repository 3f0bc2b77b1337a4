/*
 * Draws short-lived jagged bolts along a set of edges given relative to Position, removing itself
 * after lifespan seconds. Render draws every visible edge twice, in two colours with consecutive
 * seeds, and writes all of them as triangles into one shared vertex buffer that goes out in a
 * single GFX.DrawVertices call. edgeSeed is rerolled every 0.1 seconds, so each bolt keeps its
 * shape between rerolls and then changes. Fade pulls both colours toward white and thickens the
 * lines.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using System;
using System.Collections.Generic;
namespace Celeste.Mod.BonkersCave.Entities;

public class CrystalLightning : Entity {
    private Color[] electricityColors = {
        Calc.HexToColor("ed12ed"),
        Calc.HexToColor("f688f6")
    };
    private Color[] electricityColorsLerped;
    private List<Edge> edges = new();
    private float lifespan;
    private uint edgeSeed = (uint)Calc.Random.Next();
    private uint leapSeed = (uint)Calc.Random.Next();

    /// <summary>
    /// Starts at 1024 vertices; DrawSimpleLightning doubles it whenever a bolt would not fit.
    /// </summary>
    private VertexPositionColor[] edgeVerts = new VertexPositionColor[1024];

    private float age = 0f;
    private float Fade = 0f;

    public CrystalLightning(Vector2 pos, float lifespan = 0.2f) : base(pos) {
        this.electricityColorsLerped = new Color[this.electricityColors.Length];
        this.lifespan = lifespan;
    }

    /// <summary>
    /// Endpoints are relative to Position; returning the entity lets calls chain.
    /// </summary>
    public CrystalLightning AddEdge(Vector2 from, Vector2 to) {
        this.edges.Add(new Edge(from, to));
        return this;
    }

    public override void Update() {
        base.Update();
        this.age += Engine.DeltaTime;
        if (this.age > this.lifespan) {
            this.RemoveSelf();
        } else {
            if (this.Scene.OnInterval(0.1f)) {
                edgeSeed = (uint)Calc.Random.Next();
            }
            if (this.Scene.OnInterval(0.7f)) {
                leapSeed = (uint)Calc.Random.Next();
            }
        }
    }

    private void OnBeforeRender() {
        Engine.Graphics.GraphicsDevice.SetRenderTarget(GameplayBuffers.Lightning);
        // Clears the lightning buffer to a faint tint that Fade moves toward white.
        Engine.Graphics.GraphicsDevice.Clear(Color.Lerp(Calc.HexToColor("f7b262") * 0.1f, Color.White, this.Fade));
    }

    public override void Render() {
        Camera camera = ((Level)Scene).Camera;
        for (int j = 0; j < this.electricityColorsLerped.Length; j++) {
            this.electricityColorsLerped[j] = Color.Lerp(this.electricityColors[j], Color.White, this.Fade);
        }
        // One running index across all edges, so every bolt lands in the same buffer and is drawn
        // in one call.
        int index = 0;
        foreach (Edge edge in this.edges) {
            if (edge.Visible) {
                this.DrawSimpleLightning(ref index, ref this.edgeVerts, this.edgeSeed, edge.A, edge.B, this.electricityColorsLerped[0], 1f + this.Fade*3f);
                this.DrawSimpleLightning(ref index, ref this.edgeVerts, this.edgeSeed + 1u, edge.A, edge.B, this.electricityColorsLerped[1], 1f + this.Fade*3f);
            }
        }
        if (index > 0) {
            // Ends the gameplay sprite batch around the raw vertex draw and then restarts it.
            GameplayRenderer.End();
            GFX.DrawVertices(camera.Matrix, this.edgeVerts, index);
            GameplayRenderer.Begin();
        }
    }

    /** Takes a result buffer, buffer index, random number seed, two vectors and a thickness, and
     * then places all points of a lightning bolt between them into the result buffer, using the
     * specified thickness as well. */
    private void DrawSimpleLightning(ref int index, ref VertexPositionColor[] verts, uint seed, Vector2 a, Vector2 b, Color color, float thickness = 1f) {
        // Mixing in the endpoint hashes makes edges that share a seed differ, while the same edge
        // and seed always give the same bolt.
        seed += (uint)(a.GetHashCode() + b.GetHashCode());
        a += this.Position;
        b += this.Position;
        float length = (b - a).Length();
        Vector2 pointInLine = (b - a) / length;
        // Unit perpendicular to the bolt; both endpoints are shifted one pixel along it.
        Vector2 pointAwayFromLine = Calc.TurnRight(pointInLine);
        a += pointAwayFromLine;
        b += pointAwayFromLine;
        Vector2 segmentStart = a;
        int side = ((PseudoRand(ref seed) % 2u != 0u) ? 1 : (-1));
        float phase = PseudoRandRange(ref seed, 0f, (float)Math.PI * 2f);
        float progress = 0f;
        // Each step advances at least 4 pixels, so length / 4 + 1 segments of 6 vertices is enough
        // room; a 40-pixel bolt reserves 66 vertices.
        var arrayEndIndex = index + (((b - a).Length()) / 4f + 1) * 6;
        while (arrayEndIndex >= verts.Length) {
            Array.Resize(ref verts, verts.Length * 2);
        }
        // Colour is written for every reserved slot up front, so the loop below sets only
        // positions.
        for (int lightningColorIndex = index; lightningColorIndex < arrayEndIndex; lightningColorIndex++) {
            verts[lightningColorIndex].Color = color;
        }
        do {
            // Each step advances 4 to 8 pixels, uses the same random amount as its sideways offset
            // and alternates sides; the last step snaps to b.
            float rand = PseudoRandRange(ref seed, 0f, 4f);
            phase += 0.1f;
            progress += 4f + rand;
            Vector2 segmentEnd = a + pointInLine * progress;
            if (progress < length) {
                segmentEnd += side * pointAwayFromLine * rand - pointAwayFromLine;
            } else {
                segmentEnd = b;
            }
            // Six vertices per segment, forming two triangles across the segment's width.
            verts[index++].Position = new Vector3(segmentStart - pointAwayFromLine * thickness, 0f);
            verts[index++].Position = new Vector3(segmentEnd - pointAwayFromLine * thickness, 0f);
            verts[index++].Position = new Vector3(segmentEnd + pointAwayFromLine * thickness, 0f);
            verts[index++].Position = new Vector3(segmentStart - pointAwayFromLine * thickness, 0f);
            verts[index++].Position = new Vector3(segmentEnd + pointAwayFromLine * thickness, 0f);
            verts[index++].Position = new Vector3(segmentStart, 0f);
            segmentStart = segmentEnd;
            side = -side;
        } while (progress < length);
    }

    private class Edge {
        public bool Visible;
        public Vector2 A;
        public Vector2 B;
        public Vector2 Min;
        public Vector2 Max;

        public Edge(Vector2 a, Vector2 b) {
            this.Visible = true;
            this.A = a;
            this.B = b;
            this.Min = new Vector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y));
            this.Max = new Vector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y));
        }

        public bool InView(ref Rectangle view) {
            return true;
        }
    }

    private static uint PseudoRand(ref uint seed) {
        // Two xor-shift steps that update the seed in place and return the new value.
        seed ^= seed << 13;
        seed ^= seed >> 17;
        return seed;
    }

    public static float PseudoRandRange(ref uint seed, float min, float max) {
        // The low 10 bits give 0..1023, scaled into [min, max); 512 in a 0..4 range gives 2.
        return min + (PseudoRand(ref seed) & 0x3FF) / 1024f * (max - min);
    }
}
