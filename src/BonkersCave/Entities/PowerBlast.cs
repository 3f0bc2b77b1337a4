/*
 * Flies a magenta projectile that speeds up along its launch direction and passes through terrain.
 * A friendly blast reports hits to a boss hurtbox or breakable block, and a hostile one kills the
 * player. Either kind also explodes on touching a solid, but only after it has first been clear of
 * solids. Once exploding it stops moving, and a coroutine plays effects chosen by friendliness and
 * by what was hit, then removes the entity.
 */
using Celeste.Mod.BonkersCave.Boss;
using Microsoft.Xna.Framework;
using Monocle;
using System.Collections;
using System.Collections.Generic;

namespace Celeste.Mod.BonkersCave.Entities
{
    internal class PowerBlast : Actor
    {
        public bool Friendly { get; private set; }
        public bool Exploding { get; private set; }
        public bool DoPowerWaves { get; set; } = false;

        private Sprite sprite;
        private float age = 0f;
        private const float Acceleration = 300f;
        private Vector2 velocity;
        private const float lifespan = 2f;
        /// <summary>
        /// The radius-10 circle is used for hits on entities. The centred 8x8 box is used only for
        /// the solid test, so the blast sinks further into a wall than into a target before it
        /// counts.
        /// </summary>
        private Collider NormalCollider;
        private Collider SolidsCollider;
        /// <summary>
        /// Stays false while the solids box overlaps a solid, so a blast spawned inside terrain can
        /// fly out before walls set it off.
        /// </summary>
        private bool hasExitedSolids = false;
        private bool fullVFXOnExplode = true;
        private const string SpriteBankName = "melvariaBonkersCavePowerBlast";


        public PowerBlast(Vector2 pos, Vector2 dir, bool friendly) : base(pos)
        {
            Friendly = friendly;

            Add(sprite = GFX.SpriteBank.Create(SpriteBankName));
            // Starting speed is 80 times the length of dir, so a unit dir gives 80 px/s.
            velocity = dir * 80;
            Depth = 2000;
            sprite.Rotation = Calc.Angle(dir);

            Add(new VertexLight(Color.Magenta, 1.5f, 16, 64));
            Add(new BloomPoint(0.3f, 64));

            NormalCollider = new Circle(10);
            SolidsCollider = new Hitbox(8, 8, -4, -4);
            Collider = NormalCollider;
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            Audio.Play("event:/game/05_mirror_temple/eye_pulse", Position).setVolume(3f);
            Audio.Play("event:/game/05_mirror_temple/eyewall_bounce", Position);
        }

        public override void Update()
        {
            base.Update();
            if (Exploding) return;

            // Adds 300 px/s² along the current heading, so a unit launch reaches 80 + 300 = 380
            // px/s after one second. NaiveMove does not stop at solids, which is why solids are
            // checked by hand below.
            velocity += Calc.SafeNormalize(velocity) * Acceleration * Engine.DeltaTime;
            NaiveMove(velocity * Engine.DeltaTime);

            age += Engine.DeltaTime;
            bool doExplodeAfterMove = false;
            if (age >= lifespan)
            {
                RemoveSelf();
            }

            // Check for things we can kick off
            if (Friendly)
            {
                List<Entity> list = CollideAll<BossHurtbox>();
                if (list?.Count > 0)
                {
                    (list[0] as BossHurtbox)?.OnPowerBlast(this);
                    doExplodeAfterMove = true;
                }
                list = CollideAll<BreakableBlock>();
                if (list?.Count > 0)
                {
                    (list[0] as BreakableBlock)?.OnPowerBlast(this);
                    doExplodeAfterMove = true;
                }
            }
            else
            {
                List<Entity> list = CollideAll<Player>();
                if (list?.Count > 0)
                {
                    (list[0] as Player)?.Die(Vector2.Zero, registerDeathInStats: false, evenIfInvincible: true);
                    doExplodeAfterMove = true;
                }
            }

            // Check solids
            if (!doExplodeAfterMove)
            {
                // The collider is swapped only for this one test and then restored, so every other
                // check keeps the circle.
                Collider = SolidsCollider;
                bool collidingWithSolid = CollideCheck<Solid>();
                Collider = NormalCollider;

                if (hasExitedSolids)
                {
                    if (collidingWithSolid)
                    {
                        doExplodeAfterMove = true;
                        // Wall hits skip the time slowdown, and hostile blasts that hit a wall
                        // also skip the shockwave.
                        fullVFXOnExplode = false;
                    }
                }
                else
                    hasExitedSolids = !collidingWithSolid;
            }

            // Blow up
            if (doExplodeAfterMove)
            {
                Exploding = true;
                Add(new Coroutine(KaboomRou(), true));
            }
        }

        private IEnumerator KaboomRou()
        {
            bool doSlowdown = fullVFXOnExplode && Friendly;
            // A friendly hit on a target gets the slowdown and the shockwave. A friendly blast
            // into a wall gets only the shockwave, and so does a hostile blast that kills the
            // player. A hostile blast into a wall gets neither and plays the alternate sound.
            bool doShockwave = fullVFXOnExplode || Friendly;
            bool doAltHitSound = !doShockwave;

            Exploding = true;
            Level level = SceneAs<Level>();
            if (doSlowdown) Engine.TimeRate = 0.1f;
            if (doShockwave) level.Add(new Shockwave(Position, Shockwave.Variant.Circular, false, 64, false));
            if (Friendly)
            {
                Engine.FreezeTimer = 0.05f;
                level.Flash(Color.HotPink * 0.3f, false);
                level.Shake();
            }
            if (DoPowerWaves)
            {
                level.Add(new PowerWave(Position, new Vector2(1,  1),  32, false));
                level.Add(new PowerWave(Position, new Vector2(1, -1),  32, false));
                level.Add(new PowerWave(Position, new Vector2(-1, 1),  32, false));
                level.Add(new PowerWave(Position, new Vector2(-1, -1), 32, false));
            }

            if (doAltHitSound)
                Audio.Play("event:/game/06_reflection/badeline_pull_cliffbreak", Position).setVolume(0.6f);
            else
                Audio.Play("event:/game/05_mirror_temple/eyewall_bounce", Position).setVolume(2f);

            float timeElapsed = 0f;
            // Ramps the time rate back up over one real second using RawDeltaTime, which the
            // slowdown does not scale; after 0.5 s it is 0.1 + 0.5 × 0.9 = 0.55. If the rate is
            // already 1 or more, the loop is skipped and the blast is removed at once.
            while (Engine.TimeRate < 1)
            {
                yield return null;
                timeElapsed += Engine.RawDeltaTime;
                Engine.TimeRate = Calc.ClampedMap(timeElapsed, 0f, 1f, 0.1f, 1f);
            }

            RemoveSelf();
        }
    }
}
