/*
 * Builds and plays scripted boss moves. Each static property assembles a fresh BossAnimation from
 * two things: per-part position keyframes for the head, hands, elbows and trunk, and timed events
 * that spawn shockwaves, emitters, grenades and arena blocks. The owner sets Sprite, then calls
 * Update once per frame, which advances CurrentTime and fires every event whose time was just
 * crossed. Part positions are read through GetPos, which eases between the keyframes on either
 * side of the current time. AddTransition rewinds the clock below zero so parts can blend from
 * given start positions into the first keyframes. Shared helpers append common beats through a ref
 * time cursor, and coroutines on the boss entity run the longer attack patterns.
 */
using Celeste.Mod.BonkersCave.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace Celeste.Mod.BonkersCave.Boss {
    internal class BossAnimation {
        /// <summary>
        /// Keyframe lists per body part. AddKF and GetPosAtTime index this dictionary by name, so
        /// only these six names work; any other throws KeyNotFoundException. GetPosAtTime scans a
        /// list front to back and stops at the first keyframe later than the requested time.
        /// Keyframes must therefore be appended in non-decreasing time per part, which the
        /// factories below do by only moving their time cursors forward.
        /// </summary>
        public Dictionary<string, List<AnimKeyframe>> keys = new Dictionary<string, List<AnimKeyframe>>() {
            { "head", new() },
            { "handL", new() },
            { "handR", new() },
            { "elbowL", new() },
            { "elbowR", new() },
            { "trunk", new() },
        };
        /// <summary>
        /// Timed callbacks in the order they were added, not sorted by time. Update walks the whole
        /// list every frame. If one long frame spans several event times, those events run in list
        /// order. For example, OpeningVolley_Stage1 adds its laser events at t − 1 after the events
        /// at t, so a frame spanning both would run the later-timed events first.
        /// </summary>
        public List<AnimEvent> Events = new();

        /// <summary>
        /// Starts just below zero so that on the first Update an event at time 0 satisfies before
        /// &lt; 0 &lt;= CurrentTime and fires. AddTransition pushes this further negative, so a
        /// blend plays before the time-0 events.
        /// </summary>
        public float CurrentTime { get; private set; } = -0.001f;
        /// <summary>
        /// Largest time ever passed to AddKF or AddEvent; Update reports the animation finished
        /// once CurrentTime reaches it. AddBigLaser schedules its close event 2.4 s after the open,
        /// so a laser placed near the end can push TotalTime past the last keyframe.
        /// </summary>
        public float TotalTime { get; private set; }
        /// <summary>
        /// Must be set by the owner before Update or GetPos run. Entity and Level are looked up
        /// through it on every access, every event lambda reaches the level through it, and Shuffle
        /// and the random helpers draw from Sprite.Random.
        /// </summary>
        public BossSprite Sprite { get; set; }
        public Entity Entity => Sprite.Entity;
        /// <summary>
        /// Resolved from the entity's current scene on each access. Events use it without a check,
        /// so the boss entity must be inside a Level whenever an event fires.
        /// </summary>
        public Level Level => Entity.Scene as Level;

        /// <summary>
        /// Per-part start poses written by AddTransition. Each entry has a negative Time, equal to
        /// minus the transition length, and no easer. The ease used while blending therefore comes
        /// from the part's first real keyframe.
        /// </summary>
        private Dictionary<string, AnimKeyframe> transitionKeys = new();
        private float transitionTime = 0f;
        /// <summary>
        /// Rumble loop started by RumbleForDuration. A later call replaces the reference, and
        /// Removed stops whichever instance the field holds when it runs.
        /// </summary>
        private EventInstance rumbleSound;

        #region List of Animations

        /// <summary>
        /// Every factory property builds a new instance on each get, and its event lambdas capture
        /// that instance. Two reads therefore give two independent timelines with separate clocks
        /// and separate captured state. Neutral holds one rest pose for 1 s through two identical
        /// keyframe sets, so GetPos returns the same positions for its whole length.
        /// </summary>
        public static BossAnimation Neutral {
            get {
                BossAnimation anim = new();

                // t is the time cursor. Each group of AddKF calls shares one time, and the amount
                // added to t before the next group sets how long the parts take to ease to it.
                float t = 0f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 88f), t, Ease.CubeInOut);
                t += 1f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 88f), t, Ease.CubeInOut);

                return anim;
            }
        }

        /// <summary>
        /// Timeline: at 0 the sprite animations are reset and the arena is cleared and refloored.
        /// The pose holds until 0.5 s, then over 0.3 s the body slumps and lands on an impact beat
        /// at 0.8 s. TotalTime is 0.8, so Update reports the animation finished on the same frame
        /// the impact event fires.
        /// </summary>
        public static BossAnimation Stunned {
            get {
                BossAnimation anim = new();

                float t = 0f;
                // Added before AddCleanUpArena's events at the same time 0, so on the first frame
                // the sprite reset runs before RemoveEverything.
                anim.AddEvent(t, () => {
                    anim.Sprite.ResetSpriteAnimations();
                });
                AddCleanUpArena(anim, t);
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-60f, 54f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(66f, 56f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100f), t, Ease.CubeInOut);
                // The two identical keyframe sets at 0 and 0.5 make the parts hold still for half
                // a second before the slump begins.
                t += 0.5f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-60f, 54f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(66f, 56f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100f), t, Ease.CubeInOut);
                // These keyframes use CubeIn, and the destination keyframe's easer governs each
                // leg. The 0.5 to 0.8 s fall therefore starts slowly and is fastest at the moment
                // of impact.
                t += 0.3f;
                anim.AddKF("head", new Vector2(6f, 76f), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-64f, 90f), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(64f, 100f), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-32f, 94f), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(32f, 88f), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(-26f, 118f), t, Ease.CubeIn);
                // Hand and mouth positions are read from the sprite when the event fires, so they
                // follow the pose the keyframes have reached at 0.8 s. Audio.Play returns the
                // started event instance, whose volume is then set to 2. ActivateCollidablePart
                // runs after the shockwaves are added, on this timeline's last event.
                anim.AddEvent(t, () => {
                    anim.Level.Shake(0.2f);
                    Audio.Play("event:/game/general/fallblock_impact").setVolume(2);
                    anim.Level.Add(new Shockwave(anim.Sprite.LeftHand, Shockwave.Variant.Circular, false, 48, true));
                    anim.Level.Add(new Shockwave(anim.Sprite.RightHand, Shockwave.Variant.Circular, false, 48, true));
                    anim.Level.Add(new Shockwave(anim.Sprite.MouthLaserOrigin, Shockwave.Variant.Circular, false, 48));
                    anim.Sprite.ActivateCollidablePart();
                });

                return anim;
            }
        }

        /// <summary>
        /// Timeline: the rumble starts at 0 and the parts hold a low pose until 1.0 s. They rise by
        /// 1.6 s. The right hand slams at 2.1 s and the left at 2.7 s, each with a shake and an
        /// impact sound. The body then rises in two steps to its final pose at 4.5 s, which is
        /// TotalTime.
        /// </summary>
        public static BossAnimation Enter {
            get {
                BossAnimation anim = new();

                // RumbleForDuration runs as a coroutine on the boss entity, not through Update, so
                // its waits follow the entity's updates rather than this timeline's clock. Here it
                // shakes for 0.8 s and plays sound for 2 s plus a 0.5 s fade.
                anim.AddEvent(0f, () => {
                    anim.Entity.Add(new Coroutine(anim.RumbleForDuration(0.8f, 2f)));
                });
                float t = 0f;
                anim.AddKF("head", new Vector2(-4, 176), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-86, 174), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(94, 152), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-58, 136), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(54, 136), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 230), t, Ease.CubeInOut);
                t += 1f;
                anim.AddKF("head", new Vector2(-4, 176), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-86, 174), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(94, 152), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-58, 136), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(54, 136), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 230), t, Ease.CubeInOut);
                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 136), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 150), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(70, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-58, 124), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(40, 106), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-4, 188), t, Ease.CubeInOut);
                // Only handR and elbowR get keyframes at this time. Parts without one keep easing
                // toward their next keyframe: the head, for example, goes from its 1.6 s pose
                // straight to 3.5 s. CubeIn makes the hand accelerate down onto the impact event
                // placed at the same time.
                t += 0.5f;
                anim.AddKF("handR", new Vector2(74, 92), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(34, 90), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    anim.Level.Shake(0.2f);
                    Audio.Play("event:/game/general/fallblock_impact");
                });
                // The left arm lifts over 0.1 s after the right-hand impact and slams at 2.7 s
                // with a different impact sound.
                t += 0.1f;
                anim.AddKF("handL", new Vector2(-90, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-36, 92), t, Ease.CubeInOut);

                t += 0.5f;
                anim.AddKF("handL", new Vector2(-92, 92), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-46, 82), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    anim.Level.Shake(0.2f);
                    Audio.Play("event:/game/00_prologue/fallblock_first_impact");
                });
                // From 2.7 s the body rises to its 3.5 s pose and then to 4.5 s. In the last step
                // both hands keep the same positions while the head, elbows and trunk move up.
                t += 0.8f;
                anim.AddKF("head", new Vector2(-4, 62), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 92), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(74, 92), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 66), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(50, 76), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 128), t, Ease.CubeInOut);
                t += 1f;
                anim.AddKF("head", new Vector2(-4, 18), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 92), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(74, 92), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-62, 52), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(50, 50), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-4, 100), t, Ease.CubeInOut);

                return anim;
            }
        }

        /// <summary>
        /// Timeline: a right-hand strike breaks floor_nearright at 0.3 s and a left-hand strike
        /// breaks floor_nearleft at 0.9 s. A two-handed slam sends a shockwave at 1.3 s, the far
        /// floor blocks are pulled in at 1.9 s and floor_mid is produced at 2.1 s. Two FastBlasts
        /// emitters start at 2.4 s and run through a 5.5 s hold. The far blocks break at 8.2 s. A
        /// laser opening at 7.2 s overlaps the floor respawn that begins at 8.2 s. TotalTime ends
        /// at 9.6 s, set by the laser's close event.
        /// </summary>
        public static BossAnimation OpeningVolley_Stage1 {
            get {
                BossAnimation anim = new();

                // Shorter rumble than Enter: 0.3 s of shake and 0.6 s of sound before the fade.
                anim.AddEvent(0f, () => {
                    anim.Entity.Add(new Coroutine(anim.RumbleForDuration(0.3f, 0.6f)));
                });
                float t = 0f;
                anim.AddKF("head", new Vector2(-16, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 52), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(78, -40), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-62f, 34), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(36, -14), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-4, 90), t, Ease.CubeInOut);
                t += 0.3f;
                anim.AddKF("handR", new Vector2(78, 90), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(42, 48), t, Ease.CubeIn);
                // Placed at the same time as the CubeIn hand keyframes, so the floor block breaks
                // on the frame the hand lands.
                anim.AddEvent(t, () => {
                    var block = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    block.Break(null, true, true, true, true);
                });

                t += 0.3f;
                anim.AddKF("head", new Vector2(6f, 14), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-80, -44), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-36, -4), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.3f;
                anim.AddKF("handL", new Vector2(-82, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-52, 50), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    var block = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    block.Break(null, true, true, true, true);
                });

                t += 0.25f;
                anim.AddKF("head", new Vector2(6f, 14), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 72), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(90, 72), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-52, 50), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(42, 48), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeIn);
                // Shockwave centre is 72 px below the entity position, read when the event fires.
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));
                });
                t += 0.2f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);

                t += 0.4f;

                anim.AddKF("head", new Vector2(0, 50), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-154, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-102, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(88, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);

                // The far floor blocks are pulled to points 44 px either side of the entity and 90
                // px below it, over 0.2 s. The move goes through BossBlockSlamRoutine, which waits
                // one frame before calling MoveTo, so it starts on the frame after the block is
                // fetched.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    lft.Add(new Coroutine(BossBlockSlamRoutine(lft, anim.Entity.Position + new Vector2(-44, 90), 0.2f)));
                    rgt.Add(new Coroutine(BossBlockSlamRoutine(rgt, anim.Entity.Position + new Vector2(44, 90), 0.2f)));
                });
                t += 0.2f;
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                // floor_mid is only fetched or created here; the returned block is not moved or
                // flagged. The event adds an impact sound and a 0.4 s shake.
                anim.AddEvent(t, () => {
                    var mid = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid", true);
                    Audio.Play("event:/game/general/fallblock_impact");
                    anim.Level.Shake(0.4f);
                });
                t += 0.3f;
                anim.AddKF("head", new Vector2(), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-104, -26), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(104, -26), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-50, 24), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(50, 24), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                // The emitters sit at (±104, −24) from the entity, two pixels from the (±104, −26)
                // hand keyframes reached at this time. Only the left one has a Delay (0.4 s), so
                // the two start out of step.
                anim.AddEvent(t, () => {
                    anim.Level.Add(new PowerEmitter(anim.Entity.Position + new Vector2(-104, -24), PowerEmitter.AttackPattern.FastBlasts, 0.5f) {
                        Delay = 0.4f,
                    });
                    anim.Level.Add(new PowerEmitter(anim.Entity.Position + new Vector2(104, -24), PowerEmitter.AttackPattern.FastBlasts, 0.5f));
                });
                // A 5.5 s hold with identical keyframes keeps the pose still while the emitters
                // run.
                t += 5.5f;
                anim.AddKF("head", new Vector2(), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-104, -26), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(104, -26), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-50, 24), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(50, 24), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-42, 96), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(42, 96), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-56, 48), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 48), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                // The null-conditional calls skip Break for either block if FindAndCreate returns
                // null.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    lft?.Break(null, true, true, false, true);
                    rgt?.Break(null, true, true, false, true);
                });
                // allowance is a copy holding t − 1 = 7.2 s, and it is passed by ref so
                // AddBigLaser advances only the copy. The mouth opens 1 s before the 8.2 s beat
                // and closes at 9.6 s, while t stays at 8.2 s for the following keyframes and
                // AddRespawnFloor.
                float allowance = t - 1;
                AddBigLaser(anim, ref allowance);

                // These repeat the 8.2 s positions. Before 8.2 s the earlier CubeIn set is the
                // target. After 8.2 s GetPosAtTime takes this later set as the starting point, and
                // the parts ease toward the respawn pose.
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-42, 96), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(42, 96), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 48), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 48), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                // AddRespawnFloor places its poses at 8.8 s and 9.1 s and leaves t at 9.3 s, the
                // time of its last event.
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }


        /// <summary>
        /// Timeline: the arms spread by 0.6 s and a slam sends a shockwave at 0.75 s. Two broken
        /// mid pieces are produced at 0.77 s, rise beside the raised hands from 1.07 s, and slam
        /// across into the near floor positions at 1.57 s. The far blocks are pulled in at 2.42 s
        /// and a grenade volley starts at 2.92 s. A laser fires from 5.62 s, and the floor respawns
        /// from 8.12 s, ending at TotalTime 9.22 s.
        /// </summary>
        public static BossAnimation OpeningVolley_Stage2 {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));
                });

                // 0.02 s after the shockwave the two broken halves are only fetched or created.
                // Later events fetch them again by the same tags and act on whatever FindAndCreate
                // returns.
                t += 0.02f;
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);
                });
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 112), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 112), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 56), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 56), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);

                // The block tagged floor_mid_broken_right goes to +88 and the _left block to −88
                // from the entity, both 24 px up, smoothly over 0.5 s. The hand keyframes reach
                // (±88, −24) at 1.57 s, the same offsets, when the move ends.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);

                    lft.MoveTo(anim.Entity.Position + new Vector2(88, -24), 0.5f, BossBlock.MoveType.Smooth);
                    rgt.MoveTo(anim.Entity.Position + new Vector2(-88, -24), 0.5f, BossBlock.MoveType.Smooth);
                });

                t += 0.5f;
                anim.AddKF("head", new Vector2(0, -24), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-88, -24), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(88, -24), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-46, 0), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(46, 0), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);

                // Each raised half slams over 0.35 s to the centre of the near floor block on its
                // own side; the +88 piece goes to floor_nearright's centre. The near blocks are
                // fetched here only to read Center. The break flags are set right after MoveTo,
                // inside the same callback.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);
                    var lft2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    var rgt2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    lft.MoveTo(rgt2.Center, 0.35f, BossBlock.MoveType.Slam);
                    rgt.MoveTo(lft2.Center, 0.35f, BossBlock.MoveType.Slam);
                    lft.BreakOthersOnCollide = true;
                    rgt.BreakOthersOnCollide = true;
                    lft.BreakOnFinishedMoving = true;
                    rgt.BreakOnFinishedMoving = true;
                });
                t += 0.3f;
                anim.AddKF("handL", new Vector2(-114, 40), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(114, 40), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-56, 42), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(46, 42), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                t += 0.15f;
                // Only the head gets a keyframe here, so it moves on its own between the 1.87 s
                // and 2.42 s arm poses.
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                t += 0.4f;
                anim.AddKF("head", new Vector2(0, 50), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-154, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-102, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(88, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);

                // Same deferred far-block pull as in Stage 1, but to 120 px below the entity
                // instead of 90.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    lft.Add(new Coroutine(BossBlockSlamRoutine(lft, anim.Entity.Position + new Vector2(-44, 120), 0.2f)));
                    rgt.Add(new Coroutine(BossBlockSlamRoutine(rgt, anim.Entity.Position + new Vector2(44, 120), 0.2f)));
                });
                t += 0.5f;
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 128), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 128), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 72), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 72), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                // Ten grenades 0.15 s apart, so the volley takes 1.5 s. Their targets are spread
                // evenly over 240 px centred on the boss's X at this moment; the range is computed
                // once here and passed by value.
                anim.AddEvent(t, () => {
                    anim.Entity.Add(new Coroutine(GrenadesThrowRoutine(anim, 0.15f, 10, anim.Entity.Position.X - 120, anim.Entity.Position.X + 120)));
                });
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-84, 42), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(84, 42), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-48, 36), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(48, 36), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                // A 1.2 s gap with no keyframes follows 4.42 s, so the parts hold that pose until
                // the laser opens at 5.62 s.
                t += 1.2f;

                AddBigLaser(anim, ref t);
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }

        /// <summary>
        /// Follows Stage 2's moves up to 3.22 s, adding rubble that falls for 8 s from 0.75 s and a
        /// denser grenade volley. Three back-to-back lasers run from 3.22 to 10.72 s. A slam at
        /// 10.87 s raises the floor from below at once, ten Shockwave_Down emitters start at 11.77
        /// s, and a second floor_mid rise at 13.97 s ends the timeline.
        /// </summary>
        public static BossAnimation OpeningVolley_Stage3 {
            get {
                BossAnimation anim = new();

                /* This is a remix of Stage 1 and 2! */
                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));
                    // RubbleFallRoutine starts its own rumble for the full 8 s and drops a rubble
                    // block about every 0.4 s, roughly 20 in all. Rubble keeps falling until about
                    // 8.75 s, through the grenades and lasers.
                    anim.Entity.Add(new Coroutine(RubbleFallRoutine(anim, duration: 8f, timeBetweenBlocks: 0.4f)));
                });

                t += 0.02f;
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);
                });
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 112), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 112), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 56), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 56), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);

                    lft.MoveTo(anim.Entity.Position + new Vector2(88, -24), 0.5f, BossBlock.MoveType.Smooth);
                    rgt.MoveTo(anim.Entity.Position + new Vector2(-88, -24), 0.5f, BossBlock.MoveType.Smooth);
                });

                t += 0.5f;
                anim.AddKF("head", new Vector2(0, -24), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-88, -24), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(88, -24), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-46, 0), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(46, 0), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_right", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_mid_broken_left", true);
                    var lft2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    var rgt2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    lft.MoveTo(rgt2.Center, 0.35f, BossBlock.MoveType.Slam);
                    rgt.MoveTo(lft2.Center, 0.35f, BossBlock.MoveType.Slam);
                    lft.BreakOthersOnCollide = true;
                    rgt.BreakOthersOnCollide = true;
                    lft.BreakOnFinishedMoving = true;
                    rgt.BreakOnFinishedMoving = true;
                });
                t += 0.3f;
                anim.AddKF("handL", new Vector2(-114, 40), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(114, 40), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-56, 42), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(46, 42), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                t += 0.4f;
                anim.AddKF("head", new Vector2(0, 50), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-154, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-102, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(88, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    lft.Add(new Coroutine(BossBlockSlamRoutine(lft, anim.Entity.Position + new Vector2(-44, 120), 0.2f)));
                    rgt.Add(new Coroutine(BossBlockSlamRoutine(rgt, anim.Entity.Position + new Vector2(44, 120), 0.2f)));
                });
                t += 0.5f;
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 128), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 128), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 72), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 72), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                // 18 grenades 0.13 s apart take about 2.3 s. Their targets span the same 240 px,
                // so they are 240/17 ≈ 14.1 px apart.
                anim.AddEvent(t, () => {
                    /* Rapid grenade throws */
                    anim.Entity.Add(new Coroutine(GrenadesThrowRoutine(anim, 0.13f, 18, anim.Entity.Position.X - 120, anim.Entity.Position.X + 120)));
                });
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-84, 42), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(84, 42), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-48, 36), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(48, 36), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                // Each call opens the mouth at the cursor, closes it 2.4 s later and advances the
                // cursor by 2.5 s. The three beams therefore run 3.22–5.62, 5.72–8.12 and
                // 8.22–10.62 s. No keyframes fall in this span, so the body holds its 3.22 s pose
                // throughout.
                AddBigLaser(anim, ref t);
                AddBigLaser(anim, ref t);
                AddBigLaser(anim, ref t);

                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));
                });

                // AddRespawnFloorImmediate takes t by value. The floor rises at 10.87 s, the
                // moment of this slam, and the cursor does not move.
                AddRespawnFloorImmediate(anim, t);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-68, -36), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(68, -36), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-44, 8), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(44, 8), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);

                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 28), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 28), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-66, 32), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(66, 32), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);
                // Ten emitters at the markers named in the array, each started 0.2 s after the
                // previous, so the last starts 1.8 s after the first. The labels alternate between
                // the two ends of 1–6, work toward the middle, then go back out.
                anim.AddEvent(t, () => {
                    string[] coords = { "1", "6", "2", "5", "3", "4", "5", "2", "6", "1" };
                    int idx = 0;
                    foreach (var coord in coords) {
                        anim.Level.Add(new PowerEmitter(PlacementMarker.Get(anim.Level, coord, default), PowerEmitter.AttackPattern.Shockwave_Down, 0.25f) {
                            Delay = idx * 0.2f,
                        });
                        idx++;
                    }
                });
                // 2.2 s after the emitter volley begins, which is after the last emitter's 1.8 s
                // delay, floor_mid is pulled up from below the level once more.
                t += 2.2f;
                anim.AddEvent(t, () => {
                    // The floor_mid raised here has no BreakOthersOnCollide, the same as in
                    // AddRespawnFloorImmediate.
                    var block = PullBlockFromFloor(anim.Level, "floor_mid", 0.4f, false);
                });
                return anim;
            }
        }

        /// <summary>
        /// Timeline: a slam at 0.75 s sends a shockwave and starts two FastBloops emitters plus 5 s
        /// of rubble at 0.2 s intervals. At 1.75 s a crystal block and its partner drop. A laser
        /// runs from 4.05 s to 6.45 s, and after a 4 s wait the arena is cleaned at 10.55 s, with
        /// the floor rising 0.017 s later at TotalTime.
        /// </summary>
        public static BossAnimation CrystalPowerAttack {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));

                    // Two emitters at markers 2 and 5, started 0.1 s apart.
                    string[] coords = { "2", "5" };
                    int idx = 0;
                    foreach (var coord in coords) {
                        anim.Level.Add(new PowerEmitter(PlacementMarker.Get(anim.Level, coord, default), PowerEmitter.AttackPattern.FastBloops, 0.5f) {
                            Delay = idx * 0.1f,
                        });
                        idx++;
                    }
                });
                // A separate event at the same time as the one above; it was added later, so it
                // runs right after it in the same frame.
                anim.AddEvent(t, () => {
                    anim.Entity.Add(new Coroutine(RubbleFallRoutine(anim, 5f, 0.2f)));
                });

                /* Spawn the crystal block on the side away from the player, with the crystal on top of it */
                t += 1;
                // right is true when the player's X is below the boss's X. With no Player tracked,
                // the X falls back to 0, so the right side is chosen whenever the boss's X is
                // positive.
                anim.AddEvent(t, () => {
                    Entity player = anim.Level.Tracker.GetEntity<Player>();
                    bool right = (player?.Position ?? default).X < anim.Entity.Position.X;
                    string side = right ? "right" : "left";
                    var blk = BossBlockSpawner.FindAndCreate(anim.Level, "crystalblock_" + side, true);
                    // The crystal block falls 212 px over 0.5 s and is not given any break flag of
                    // its own, only BreakOthersOnCollide.
                    blk.MoveTo(blk.Position + new Vector2(0f, 212f), 0.5f, BossBlock.MoveType.Slam);
                    blk.BreakOthersOnCollide = true;
                    // The crystal's position is read from blk.TopRight when the event runs,
                    // immediately after MoveTo is issued. It sits 24 px in from the right edge and
                    // 16 px above the top, pointing up.
                    var cry = new PowerCrystal(blk.TopRight + new Vector2(-24f, -16f), Spikes.Directions.Up);
                    anim.Level.Add(cry);

                    /* Spawn the other block and do the mid-destroy block */
                    string otherBlockSide = right ? "left" : "right";
                    // The block on the other side falls 236 px over 1.5 s, three times as long as
                    // the crystal block, with BreakOnImpact and BreakOnFinishedMoving set. When it
                    // breaks, its OnBreak handler drops the matching midbreak block with the same
                    // move and flags, so that side receives two falling blocks in sequence.
                    var blk2 = BossBlockSpawner.FindAndCreate(anim.Level, "crystalblock_" + otherBlockSide, true);
                    blk2.MoveTo(blk2.Position + new Vector2(0f, 236f), 1.5f, BossBlock.MoveType.Slam);
                    blk2.BreakOthersOnCollide = true;
                    blk2.BreakOnImpact = true;
                    blk2.BreakOnFinishedMoving = true;
                    blk2.OnBreak += (BossBlock b) => {
                        var blk3 = BossBlockSpawner.FindAndCreate(anim.Level, "crystalblock_midbreak_" + otherBlockSide, true);
                        blk3.MoveTo(blk3.Position + new Vector2(0f, 236f), 1.5f, BossBlock.MoveType.Slam);
                        blk3.BreakOthersOnCollide = true;
                        blk3.BreakOnImpact = true;
                        blk3.BreakOnFinishedMoving = true;
                    };
                });
                t += 0.5f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);

                // A 1.5 s stretch from the held 2.25 s pose up to a raised pose, then 0.3 s of
                // CubeIn down into the laser beat.
                t += 1.5f;
                anim.AddKF("head", new Vector2(0, -10), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-128, 10), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(128, 10), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 22), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 22), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100), t, Ease.CubeInOut);

                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 40), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-92, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(92, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-64, 54), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(64, 54), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 118), t, Ease.CubeIn);

                // t is 4.05 s here. The laser closes at 6.45 s and leaves t at 6.55 s, and the
                // following 4 s wait puts the cleanup at 10.55 s.
                AddBigLaser(anim, ref t);

                t += 4f;
                AddCleanUpArena(anim, t);
                return anim;
            }
        }

        /// <summary>
        /// Timeline: at 0.75 s a slam sends a shockwave, lifts the near floor blocks up and
        /// outward, slides the far ones 104 px inward and starts four SlowBloops emitters. At 1.35
        /// s the near blocks slam outward. Lasers run from 3.85 to 6.35 s and from 7.85 to 10.35 s.
        /// At 10.35 s both near blocks slam back toward the middle, and the floor respawns from
        /// 11.15 s, ending at 12.25 s.
        /// </summary>
        public static BossAnimation OrbAttack_Easy {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));

                    // The near blocks rise 64 px and move 52 px outward, while the far blocks
                    // slide 104 px toward the centre and 8 px down, all smoothly over 0.5 s. The
                    // variable names do not match the tags they hold.
                    var mid = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    mid.MoveTo(mid.Position + new Vector2(-52, -64), 0.5f, BossBlock.MoveType.Smooth);
                    var mid2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    mid2.MoveTo(mid2.Position + new Vector2(52, -64), 0.5f, BossBlock.MoveType.Smooth);
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    lft.MoveTo(lft.Position + new Vector2(104, 8), 0.5f, BossBlock.MoveType.Smooth);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    rgt.MoveTo(rgt.Position + new Vector2(-104, 8), 0.5f, BossBlock.MoveType.Smooth);

                    // Four emitters at markers 1, 2, 5 and 6, started 0.2 s apart.
                    string[] coords = { "1", "2", "5", "6" };
                    int idx = 0;
                    foreach (var coord in coords) {
                        anim.Level.Add(new PowerEmitter(PlacementMarker.Get(anim.Level, coord, default), PowerEmitter.AttackPattern.SlowBloops, 0.5f) {
                            Delay = idx * 0.2f,
                        });
                        idx++;
                    }
                });

                t += 0.6f;

                // Fires 0.6 s after the lift, when the 0.5 s smooth moves have had time to end.
                // Each near block is then slammed outward along X.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    // SlamDirection probes in steps of this vector: one pixel here, so each block
                    // stops at most 100 px out, and 8 px in the later slams.
                    lft.SlamDirection(-Vector2.UnitX, 0.5f, 100);
                    rgt.SlamDirection(Vector2.UnitX, 0.5f, 100);
                });

                t += 2.5f;

                anim.AddKF("head", new Vector2(0, 24), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-104, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(104, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 108), t, Ease.CubeInOut);
                AddBigLaser(anim, ref t);

                t += 1.5f;
                anim.AddKF("head", new Vector2(0, 10), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-72, 80), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(72, 80), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-48, 40), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(48, 40), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 108), t, Ease.CubeInOut);
                AddBigLaser(anim, ref t);
                // Placed at the cursor left by the second laser (10.35 s). The near blocks slam
                // back toward the centre in 8 px probe steps with CollideOtherBossPieces,
                // BreakOnImpact and BreakOnFinishedMoving all set.
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    lft.SlamDirection(Vector2.UnitX * 8f, 0.7f, 100);
                    lft.CollideOtherBossPieces = true;
                    lft.BreakOnImpact = true;
                    lft.BreakOnFinishedMoving = true;
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    rgt.SlamDirection(-Vector2.UnitX * 8f, 0.7f, 100);
                    rgt.CollideOtherBossPieces = true;
                    rgt.BreakOnImpact = true;
                    rgt.BreakOnFinishedMoving = true;
                });
                t += 0.8f;
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }

        /// <summary>
        /// Harder variant of OrbAttack_Easy. The near blocks rise 56 px and move 64 px outward, six
        /// Bloops emitters start 0.1 s apart, and the near blocks return one at a time: the left at
        /// 10.35 s and the right at 11.15 s. The floor then respawns from 11.95 s, ending at 13.05
        /// s.
        /// </summary>
        public static BossAnimation OrbAttack_Hard {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));

                    var mid = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    mid.MoveTo(mid.Position + new Vector2(-64, -56), 0.5f, BossBlock.MoveType.Smooth);
                    var mid2 = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    mid2.MoveTo(mid2.Position + new Vector2(64, -56), 0.5f, BossBlock.MoveType.Smooth);
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    lft.MoveTo(lft.Position + new Vector2(104, 8), 0.5f, BossBlock.MoveType.Smooth);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    rgt.MoveTo(rgt.Position + new Vector2(-104, 8), 0.5f, BossBlock.MoveType.Smooth);

                    // All six markers, 0.1 s apart, so the last emitter starts 0.5 s after the
                    // first.
                    string[] coords = { "1", "2", "3", "4", "5", "6" };
                    int idx = 0;
                    foreach (var coord in coords) {
                        anim.Level.Add(new PowerEmitter(PlacementMarker.Get(anim.Level, coord, default), PowerEmitter.AttackPattern.Bloops, 0.5f) {
                            Delay = idx * 0.1f,
                        });
                        idx++;
                    }
                });

                t += 0.6f;

                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    lft.SlamDirection(-Vector2.UnitX, 0.5f, 100);
                    rgt.SlamDirection(Vector2.UnitX, 0.5f, 100);
                });

                t += 2.5f;

                anim.AddKF("head", new Vector2(0, 24), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-104, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(104, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 108), t, Ease.CubeInOut);
                AddBigLaser(anim, ref t);

                t += 1.5f;
                anim.AddKF("head", new Vector2(0, 10), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-72, 80), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(72, 80), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-48, 40), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(48, 40), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 108), t, Ease.CubeInOut);
                AddBigLaser(anim, ref t);
                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    // Only BreakOnImpact is set on the returning block here. The Easy version also
                    // sets CollideOtherBossPieces and BreakOnFinishedMoving.
                    lft.SlamDirection(Vector2.UnitX * 8f, 0.7f, 100);
                    lft.BreakOnImpact = true;
                });

                t += 0.8f;
                // The right block returns 0.8 s after the left, instead of at the same moment.
                anim.AddEvent(t, () => {
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    rgt.SlamDirection(-Vector2.UnitX * 8f, 0.7f, 100);
                    rgt.BreakOnImpact = true;
                });

                t += 0.8f;
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }

        /// <summary>
        /// Timeline: at 0.2 s WallsRoutine starts 18 wall pairs, one every 0.9 s, about 16.2 s in
        /// all. Meanwhile the body makes three passes to X offsets −120, 120 and 0, each taking 5.9
        /// s and ending with two lasers. It returns to centre at 18.9 s, slams at 19.3 s to break
        /// every BossBlock, and the floor rises at 19.33 s.
        /// </summary>
        public static BossAnimation WallsAttack {
            get {
                BossAnimation anim = new();

                float t = 0f;
                // The X offset the pose is centred on. It is read while the keyframes are being
                // built, not inside any lambda, so each keyframe gets the value current at that
                // point of the loop.
                float prevCenterX = 0f;
                anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);
                t += 0.2f;
                anim.AddKF("head", new Vector2(0, -16f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 32f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 32f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 16f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 16f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);
                // The wall coroutine runs on the boss entity, independent of this timeline's
                // clock, so its timing does not follow the laser and pose beats.
                anim.AddEvent(t, () => {
                    anim.Entity.Add(new Coroutine(WallsRoutine(anim, 18, 0.4f)));
                });

                // Each pass sinks the body at the old X (head at y 148, trunk at 200), slides it
                // to the new X while sunk, rises to the rest pose there, then fires two lasers
                // lasting 5 s. On the second pass, for example, the body sinks at −120 and slides
                // to 120. The part offsets keep their spacing around the centre, with the hands
                // ±96 apart while sunk and ±120 apart while raised.
                foreach (var toX in new float[] { -120f, 120f, 0f }) {
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 200f), t, Ease.CubeInOut);
                    prevCenterX = toX;
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 200f), t, Ease.CubeInOut);
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 0f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 96f), t, Ease.CubeInOut);
                    // Two lasers back to back advance t by 5 s. The keyframes that follow repeat
                    // the raised pose at the new time, so the body holds still throughout.
                    AddBigLaser(anim, ref t);
                    AddBigLaser(anim, ref t);
                    anim.AddKF("head", new Vector2(prevCenterX, 0f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 96f), t, Ease.CubeInOut);
                }

                // After the last pass the centre is already 0, so this 1 s step only restores the
                // rest pose.
                t += 1f;
                anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                /* Ending coda */
                t += 0.25f;
                anim.AddKF("head", new Vector2(6f, 14f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 72f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(90, 72f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-52, 50f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(42, 48f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeIn);
                // Every BossBlock the tracker returns is broken. GetEntities yields them typed as
                // Entity, which is why the cast is needed.
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 40f));
                    foreach (var blk in anim.Level.Tracker.GetEntities<BossBlock>()) {
                        (blk as BossBlock).Break(null, false, true, false, true);
                    }
                });
                t += 0.03f;
                // 0.03 s after the break, so at a normal frame step the floor rises on a later
                // frame than the one on which the blocks were broken.
                AddRespawnFloorImmediate(anim, t);

                return anim;
            }
        }


        /// <summary>
        /// Timeline: a slam at 0.75 s starts six GrenadeBurst emitters 0.8 s apart, two lasers run
        /// from 0.75 s to 5.75 s, and after 1 s more the floor respawns from 6.75 s, ending at 7.85
        /// s.
        /// </summary>
        public static BossAnimation GrenadeBurstsAttack {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.6f;
                anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-136, 60), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 60), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-26, 76), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(26, 76), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-56, 46), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(56, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 110), t, Ease.CubeInOut);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));

                    string[] coords = { "1", "6", "2", "5", "3", "4" };
                    int idx = 0;
                    foreach (var coord in coords) {
                        // Delay is idx × 0.8 s, since 800/1000 = 0.8. Markers 1, 6, 2, 5, 3 and 4
                        // start at 0, 0.8, 1.6, 2.4, 3.2 and 4.0 s after the slam.
                        anim.Level.Add(new PowerEmitter(PlacementMarker.Get(anim.Level, coord, default), PowerEmitter.AttackPattern.GrenadeBurst, 0.5f) {
                            Delay = idx * 800f/1000f,
                        });
                        idx++;
                    }
                });

                // The lasers start at the slam time 0.75 s, so the first beam opens while the
                // emitters begin.
                AddBigLaser(anim, ref t);
                AddBigLaser(anim, ref t);

                t += 1f;
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }

        /// <summary>
        /// Uses the same sink, slide and rise passes as WallsAttack at X offsets −120, 120 and 0,
        /// without walls. After each rise a row of falling grenades drops, one laser fires, and a
        /// second row drops when the laser's 2.5 s are up. Each pass takes 3.7 s, the body returns
        /// to centre at 12.8 s, and the closing slam at 13.2 s breaks every BossBlock before the
        /// floor rises at 13.23 s.
        /// </summary>
        public static BossAnimation GrenadeFallsAttack {
            get {
                BossAnimation anim = new();

                float t = 0f;
                float prevCenterX = 0f;
                anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);
                t += 0.2f;
                anim.AddKF("head", new Vector2(0, -16f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 32f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 32f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 16f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 16f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                foreach (var toX in new float[] { -120f, 120f, 0f }) {
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 200f), t, Ease.CubeInOut);
                    prevCenterX = toX;
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 200f), t, Ease.CubeInOut);
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 0f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 96f), t, Ease.CubeInOut);

                    // The row is built when the event fires, so its gap follows where the player
                    // is at that moment.
                    anim.AddEvent(t, () => {
                        MakeFallingGrenadeRow(anim);
                    });
                    // AddBigLaser moves t on by 2.5 s, so the next event, and the second grenade
                    // row, land at the end of the laser. That row is built from the player's newer
                    // position.
                    AddBigLaser(anim, ref t);
                    anim.AddEvent(t, () => {
                        MakeFallingGrenadeRow(anim);
                    });
                    t += 0.3f;
                    anim.AddKF("head", new Vector2(prevCenterX, 0f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(prevCenterX - 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(prevCenterX + 120, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(prevCenterX - 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(prevCenterX + 72, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(prevCenterX, 96f), t, Ease.CubeInOut);
                }

                t += 1.5f;
                anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                /* Ending coda */
                t += 0.25f;
                anim.AddKF("head", new Vector2(6f, 14f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 72f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(90, 72f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-52, 50f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(42, 48f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 40f));
                    foreach (var blk in anim.Level.Tracker.GetEntities<BossBlock>()) {
                        (blk as BossBlock).Break(null, false, true, false, true);
                    }
                });
                t += 0.03f;
                AddRespawnFloorImmediate(anim, t);

                return anim;
            }
        }

        /// <summary>
        /// Five rounds of 3.55 s each. In every round the boss sinks, its entity X jumps to the
        /// floor column nearest the player, it rises, slams with a small shockwave 80 px below
        /// itself and fires a laser. Up to three chosen columns are held in a queue; choosing a
        /// fourth pulls the oldest back up from below. After the rounds the boss sinks, its X is
        /// restored at 17.95 s, it rises, and the floor respawns from the ceiling, ending at 20.45
        /// s.
        /// </summary>
        public static BossAnimation FloorBreakAttack {
            get {
                BossAnimation anim = new();
                float t = 0f;
                // The queue and orig_x_pos are locals captured by the event lambdas, so they live
                // as long as this instance. A second read of FloorBreakAttack gets its own copies.
                Queue<string> restorePlatformQueue = new();
                // Most columns held in the queue before the oldest one is pulled back up.
                const int maxHeld = 3;
                float orig_x_pos = 0f;
                // Records the boss's X at time 0, when the animation starts playing rather than
                // when it is built. The event near the end writes it back.
                anim.AddEvent(t, () => {
                    orig_x_pos = anim.Entity.Position.X;
                });
                for (int i = 0; i < 5; i++) {
                    t += 0.2f;
                    anim.AddKF("head", new Vector2(0, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(-96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(-72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(0, 200f), t, Ease.CubeInOut);

                    t += 0.1f;
                    anim.AddEvent(t, () => {
                        // Fires at 0.3, 3.85, 7.4, 10.95 and 14.5 s. The queue reaches three
                        // entries in round 3, so rounds 4 and 5 each restore the oldest entry, the
                        // columns from rounds 1 and 2, and the last three are not restored by this
                        // loop. A column chosen twice is queued twice and is pulled up once per
                        // entry.
                        string tagBreak = GetFloorBlockNearestPlayerX(anim.Level, out float newAnimX);
                        if (restorePlatformQueue.Count >= maxHeld) {
                            string oldestTag = restorePlatformQueue.Dequeue();
                            // usePreExisting is false here, and BreakOthersOnCollide is set on the
                            // result, as AddRespawnFloor does for all five floor blocks.
                            var blk = PullBlockFromFloor(anim.Level, oldestTag, 0.3f, usePreExisting: false);
                            blk.BreakOthersOnCollide = true;
                        }
                        restorePlatformQueue.Enqueue(tagBreak);
                        // Position.X is assigned directly, with no easing, while the pose is at
                        // its sunk keyframe with the head at y 148.
                        anim.Entity.Position.X = newAnimX;
                    });
                    anim.AddKF("head", new Vector2(0, 148f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(-96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(96, 160f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(-72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(72, 148f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(0, 200f), t, Ease.CubeInOut);

                    t += 0.3f;
                    anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                    t += 0.3f;
                    anim.AddKF("head", new Vector2(6f, 14), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(-90, 72f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(90, 72f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(-52, 50f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(42, 48f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                    t += 0.15f;
                    anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeIn);
                    anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                    anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                    anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                    anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                    anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeIn);
                    anim.AddEvent(t, () => {
                        // The shockwave is placed relative to the entity's X, which this round's
                        // earlier event moved to the chosen column.
                        anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 80f), Shockwave.Variant.Circular, true, 32f));
                    });
                    AddBigLaser(anim, ref t);
                    anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
                    anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                    anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                    anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                    anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                    anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);
                }

                t += 0.2f;
                anim.AddKF("head", new Vector2(0, 148f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-96, 160f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(96, 160f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72, 148f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72, 148f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 200f), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    // Restores the X recorded at time 0 while the pose is sunk, before the final
                    // rise.
                    anim.Entity.Position.X = orig_x_pos;
                });

                t += 0.1f;
                anim.AddKF("head", new Vector2(0, 148f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-96, 160f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(96, 160f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72, 148f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72, 148f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 200f), t, Ease.CubeInOut);
                t += 0.3f;
                anim.AddKF("head", new Vector2(0, 0f), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(120f, 48f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(72f, 24f), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96f), t, Ease.CubeInOut);

                t++;
                AddRespawnFloor(anim, ref t);

                return anim;
            }
        }
        /// <summary>
        /// Maps the player's X to the nearest of five floor columns spaced 80 px (10 units of 8)
        /// apart around the level's horizontal centre. Returns that column's tag and, through xPos,
        /// its X.
        /// </summary>
        private static string GetFloorBlockNearestPlayerX(Level level, out float xPos) {
            var player = level.Tracker.GetEntity<Player>();
            // A missing or dead player yields floor_mid at the level centre. The caller writes
            // xPos straight into the boss's X.
            if (player?.Dead ?? true) {
                xPos = level.Bounds.Center.X;
                return "floor_mid";
            }
            float centerX = level.Bounds.Center.X;
            // Keys are absolute X positions at the centre −160, −80, 0, +80 and +160. For example,
            // with the centre at 160 and the player at 270, the nearest columns are 240 and 320 at
            // distances 30 and 50, so floor_nearright with xPos 240 is returned.
            var hrz = new Dictionary<float, string>() {
                { centerX + (-20 * 8), "floor_farleft" },
                { centerX + (-10 * 8), "floor_nearleft" },
                { centerX + (0 * 8), "floor_mid" },
                { centerX + (10 * 8), "floor_nearright" },
                { centerX + (20 * 8), "floor_farright" },
            };
            // The defaults are replaced on the first iteration, since any real distance is below
            // float.MaxValue.
            float minDist = float.MaxValue;
            string minTag = "floor_mid";
            xPos = centerX;
            foreach (var kvp in hrz) {
                float dist = Math.Abs(player.Position.X - kvp.Key);
                // Strict < keeps the first of two equally near columns in enumeration order, so a
                // player exactly midway between two centres gets the one enumerated first.
                if (dist < minDist) {
                    minDist = dist;
                    minTag = kvp.Value;
                    xPos = kvp.Key;
                }
            }
            return minTag;
        }

        /// <summary>
        /// Opens like OpeningVolley_Stage1: two single-hand strikes break the near floor, then a
        /// two-handed slam. The far blocks are pulled to 84 px either side, and at 2.5 s floor_mid
        /// rises from below to 104 px under the boss. Twelve 0.8 s hand strikes follow, each with a
        /// small shockwave and two horizontal PowerWaves, then a laser from 12.5 s and a floor
        /// respawn ending at 16.1 s.
        /// </summary>
        public static BossAnimation ShockwavesAttack {
            get {
                BossAnimation anim = new();
                float t = 0f;

                anim.AddEvent(t, () => {
                    anim.Entity.Add(new Coroutine(anim.RumbleForDuration(0.3f, 0.6f)));
                });
                anim.AddKF("head", new Vector2(-16, 0), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 52), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(78, -40), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-62f, 34), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(36, -14), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-4, 90), t, Ease.CubeInOut);
                t += 0.3f;
                anim.AddKF("handR", new Vector2(78, 90), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(42, 48), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    var block = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearright", true);
                    block.Break(null, true, true, true, true);
                });

                t += 0.3f;
                anim.AddKF("head", new Vector2(6f, 14), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-80, -44), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-36, -4), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.3f;
                anim.AddKF("handL", new Vector2(-82, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-52, 50), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    var block = BossBlockSpawner.FindAndCreate(anim.Level, "floor_nearleft", true);
                    block.Break(null, true, true, true, true);
                });

                t += 0.25f;
                anim.AddKF("head", new Vector2(6f, 14), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-90, 72), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(90, 72), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-52, 50), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(42, 48), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

                t += 0.15f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    anim.Level.Add(new Shockwave(anim.Entity.Position + new Vector2(0f, 72f), Shockwave.Variant.Circular, true, 64f));
                });
                t += 0.2f;
                anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);

                t += 0.4f;

                anim.AddKF("head", new Vector2(0, 50), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-154, 90), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(136, 90), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-102, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(88, 46), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 120), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    var lft = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farleft", true);
                    var rgt = BossBlockSpawner.FindAndCreate(anim.Level, "floor_farright", true);
                    // Targets are (±84, 120) from the entity, wider and lower than Stage 1's (±44,
                    // 90).
                    lft.Add(new Coroutine(BossBlockSlamRoutine(lft, anim.Entity.Position + new Vector2(-84, 120), 0.2f)));
                    rgt.Add(new Coroutine(BossBlockSlamRoutine(rgt, anim.Entity.Position + new Vector2(84, 120), 0.2f)));
                });
                t += 0.2f;
                anim.AddKF("handL", new Vector2(-28, 90), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(28, 90), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-40, 50), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(40, 50), t, Ease.CubeIn);
                t += 0.4f;
                anim.AddKF("head", new Vector2(0, 32), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-108, 40), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(28, 128), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-54, 56), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(20, 72), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-16, 104), t, Ease.CubeInOut);

                anim.AddEvent(t, () => {
                    // The mid block rises from below the level to 104 px under the entity over 0.3
                    // s; targetPos overrides its placed position. The trunk keyframe at this time
                    // is also at y 104.
                    var mid = PullBlockFromFloor(anim.Level, "floor_mid", 0.3f, false, targetPos: anim.Entity.Position + new Vector2(0f, 104f));
                    anim.Level.Shake(0.5f);
                });
                t += 0.4f;
                anim.AddKF("head", new Vector2(-12, 8), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-124, 8), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(28, 79), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-68, -4), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(44, 36), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(-16, 104), t, Ease.CubeInOut);

                // Each hit helper adds 0.8 s: the striking arm is raised 0.4 s in and lands 0.4 s
                // later. The sequence left, right, middle-with-left, right, left,
                // middle-with-right runs twice, giving twelve impacts from 3.7 s to 12.5 s.
                AddShockwaveHitLeft(anim, ref t);
                AddShockwaveHitRight(anim, ref t);
                AddShockwaveHitMidWithLeft(anim, ref t);
                AddShockwaveHitRight(anim, ref t);
                AddShockwaveHitLeft(anim, ref t);
                AddShockwaveHitMidWithRight(anim, ref t);

                AddShockwaveHitLeft(anim, ref t);
                AddShockwaveHitRight(anim, ref t);
                AddShockwaveHitMidWithLeft(anim, ref t);
                AddShockwaveHitRight(anim, ref t);
                AddShockwaveHitLeft(anim, ref t);
                AddShockwaveHitMidWithRight(anim, ref t);

                AddBigLaser(anim, ref t);
                AddRespawnFloor(anim, ref t);
                return anim;
            }
        }


        /// <summary>
        /// Timeline: at 0 the sprite animations reset and the arena is cleared and refloored, and
        /// the body slumps to an impact at 0.8 s. At 1.8 s an emitter is added at the left hand
        /// whose explosion breaks the left arm, and the same happens for the right arm at 3.8 s. At
        /// 5.8 s the final blocks drop, a warning textbox appears, and a huge explosion at the
        /// mouth breaks the head, slows time and ends the boss. The last keyframe at 9.8 s sets
        /// TotalTime.
        /// </summary>
        public static BossAnimation Death {
            get {
                BossAnimation anim = new();

                float t = 0f;
                anim.AddEvent(0f, () => {
                    anim.Sprite.ResetSpriteAnimations();
                });
                // Added after the sprite reset event at 0, so within the first frame the reset
                // runs before the cleanup.
                AddCleanUpArena(anim, t);
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-60, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(66, 56), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100f), t, Ease.CubeInOut);
                t += 0.5f;
                anim.AddKF("head", new Vector2(0, 16), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(34f, 10f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-60, 54), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(66, 56), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100f), t, Ease.CubeInOut);
                t += 0.3f;
                anim.AddKF("head", new Vector2(6f, 62), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-110, 104), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(110, 104), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-52, 74), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(64, 74), t, Ease.CubeIn);
                // The trunk swings 56 px right as the body slumps, unlike Stunned's 26 px to the
                // left.
                anim.AddKF("trunk", new Vector2(56, 138), t, Ease.CubeIn);
                anim.AddEvent(t, () => {
                    anim.Level.Shake(0.2f);
                    Audio.Play("event:/game/general/fallblock_impact").setVolume(2);
                    anim.Level.Add(new Shockwave(anim.Sprite.LeftHand, Shockwave.Variant.Circular, false, 32, true));
                    anim.Level.Add(new Shockwave(anim.Sprite.RightHand, Shockwave.Variant.Circular, false, 32, true));
                    anim.Level.Add(new Shockwave(anim.Sprite.MouthLaserOrigin, Shockwave.Variant.Circular, false, 64));
                });

                t += 1f;
                anim.AddEvent(t, () => {
                    // The emitter is created at the left hand's position when the event fires. Its
                    // OnExplode callback is what breaks the left arm, so the arm breaks when the
                    // emitter explodes, not at 1.8 s.
                    var emitter = new PowerEmitter(anim.Sprite.LeftHand, PowerEmitter.AttackPattern.MediumExplosion, 1f).OnExplode(() => {
                        anim.Sprite.BreakLeftArm();
                    });
                    anim.Level.Add(emitter);
                });
                t += 2f;
                anim.AddEvent(t, () => {
                    var emitter = new PowerEmitter(anim.Sprite.RightHand, PowerEmitter.AttackPattern.MediumExplosion, 1f).OnExplode(() => {
                        anim.Sprite.BreakRightArm();
                    });
                    anim.Level.Add(emitter);
                });

                t += 1f;
                // Identical keyframes at 4.8 s after the 0.8 s slump keep the body still through
                // both arm explosions.
                anim.AddKF("head", new Vector2(6f, 62), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-110, 104), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(110, 104), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-52, 74), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(64, 74), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(56, 138), t, Ease.CubeIn);

                t += 1f;
                anim.AddKF("head", new Vector2(0, 24), t, Ease.CubeInOut);
                anim.AddKF("handL", new Vector2(-110, 104), t, Ease.CubeInOut);
                anim.AddKF("handR", new Vector2(110, 104), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-64, 64), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(64, 64), t, Ease.CubeInOut);
                anim.AddKF("trunk", new Vector2(0, 100), t, Ease.CubeInOut);
                // Final beat: DropFinalBlocksRou and the sprite's BodyDeathRou run as coroutines
                // on the boss entity, and the head plays its open animation. The huge explosion
                // emitter is given the head sprite. When it explodes, its callback breaks the
                // head, hosts TimeSlowdownRou on a new entity added to the level, flashes and
                // shakes the level, then calls DieImmediate if the entity is a BossBonker.
                anim.AddEvent(t, () => {
                    anim.Entity.Add(new Coroutine(DropFinalBlocksRou(anim.Level)));
                    anim.Entity.Add(new Coroutine(anim.Sprite.BodyDeathRou()));
                    anim.Level.Add(new MiniTextbox("melvaria_BC_explosion_warning"));
                    anim.Sprite.Head.Play("open", false, false);
                    var emitter = new PowerEmitter(anim.Sprite.MouthLaserOffset, PowerEmitter.AttackPattern.HugeExplosion, 1f, 0f, anim.Sprite.Head).OnExplode(() => {
                        anim.Sprite.BreakHead();
                        var ent = new Entity(anim.Entity.Position);
                        ent.Add(new Coroutine(TimeSlowdownRou(anim.Level)));
                        anim.Level.Add(ent);
                        anim.Level.Flash(Color.DarkGray, drawPlayerOver: false);
                        anim.Level.Shake(duration: 0.8f);
                        (anim.Entity as BossBonker)?.DieImmediate();
                    });
                    anim.Level.Add(emitter);
                });
                // A 4 s closing hold whose keyframe sets TotalTime to 9.8 s, keeping the timeline
                // running while the explosion plays out.
                t += 4f;
                anim.AddKF("head", new Vector2(0, 24), t, Ease.CubeIn);
                anim.AddKF("handL", new Vector2(-110, 104), t, Ease.CubeIn);
                anim.AddKF("handR", new Vector2(110, 104), t, Ease.CubeIn);
                anim.AddKF("elbowL", new Vector2(-64, 64), t, Ease.CubeIn);
                anim.AddKF("elbowR", new Vector2(64, 64), t, Ease.CubeIn);
                anim.AddKF("trunk", new Vector2(0, 100), t, Ease.CubeIn);

                return anim;
            }
        }

        /// <summary>
        /// Drops final_boom_1 to final_boom_4 in turn, each falling 240 px over 0.8 s. Yielding a
        /// float makes the Monocle coroutine wait that many seconds, so the drops start 0.7 s apart
        /// and each overlaps the next by 0.1 s.
        /// </summary>
        private static IEnumerator DropFinalBlocksRou(Level level) {
            for (int i = 1; i <= 4; i++) {
                BossBlock blk = BossBlockSpawner.FindAndCreate(level, $"final_boom_{i}", true);
                blk.MoveTo(blk.Position + Vector2.UnitY * 240f, 0.8f, BossBlock.MoveType.Slam);
                blk.CollideOtherBossPieces = true;
                blk.BreakOthersOnCollide = true;
                // BreakOnImpact is set false while BreakOthersOnCollide and CollideOtherBossPieces
                // are set.
                blk.BreakOnImpact = false;
                yield return 0.7f;
            }
            yield break;
        }

        /// <summary>
        /// Freezes the game for 0.05 s, flashes and shakes, then runs time at 5 % and ramps it back
        /// up.
        /// </summary>
        private static IEnumerator TimeSlowdownRou(Level level) {
            Engine.FreezeTimer = 0.05f;
            level.Flash(Color.HotPink * 0.3f);
            level.Shake(0.3f);

            Engine.TimeRate = 0.05f;
            var rumbleSound = Audio.Play("event:/game/00_prologue/bridge_rumble_loop");
            float timeElapsed = 0;
            // Elapsed time comes from Engine.RawDeltaTime, which the time rate does not scale, so
            // the ramp takes two real seconds. The ClampedMap sends 0 to 2 s onto rates from 0.1
            // to 1, giving 0.55 at 1 s. The loop ends once the rate reaches 1. The first pass
            // lifts the rate from 0.05 to at least 0.1.
            while (Engine.TimeRate < 1f) {
                yield return null;
                timeElapsed += Engine.RawDeltaTime;
                Engine.TimeRate = Calc.ClampedMap(timeElapsed, 0f, 2f, 0.1f, 1f);
                // The rumble stays at full volume for the first 0.6 s, fades to silent by 1 s, and
                // is stopped once the loop exits.
                rumbleSound.setVolume(Calc.ClampedMap(timeElapsed, 0.6f, 1f, 1f, 0f));
            }
            rumbleSound.stop(STOP_MODE.ALLOWFADEOUT);

            yield break;
        }
        #endregion

        #region Animation Attack Helper Routines

        // raises the striking arm(s) before a hit
        private static void AddShockwaveHitPrep(BossAnimation anim, ref float t, bool left, bool right) {
            // Two 0.4 s steps. The raised-arm keyframes land at t + 0.4, then t moves another 0.4
            // with no keyframes. The caller's strike keyframes at the new t therefore carry the
            // arm from raised to striking over 0.4 s, and the arm not chosen eases straight from
            // its previous keyframe to the caller's.
            t += 0.4f;
            anim.AddKF("head", new Vector2(0, 8), t, Ease.CubeInOut);
            if (left) {
                anim.AddKF("handL", new Vector2(-100, -24f), t, Ease.CubeInOut);
                anim.AddKF("elbowL", new Vector2(-44, 0), t, Ease.CubeInOut);
            }
            if (right) {
                anim.AddKF("handR", new Vector2(100, -24f), t, Ease.CubeInOut);
                anim.AddKF("elbowR", new Vector2(44, 0), t, Ease.CubeInOut);
            }
            anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);
            t += 0.4f;
        }

        /// <summary>
        /// The impact point (−84, 90) from the entity is within 2 px of the (−84, 92) handL strike
        /// keyframe. The striking parts use CubeIn while the resting right arm eases with
        /// CubeInOut.
        /// </summary>
        private static void AddShockwaveHitLeft(BossAnimation anim, ref float t) {
            AddShockwaveHitPrep(anim, ref t, left: true, right: false);

            anim.AddKF("head", new Vector2(-16, 24), t, Ease.CubeIn);
            anim.AddKF("handL", new Vector2(-84, 92), t, Ease.CubeIn);
            anim.AddKF("handR", new Vector2(96, 20), t, Ease.CubeInOut);
            anim.AddKF("elbowL", new Vector2(-74, 42), t, Ease.CubeIn);
            anim.AddKF("elbowR", new Vector2(38, 8), t, Ease.CubeInOut);
            anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);
            anim.AddEvent(t, () => ImpactWithCardinalShockwaves(anim, anim.Entity.Position + new Vector2(-84, 90)));
        }

        /// <summary>
        /// Mirror of AddShockwaveHitLeft: the right hand strikes at (84, 92) and the impact is at
        /// (84, 90).
        /// </summary>
        private static void AddShockwaveHitRight(BossAnimation anim, ref float t) {
            AddShockwaveHitPrep(anim, ref t, left: false, right: true);

            anim.AddKF("head", new Vector2(16, 24), t, Ease.CubeIn);
            anim.AddKF("handL", new Vector2(-96, 20), t, Ease.CubeInOut);
            anim.AddKF("handR", new Vector2(84, 92), t, Ease.CubeIn);
            anim.AddKF("elbowL", new Vector2(-38, 8), t, Ease.CubeInOut);
            anim.AddKF("elbowR", new Vector2(74, 42), t, Ease.CubeIn);
            anim.AddKF("trunk", new Vector2(0, 104), t, Ease.CubeInOut);
            anim.AddEvent(t, () => ImpactWithCardinalShockwaves(anim, anim.Entity.Position + new Vector2(84, 90)));
        }

        /// <summary>
        /// The left hand crosses to (−12, 76) while the head and trunk lean 36 and 24 px right. The
        /// impact is centred at (0, 90) under the entity.
        /// </summary>
        private static void AddShockwaveHitMidWithLeft(BossAnimation anim, ref float t) {
            AddShockwaveHitPrep(anim, ref t, left: true, right: false);

            anim.AddKF("head", new Vector2(36, 12), t, Ease.CubeIn);
            anim.AddKF("handL", new Vector2(-12, 76), t, Ease.CubeIn);
            anim.AddKF("handR", new Vector2(134, 36), t, Ease.CubeInOut);
            anim.AddKF("elbowL", new Vector2(-18, 40), t, Ease.CubeIn);
            anim.AddKF("elbowR", new Vector2(76, 32), t, Ease.CubeInOut);
            anim.AddKF("trunk", new Vector2(24, 104), t, Ease.CubeInOut);
            anim.AddEvent(t, () => ImpactWithCardinalShockwaves(anim, anim.Entity.Position + new Vector2(0, 90)));
        }

        /// <summary>
        /// Mirror of AddShockwaveHitMidWithLeft: the right hand crosses in, the body leans left,
        /// and the impact lands at the same centred point.
        /// </summary>
        private static void AddShockwaveHitMidWithRight(BossAnimation anim, ref float t) {
            AddShockwaveHitPrep(anim, ref t, left: false, right: true);

            anim.AddKF("head", new Vector2(-36, 12), t, Ease.CubeIn);
            anim.AddKF("handL", new Vector2(-134, 36), t, Ease.CubeInOut);
            anim.AddKF("handR", new Vector2(12, 76), t, Ease.CubeIn);
            anim.AddKF("elbowL", new Vector2(-76, 32), t, Ease.CubeInOut);
            anim.AddKF("elbowR", new Vector2(18, 40), t, Ease.CubeIn);
            anim.AddKF("trunk", new Vector2(-24, 104), t, Ease.CubeInOut);
            anim.AddEvent(t, () => ImpactWithCardinalShockwaves(anim, anim.Entity.Position + new Vector2(0, 90)));
        }

        // spawns a small shockwave, then 2 PowerWave in cardinal directions, sounds like a block impact
        private static void ImpactWithCardinalShockwaves(BossAnimation anim, Vector2 impactPosition) {
            anim.Level.Add(new Shockwave(impactPosition, Shockwave.Variant.Small, true, 32));
            // Both PowerWaves start at the impact point, one heading +X and one −X. The impact
            // sound is played positionally at that same point.
            anim.Level.Add(new PowerWave(impactPosition, Vector2.UnitX, 56, top: true));
            anim.Level.Add(new PowerWave(impactPosition, -Vector2.UnitX, 56, top: true));
            Audio.Play("event:/game/general/fallblock_impact", impactPosition);
        }

        // removes blocks, emitters and beams in the arena, then respawns the floor
        private static void AddCleanUpArena(BossAnimation anim, float t) {
            anim.AddEvent(t, () => {
                RemoveEverything(anim.Level);
            });
            // 0.017 s is just over one 60 Hz frame step. At that step the respawn event always
            // fires on a later frame than RemoveEverything, after the old blocks have been broken.
            AddRespawnFloorImmediate(anim, t + 0.017f);
        }
        internal static void RemoveEverything(Level level) {
            // Breaks every tracked BossBlock, ends every PowerEmitter and removes every BossBeam.
            // The is-checks narrow the Entity entries the tracker returns.
            foreach (Entity ent in level.Tracker.GetEntities<BossBlock>()) {
                if (ent is BossBlock blk) {
                    blk.Break(null, true, true, false, true);
                }
            }
            foreach (Entity ent in level.Tracker.GetEntities<PowerEmitter>()) {
                if (ent is PowerEmitter pw) {
                    pw.End();
                }
            }
            foreach (Entity ent in level.Tracker.GetEntities<BossBeam>()) {
                if (ent is BossBeam beam) {
                    beam.RemoveSelf();
                }
            }
        }

        // boss opens mouth, shoots beam, and closes mouth
        private static void AddBigLaser(BossAnimation anim, ref float time) {
            anim.AddEvent(time, () => {
                var spr = anim.Sprite.Head;
                spr.Play("open", false, false);
                // The beam emitter is added only when the open animation reaches its last frame,
                // so the beam starts once the mouth is fully open. The callback clears itself
                // first, so a later animation reaching its last frame does not add another beam.
                spr.OnLastFrame = (string _) => {
                    spr.OnLastFrame = null;
                    anim.Level.Add(new PowerEmitter(anim.Sprite.MouthLaserOffset, PowerEmitter.AttackPattern.OneBigLaser_NoRing, 0f, 0f, spr));
                };
            });
            // 2.4 s from open to close plus 0.1 s, so each call advances the cursor by 2.5 s. No
            // keyframes are added, so the pose is whatever the surrounding keyframes give over
            // this span.
            time += 2.4f;
            anim.AddEvent(time, () => {
                var spr = anim.Sprite.Head;
                spr.Play("close", false, false);
            });
            time += 0.1f;
        }

        // makes a lot of small blocks fall from the sky, some may go through the floor but are destroyed when they land
        private static IEnumerator RubbleFallRoutine(BossAnimation anim, float duration, float timeBetweenBlocks, bool breakOnImpact = true) {
            // Shake and sound both last the whole duration, plus the 0.5 s sound fade.
            anim.Entity.Add(new Coroutine(anim.RumbleForDuration(duration, duration)));
            float t = 0f;
            // The wait comes before each drop, so the first block falls timeBetweenBlocks after
            // the start. With 5 s and 0.2 s steps about 25 blocks fall.
            while (t < duration) {
                yield return timeBetweenBlocks;
                t += timeBetweenBlocks;
                // Next(0, 13) excludes 13, so the tags used are rubble_0 through rubble_12.
                int whichBlock = anim.Sprite.Random.Next(0, 13);
                var blk = BossBlockSpawner.FindAndCreate(anim.Entity.Scene, $"rubble_{whichBlock}", false);
                blk.MoveTo(blk.Position + new Vector2(0f, 236), 2f, BossBlock.MoveType.Slam);
                // breakOnImpact sets both break flags; every caller here leaves it at its default
                // of true.
                blk.BreakOnImpact = breakOnImpact;
                blk.CollideOtherBossPieces = true;
                blk.BreakOnFinishedMoving = breakOnImpact;
            }
        }

        // spawns the floor blocks offscreen above the arena and slams them into position
        private static void AddRespawnFloor(BossAnimation anim, ref float t) {
            // Takes 1.1 s of cursor. The arms go up at +0.6 s as the four outer blocks are pulled
            // down, the near ones over 0.3 s and the far ones over 0.5 and 0.6 s. The arms come
            // down at +0.9 s, and floor_mid is pulled at +1.1 s, where t is left. The mid block's
            // 0.4 s slam outlasts that last event.
            t += 0.6f;
            anim.AddKF("head", new Vector2(0, 0), t, Ease.CubeInOut);
            anim.AddKF("handL", new Vector2(-146, -72), t, Ease.CubeInOut);
            anim.AddKF("handR", new Vector2(146, -72), t, Ease.CubeInOut);
            anim.AddKF("elbowL", new Vector2(-78, -12), t, Ease.CubeInOut);
            anim.AddKF("elbowR", new Vector2(78, -12), t, Ease.CubeInOut);
            anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);

            anim.AddEvent(t, () => {
                var blkiln = PullBlockFromCeiling(anim.Level, "floor_nearleft", 0.3f, false);
                var blkirn = PullBlockFromCeiling(anim.Level, "floor_nearright", 0.3f, false);
                var blkoln = PullBlockFromCeiling(anim.Level, "floor_farleft", 0.5f, false);
                var blkorn = PullBlockFromCeiling(anim.Level, "floor_farright", 0.6f, false);
                blkiln.BreakOthersOnCollide = true;
                blkirn.BreakOthersOnCollide = true;
                blkoln.BreakOthersOnCollide = true;
                blkorn.BreakOthersOnCollide = true;
            });

            t += 0.3f;

            anim.AddKF("head", new Vector2(0, 22), t, Ease.CubeInOut);
            anim.AddKF("handL", new Vector2(-118, 106), t, Ease.CubeIn);
            anim.AddKF("handR", new Vector2(118, 106), t, Ease.CubeIn);
            anim.AddKF("elbowL", new Vector2(-60, 60), t, Ease.CubeInOut);
            anim.AddKF("elbowR", new Vector2(60, 60), t, Ease.CubeInOut);
            anim.AddKF("trunk", new Vector2(0, 96), t, Ease.CubeInOut);


            t += 0.2f;
            anim.AddEvent(t, () => {
                var blkmid = PullBlockFromCeiling(anim.Level, "floor_mid", 0.4f, false);
                blkmid.BreakOthersOnCollide = true;
            });
        }
        /// <summary>
        /// All five floor blocks rise from below the level at one event time, with the same
        /// per-block move times as AddRespawnFloor. t is passed by value and not advanced.
        /// BreakOthersOnCollide is set only on the four outer blocks.
        /// </summary>
        private static void AddRespawnFloorImmediate(BossAnimation anim, float t) {
            anim.AddEvent(t, () => {
                var blkiln = PullBlockFromFloor(anim.Level, "floor_nearleft", 0.3f, false);
                var blkirn = PullBlockFromFloor(anim.Level, "floor_nearright", 0.3f, false);
                var blkoln = PullBlockFromFloor(anim.Level, "floor_farleft", 0.5f, false);
                var blkorn = PullBlockFromFloor(anim.Level, "floor_farright", 0.6f, false);
                var blkmid = PullBlockFromFloor(anim.Level, "floor_mid", 0.4f, false);
                blkiln.BreakOthersOnCollide = true;
                blkirn.BreakOthersOnCollide = true;
                blkoln.BreakOthersOnCollide = true;
                blkorn.BreakOthersOnCollide = true;
            });
        }

        // makes a row of crystal grenades fall from above the screen, leaving a gap near the player
        private static void MakeFallingGrenadeRow(BossAnimation anim) {
            var player = anim.Level.Tracker.GetEntity<Player>();
            // With no Player tracked, no row is spawned.
            if (player is null) return;

            float playerX = player.Position.X;
            // The gap is centred 48 px to a random side of the player. For example, with the
            // level's left edge at 0 and the player at 200, choosing +1 puts the gap at 248. Slots
            // 240 and 264 fall within 32 px and are skipped, while 216, exactly 32 away, is kept.
            float gapCenterX = Calc.Choose(anim.Sprite.Random, -1, 1) * 48f + playerX;
            float left = anim.Level.Bounds.Left + 48;
            float right = anim.Level.Bounds.Right - 48;
            float step = 24;
            float avoidance = 64;
            // Slots run every 24 px from 48 px inside the left edge up to 48 px inside the right
            // edge, exclusive.
            for (float x = left; x < right; x += step) {
                if (MathF.Abs(x - gapCenterX) < 0.5f * avoidance) continue;
                Vector2 point = new Vector2(x, anim.Level.Bounds.Top - 16);
                // The control point is shifted by a random vertical offset between −32 and 16.
                // Each grenade starts 16 px above the top edge and ends 200 px below its start.
                Vector2 control = point + Vector2.UnitY * Calc.Range(anim.Sprite.Random, -32, 16);
                var grenade = new CrystalGrenade(point, point + Vector2.UnitY * 200f, control, 150f) {
                    Quiet = true,
                };
                anim.Level.Add(grenade);
            }
        }

        /// <summary>
        /// Fetches or creates the block by tag and reports its placed position through pos. It then
        /// moves the block so its Y is half its height above the level's top edge; the pull helpers
        /// use pos as the slam target.
        /// </summary>
        private static BossBlock SpawnBlockOffscreenHigh(Level level, string tag, out Vector2 pos, bool usePreExisting = true) {
            var blk = BossBlockSpawner.FindAndCreate(level, tag, usePreExisting);
            pos = blk.Position;
            blk.Position = new Vector2(pos.X, level.Bounds.Top - blk.Height * 0.5f);
            return blk;
        }
        /// <summary>
        /// Same as SpawnBlockOffscreenHigh, but the block is put half its height below the level's
        /// bottom edge.
        /// </summary>
        private static BossBlock SpawnBlockOffscreenLow(Level level, string tag, out Vector2 pos, bool usePreExisting = true) {
            var blk = BossBlockSpawner.FindAndCreate(level, tag, usePreExisting);
            pos = blk.Position;
            blk.Position = new Vector2(pos.X, level.Bounds.Bottom + blk.Height * 0.5f);
            return blk;
        }
        /// <summary>
        /// Slams the block from above the level back to its placed position over moveTime.
        /// </summary>
        private static BossBlock PullBlockFromCeiling(Level level, string tag, float moveTime, bool usePreExisting = true) {
            var blk = SpawnBlockOffscreenHigh(level, tag, out Vector2 target, usePreExisting);
            blk.MoveTo(target, moveTime, BossBlock.MoveType.Slam);
            return blk;
        }
        /// <summary>
        /// targetPos, when given, replaces the placed position as the destination; ShockwavesAttack
        /// uses it to stop floor_mid under the boss.
        /// </summary>
        private static BossBlock PullBlockFromFloor(Level level, string tag, float moveTime, bool usePreExisting = true, Vector2? targetPos = null) {
            var blk = SpawnBlockOffscreenLow(level, tag, out Vector2 target, usePreExisting);
            blk.MoveTo(targetPos ?? target, moveTime, BossBlock.MoveType.Slam);
            return blk;
        }

        private static IEnumerator BossBlockSlamRoutine(BossBlock blk, Vector2 target, float time) {
            // Yielding null waits one frame, so MoveTo runs on the frame after the coroutine
            // starts instead of inside the event that fetched the block.
            yield return null;
            blk.MoveTo(target, time, BossBlock.MoveType.Slam);
        }

        /// <summary>
        /// Each pair: a top and a bottom wall close in vertically over 0.4 s, leaving a gap. After
        /// 0.5 s both slide 480 px left over 4 s (120 px/s), and the next pair follows delay
        /// seconds later. A new pair therefore starts every 0.5 + delay seconds.
        /// </summary>
        private static IEnumerator WallsRoutine(BossAnimation anim, int numWalls = 12, float delay = 0.3f) {
            for (int i = 0; i < numWalls; i++) {
                // gapMiddleY is random in [8, 18). The moves are (23 − g) units up for the bottom
                // wall and g units down for the top, always 23 units (184 px) in total. For g = 12
                // the top moves 96 px and the bottom 88 px, so only where the gap sits varies.
                float gapMiddleY = Calc.NextFloat(anim.Sprite.Random, 10f) + 8f;

                float bottomYMove = 25f - gapMiddleY - 2f;
                float topYMove = 2f + gapMiddleY - 2f;

                var pt = BossBlockSpawner.FindAndCreate(anim.Level, "wall_topright", false);
                var pb = BossBlockSpawner.FindAndCreate(anim.Level, "wall_bottomright", false);
                pt.BreakOthersOnCollide = true;
                pb.BreakOthersOnCollide = true;

                pt.MoveTo(pt.Position + Vector2.UnitY * topYMove * 8, 0.4f, BossBlock.MoveType.Slam);
                pb.MoveTo(pb.Position - Vector2.UnitY * bottomYMove * 8, 0.4f, BossBlock.MoveType.Slam);
                yield return 0.5f;
                // The break flags are switched on only now, for the horizontal slide, not during
                // the vertical closing move.
                pt.BreakOnImpact = true;
                pb.BreakOnImpact = true;
                pt.BreakOthersOnCollide = true;
                pb.BreakOthersOnCollide = true;
                pt.MoveTo(pt.Position - Vector2.UnitX * 60 * 8, 4f, BossBlock.MoveType.Linear);
                pb.MoveTo(pb.Position - Vector2.UnitX * 60 * 8, 4f, BossBlock.MoveType.Linear);
                yield return delay;
            }
            yield break;
        }

        //spawns a bunch of crystal grenades from both sides of the map and throws them across the arena
        private static IEnumerator GrenadesThrowRoutine(BossAnimation anim, float delay, int numGrenades, float minX, float maxX) {
            // Spawn points sit 64 px inside each side and 16 px below the bottom edge. Grenades
            // alternate sides, with even indices thrown from the left.
            var spawnPoint_left = new Vector2(anim.Level.Bounds.Left + 64, anim.Level.Bounds.Bottom + 16);
            var spawnPoint_right = new Vector2(anim.Level.Bounds.Right - 64, anim.Level.Bounds.Bottom + 16);
            int[] order = new int[numGrenades];
            for (int i = 0; i < numGrenades; i++) {
                order[i] = i;
            }
            // Shuffling the index array uses each target slot exactly once, in random order.
            anim.Shuffle(order);
            for (int i = 0; i < numGrenades; i++) {
                var spawnPoint = ((i % 2 == 0) ? spawnPoint_left : spawnPoint_right);
                int actual_idx = order[i];
                // Targets are evenly spaced across [minX, maxX]. With 10 grenades over 240 px the
                // slots are 240/9 ≈ 26.7 px apart, so shuffled index 3 lands at minX + 80.
                float targetX = ((float)actual_idx / (numGrenades - 1)) * (maxX - minX) + minX;
                var target = new Vector2(targetX, anim.Level.Bounds.Bottom);
                // The control point lies 120 px from the spawn toward the target and 80 + 24·i px
                // above the top edge, so each later throw arcs higher; the tenth, with i = 9, has
                // its control 296 px above the top.
                var control = new Vector2(spawnPoint.X + 120 * Math.Sign(targetX - spawnPoint.X), anim.Level.Bounds.Top - 80 - 24 * i);
                var grenade = new CrystalGrenade(spawnPoint, target, control, 200f);
                anim.Level.Add(grenade);
                yield return delay;
            }
            yield break;
        }

        #endregion


        public void Begin() {
        }

        public bool Update() {
            // Once CurrentTime has reached TotalTime, further calls return true and do nothing.
            if (CurrentTime >= TotalTime) return true;
            float before = CurrentTime;
            CurrentTime += Engine.DeltaTime;
            for (int i = 0; i < Events.Count; i++) {
                var evt = Events[i];
                // Fires each event whose time lies in the half-open range (before, CurrentTime],
                // so every event fires exactly once, on the frame the clock first passes it. At 60
                // fps, for example, the first call moves from −0.001 to about 0.0157 and fires the
                // time-0 events.
                if (before < evt.Time && evt.Time <= CurrentTime) {
                    evt.Action.Invoke();
                }
            }
            // The finished check comes after the events, so an event placed at exactly TotalTime
            // still fires on the final frame.
            return CurrentTime >= TotalTime;
        }

        /// <summary>
        /// Fisher–Yates shuffle in place using Sprite.Random, so Sprite must be set. From the last
        /// index down, each element swaps with one at a random index at or below it. For a
        /// three-element array, index 2 swaps with one of 0–2, then index 1 with one of 0–1.
        /// </summary>
        public void Shuffle<T>(T[] arr) {
            for (int i = arr.Length - 1; i > 0; i--) {
                int j = Sprite.Random.Next(0, i + 1);
                T temp = arr[i];
                arr[i] = arr[j];
                arr[j] = temp;
            }
        }

        public void DebugRender() {
        }

        /// <summary>
        /// Appends without sorting and raises TotalTime. The part name must be one of the six keys.
        /// </summary>
        void AddKF(string part, Vector2 pos, float time, Ease.Easer interp) {
            this.keys[part].Add(new AnimKeyframe() {
                Pos = pos,
                Time = time,
                Easer = interp,
            });
            TotalTime = Math.Max(TotalTime, time);
        }
        /// <summary>
        /// Appends to Events and raises TotalTime. Events that share a time fire in the order they
        /// were added.
        /// </summary>
        void AddEvent(float time, Action action) {
            this.Events.Add(new AnimEvent() {
                Time = time,
                Action = action,
            });
            TotalTime = Math.Max(TotalTime, time);
        }
        /// <summary>
        /// Blends from given start positions into the first keyframes over time seconds. The starts
        /// are stored at −time and CurrentTime is rewound by time, so the time-0 events fire after
        /// the blend. Durations of 0.01 s or less are ignored. Each call rewinds further, and a
        /// part given again gets its start replaced. Example: AddTransition(0.5, head at (10, 40))
        /// with a CubeInOut head keyframe (0, 16) at 0 gives (5, 28) when CurrentTime is −0.25.
        /// </summary>
        public void AddTransition(float time, Dictionary<string, Vector2> startPos) {
            if (time <= 0.01f) return;
            foreach (var group in startPos) {
                transitionKeys[group.Key] = new AnimKeyframe() {
                    Pos = group.Value,
                    Time = -time,
                };
            }
            CurrentTime -= time;
        }
        /// <summary>
        /// Evaluates at the animation's own clock, which is negative during a transition.
        /// </summary>
        public Vector2 GetPos(string node) => GetPosAtTime(node, CurrentTime);
        public Vector2 GetPosAtTime(string node, float time) {
            AnimKeyframe from = keys[node][0], to = from;
            // While CurrentTime is negative, the pair is the part's transition start, or its first
            // keyframe if it has none, and its first keyframe. Parts left out of AddTransition
            // therefore hold still at their first keyframe.
            if (CurrentTime < 0) {
                from = transitionKeys.ContainsKey(node) ? transitionKeys[node] : from;
            } else {
                // From the front: every keyframe at or before time becomes both from and to, and
                // the first later one becomes to. Past the last keyframe, from and to are both the
                // last one, so its position is held.
                foreach (var item in keys[node]) {
                    if (item.Time <= time) {
                        from = to = item;
                    } else {
                        to = item;
                        break;
                    }
                }
            }
            if (time <= from.Time) return from.Pos;
            if (time >= to.Time) return to.Pos;
            // The fraction between the two keyframe times is eased by the destination keyframe's
            // Easer, or left linear if it has none. Example from Stunned's head: from (0, 16) at
            // 0.5 s to (6, 76) at 0.8 s with CubeIn, at 0.65 s the fraction is 0.5 and CubeIn
            // gives 0.125, so the head is at about (0.75, 23.5).
            float elapsed = Calc.ClampedMap(time, from.Time, to.Time);
            return Calc.LerpSnap(from.Pos, to.Pos, to.Easer?.Invoke(elapsed) ?? elapsed);
        }

        /// <summary>
        /// Shakes once for shakeDuration and plays the rumble loop for soundDuration. It then fades
        /// the volume linearly from 1 to 0 over 0.5 s, with volume at twice the remaining fade
        /// time, and stops the loop.
        /// </summary>
        public IEnumerator RumbleForDuration(float shakeDuration, float soundDuration) {
            Level.Shake(shakeDuration);
            rumbleSound = Audio.Play("event:/game/00_prologue/bridge_rumble_loop");
            yield return soundDuration;
            float fadeTime = .5f;
            while (fadeTime > 0) {
                fadeTime -= Engine.DeltaTime;
                rumbleSound.setVolume(fadeTime * 2f);
                yield return null;
            }
            rumbleSound.stop(STOP_MODE.ALLOWFADEOUT);
        }

        internal void Removed(Scene scene) {
            // Stops the loop held in rumbleSound, if any. The loop started in TimeSlowdownRou is a
            // local there and is not affected.
            rumbleSound?.stop(STOP_MODE.ALLOWFADEOUT);
        }
    }
}
