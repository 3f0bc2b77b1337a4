/*
 * A one-shot blast: on its first frame it adds a screen displacement burst, a lightning orb, a
 * camera shake and, unless silent, impact sounds. When deadly it also kills a player inside radius
 * and, except for the Small variant, breaks DashBlocks and BossBlocks in reach. Two more lightning
 * orbs follow 0.2 s apart before it removes itself, while Update and Render fade a pink ring flash
 * out over half a second.
 */
using Celeste;
using Celeste.Mod.BonkersCave.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;

namespace Celeste.Mod.BonkersCave.Entities;

class Shockwave : Entity {

    public enum Variant {
        Circular,
        Small,
    }

    private Variant variant;
    private bool deadly;
    private bool silent;
    private float radius = 64f;
    private float flashLerp = 0f;

    public Shockwave(Vector2 position, Variant variant, bool deadly = true, float radius = 64f, bool silent = false) : base(position) {
        this.variant = variant;
        this.deadly = deadly;
        this.radius = radius;
        this.silent = silent;
        Add(new Coroutine(GetCorou(), true));
    }

    /// <summary>
    /// Every variant runs the same routine, and the variant only changes values inside it.
    /// </summary>
    private IEnumerator GetCorou() {
        switch (variant) {
            case Variant.Circular:
                return Corou_Circ();
            case Variant.Small:
                return Corou_Circ();
            default:
                return Corou_Circ();
        }
    }

    private IEnumerator Corou_Circ() {
        Level l = SceneAs<Level>();

        var progress = variant == Variant.Small ? 1f : 2f;

        l.Displacement.AddBurst(Position, 0.7f, 24f, (radius) * 1.5f , progress, null, Ease.CubeOut);

        Scene.Add(MakeOrbLightning(radius * 0.7f, 4));
        l.Shake(0.2f);

        if (!silent) {
            if (variant == Variant.Small) {
                var sound = Audio.Play("event:/new_content/game/10_farewell/lightning_strike");
                sound.setTimelinePosition(200); // Sound starts at the loudest spot, so just find the loudest
                sound.setVolume(0.2f); // But still reduce it
            } else {
                Audio.Play("event:/game/00_prologue/fallblock_first_impact");
                EventInstance eventInstance = Audio.Play("event:/new_content/game/10_farewell/lightning_strike");
                eventInstance.setTimelinePosition(200);
                eventInstance.setVolume(0.7f);
            }
        }
        
        if (deadly) {
            // The circle collider exists only for deadly shockwaves and serves the checks below.
            Collider = new Monocle.Circle(radius);
            if (variant != Variant.Small) {
                foreach (Solid entity in CollideAll<Solid>()) {
                    if (entity is DashBlock dashBlock)
                        dashBlock.Break(Position, Vector2.UnitY * -1, true, false);
                    if (entity is Boss.BossBlock bossBlock)
                        bossBlock.Break(null, true, true);
                }
            }
            flashLerp = 1f;
            // The death direction points from the shockwave's center to the player.
            if (CollideFirst<Player>() is Player { } player)
                player.Die(Calc.SafeNormalize(player.Center - Position));
        }

        // The Small variant's follow-up orbs reach 1.5 times its radius, while the others stay at
        // radius.
        float followradius = variant == Variant.Small ? radius * 1.5f : radius;

        yield return 0.2f;
        Scene.Add(MakeOrbLightning(followradius, 4));
        yield return 0.2f;
        Scene.Add(MakeOrbLightning(followradius, 4));

        RemoveSelf();
    }

    /// <summary>
    /// Draws branches rays from the center to random points on the radius, and each ray forks into
    /// branches edges of 0.4 times the radius. With 4 branches this gives 4 + 16 = 20 edges.
    /// </summary>
    private CrystalLightning MakeOrbLightning(float radius, int branches) {
        CrystalLightning c = new CrystalLightning(Position);

        for (int i = 0; i < branches; i++) {
            var start = RandomPointOnCircle(Vector2.Zero, radius);
            c.AddEdge(Vector2.Zero, start);
            for (int j = 0; j < branches; j++) {
                var end = RandomPointOnCircle(start, radius * 0.4f);
                c.AddEdge(start, end);
            }
        }

        return c;
    }

    private Vector2 RandomPointOnCircle(Vector2 center, float radius) {
        return center + Vector2.UnitX.Rotate(Calc.Random.NextFloat(Calc.DoublePI)) * radius;
    }

    public override void Update() {
        base.Update();
        // Falls by 2 per second, so a flash starting at 1 lasts half a second.
        if (flashLerp > 0f) {
            flashLerp -= Engine.DeltaTime * 2;
        }
    }

    public override void Render() {
        base.Render();

        if (flashLerp > 0f) {
            Draw.Circle(Position, radius, Color.HotPink * 0.5f * flashLerp, 4, 8);
        }
    }
}
