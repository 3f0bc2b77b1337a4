/*
 * Runs a three-phase boss fight as a state machine: the entity stays dormant until Begin, plays an
 * entry and an opening volley, then alternates Idle with attacks taken from a looping per-phase
 * sequence. Each attack state only starts an animation on the animator and goes back to Idle from
 * that animation's completion callback. The sprite reports hits and phase ends through the two
 * callbacks passed to it, which stun the boss or advance Phase. Progress is kept in session flags,
 * so a reloaded room resumes at the first unfinished phase, or skips the fight and opens the exit
 * once the survived flag is set.
 */
using Celeste.Mod.BonkersCave.Events;
using Celeste.Mod.BonkersCave.Entities;
using Celeste.Mod.Entities;
using Celeste.Mod.Code;
using System.Collections;
using System.Collections.Generic;
using Monocle;
using Microsoft.Xna.Framework;
using static Celeste.Autotiler;
using Microsoft.Xna.Framework.Input;
using static Celeste.Mod.BonkersCave.Boss.BossBonker;
using System.Runtime.ConstrainedExecution;
using Celeste.Mod.BonkersCave.Components;
using Celeste.Mod.BonkersCave.Utils;
using static Celeste.Mod.BonkersCave.Boss.BossSprite;

namespace Celeste.Mod.BonkersCave.Boss
{
    [CustomEntity("melvariaBonkersCave/Boss1"), Tracked]
    public class BossBonker : Entity
    {

        #region Constructor / Start

        internal BossSprite Sprite {  get; private set; }
        internal BossAnimator Animator { get; private set; }

        /// <summary>
        /// Set once the player has outlived the boss's death; Added then removes the boss and opens
        /// the exit instead of restarting the fight.
        /// </summary>
        internal static readonly string SurvivedDeathFlag = $"melvaria_bonkers_cave_survived_boss_death";
        /// <summary>
        /// Session flag marking a phase as finished, e.g. phase 2 gives
        /// bonkers_cave_boss_phase_2_complete; Added reads flags 1 to 3 back to choose the starting
        /// phase.
        /// </summary>
        private static string PhaseFlag(int phase) => $"bonkers_cave_boss_phase_{phase}_complete";

        // Phase # = Which attack phase we are currently doing
        private int _phase = 1;

        // numPhases = The last phase in the state machine. Val = 3, Min = 1
        private static readonly int numPhases = 3;

        public StateMachine StateMachine { get; private set; }
        private int Phase
        {
            get => _phase;
            // Raising the phase marks only the phase being left as complete, e.g. going from 2 to
            // 3 sets flag 2. Clearing the cached sequence makes the next NextAttack start the new
            // phase's list from its first attack, and any value above numPhases sends the state
            // machine to Dying.
            set
            {
                if (value > _phase && _phase <= numPhases)
                    SceneAs<Level>().Session.SetFlag(PhaseFlag(_phase), true);
                _phase = value;
                _activeAttackSequence = null;
                if (value > numPhases)
                    StateMachine.State = stDying;
            }
        }

        /// <summary>
        /// Each st field holds the index returned by AddState and is compared with or assigned to
        /// StateMachine.State.
        /// </summary>
        private int stWait;
        private int stStunned;
        private int stEnter;
        private int stOpener;

        private int stIdle;
        private int stCrystalAttack;
        private int stOrbAttack_Easy;
        private int stOrbAttack_Hard;
        private int stWallAttack;
        private int stGrenadeBurstsAttack;
        private int stGrenadeFallAttack;
        private int stFloorBreakAttack;
        private int stShockwavesAttack;

        private int stDying;

        IEnumerator<int> _activeAttackSequence = null;
        /// <summary>
        /// Built lazily for the current phase and cached until the Phase setter clears it; phases
        /// above numPhases fall back to the crystal-only sequence.
        /// </summary>
        IEnumerator<int> ActiveAttackSequence => _activeAttackSequence ??= Phase switch
            {
                1 => AttackSequence_Phase1(),
                2 => AttackSequence_Phase2(),
                3 => AttackSequence_Phase3(),
                _ => AttackSequence_DeathOnly(),
            };
        /// <summary>
        /// Null until NextAttack has run for the current phase.
        /// </summary>
        int? CurrentAttack => _activeAttackSequence?.Current;

        /// <summary>
        /// Advances the cached sequence and returns its state; since the sequences loop, phase 1
        /// gives GrenadeBursts, FloorBreak, OrbEasy, Crystal, then GrenadeBursts again.
        /// </summary>
        int NextAttack()
        {
            ActiveAttackSequence?.MoveNext();
            return ActiveAttackSequence?.Current ?? stDying;
        }

        /// <summary>
        /// The sprite gets the damage and phase callbacks up front; the entity is left inactive and
        /// hidden, so it neither updates nor draws until Begin.
        /// </summary>
        public BossBonker(EntityData data, Vector2 offset)
            : base(data.Position + offset)
        {
            // Base
            Depth = 2000;

            // Display
            Sprite = new(OnDamageTaken, OnGoToNextPhase);
            Animator = new(Sprite);

            // Hide
            Active = false;
            Visible = false;

            // State Machine
            SetupStateMachine();
        }

        /// <summary>
        /// Every state change is an explicit assignment to StateMachine.State from a begin action,
        /// a coroutine or an animation callback; the boss starts in Wait, which does nothing on its
        /// own.
        /// </summary>
        public void SetupStateMachine()
        {
            StateMachine = new StateMachine(10);
            this.stWait = StateMachine.AddState("Wait", null, null);
            this.stStunned = StateMachine.AddState("Stunned", null, StStunned_Corou);
            this.stEnter = StateMachine.AddState("Enter", null, null, StEnter_Begin);
            this.stOpener = StateMachine.AddState("Opener", null, null, StOpener_Begin);

            this.stIdle = StateMachine.AddState("Idle", null, StIdle_Corou);
            this.stCrystalAttack = StateMachine.AddState("CrystalAttack", null, null, StCrystalAttack_Begin);
            this.stOrbAttack_Easy = StateMachine.AddState("OrbAttackEasy", null, null, StOrbAttackEasy_Begin);
            this.stOrbAttack_Hard = StateMachine.AddState("OrbAttackHard", null, null, StOrbAttackHard_Begin);
            this.stWallAttack = StateMachine.AddState("WallAttack", null, null, StWallAttack_Begin);
            this.stGrenadeBurstsAttack = StateMachine.AddState("GrenadeBurstsAttack", null, null, StGrenadeBurstsAttack_Begin);
            this.stGrenadeFallAttack = StateMachine.AddState("GrenadeFallAttack", null, null, StGrenadeFallAttack_Begin);
            this.stFloorBreakAttack = StateMachine.AddState("FloorBreakAttack", null, null, StFloorBreakAttack_Begin);
            this.stShockwavesAttack = StateMachine.AddState("ShockwavesAttack", null, null, StShockwavesAttack_Begin);

            this.stDying = StateMachine.AddState("Dying", null, null, StDying_Begin);

            StateMachine.State = stWait;
            Add(StateMachine);
        }

        public override void Added(Scene scene)
        {
            base.Added(scene);

            // Outside a Level there are no session flags to read, so the boss removes itself.
            if (scene is not Level level)
            {
                RemoveSelf();
                return;
            }
            
            // If the player survived the last boss death, don't bother
            if (level.Session.GetFlag(SurvivedDeathFlag))
            {
                EnableExiting(level);
                RemoveSelf();
                return;
            }

            // Setup animator
            Sprite.ReseedRandom(level.Session.Dashes);
            // The highest completed phase flag picks the start, e.g. flags 1 and 2 set gives Phase
            // 3; all three set gives 4, which the setter turns into Dying. Going through the
            // setter also marks phase 1 complete whenever the start is above 1.
            Phase = level.Session.GetFlag(PhaseFlag(3)) ? 4
                    : level.Session.GetFlag(PhaseFlag(2)) ? 3
                    : level.Session.GetFlag(PhaseFlag(1)) ? 2
                    : 1;
            Add(Sprite);

            // Create debug visuals
            if (BonkersCaveModule.Settings.DebugVisuals)
                scene.Add(new BossDebugVFX(this));
        }

        public override void Removed(Scene scene)
        {
            base.Removed(scene);
            // The animator is driven by hand from Update and is told of removal here as well.
            Animator.Removed(scene);
        }

        #region Debug Make Death Skip Possible

        /// <summary>
        /// Shared by the skip path in Added and by DieImmediate: clears the boss animation
        /// entities, lets the room transition downward again and gives the player the after-win
        /// fall component.
        /// </summary>
        internal static void EnableExiting(Level level)
        {
            BossAnimation.RemoveEverything(level);
            level.Session.LevelData.DisableDownTransition = false;
            level.Tracker.GetEntity<Player>()?.Add(new AfterBossWinFall());
        }

        internal void DieImmediate()
        {
            Level level = SceneAs<Level>();
            // Returns when there is no player as well as when the player is dead, since a null
            // player also makes the comparison true. Otherwise the survived flag makes each later
            // Added skip the boss.
            if (level.Tracker.GetEntity<Player>()?.Dead != false)
                return;
            EnableExiting(level);
            level?.Session?.SetFlag(SurvivedDeathFlag, true);
            RemoveSelf();
        }

        #endregion

        public override void Update()
        {
            // Monocle skips Update for inactive entities, so the debug keys and Animator.Update
            // only run after Begin.
            base.Update();
            if (BonkersCaveModule.Settings.DebugVisuals)
            {
                // Space toggles between Normal and Manip; entering Manip first calls Do with no
                // animation.
                if (ModeToggleKey.Pressed)
                {
                    if (Mode == AnimMode.Normal)
                    {
                        Animator.Do(null, 0.8f);
                        Mode = AnimMode.Manip;
                    }
                    else
                    {
                        Mode = AnimMode.Normal;
                    }
                }

                if (Mode == AnimMode.Manip)
                {
                    // Grab starts node editing at the player's position relative to the boss; Dash
                    // prints the animator state.
                    if (Input.Grab.Pressed)
                    {
                        Player p = Scene.Tracker.GetEntity<Player>();
                        if (p != null)
                            Animator.BeginNodeManip(p.Position - Position);
                    }
                    if (Input.Dash.Pressed)
                        Animator.PrintState();
                }
                else
                {
                    // Number keys rewrite the phase flags but leave the Phase field alone until
                    // Added reads the flags again. Keys 1 to 3 clear flags 1 to 5 except those
                    // below the chosen phase, e.g. key 3 leaves flags 1 and 2 set, then restart at
                    // Enter.
                    if (NumKey[0].Pressed)
                    {
                        StateMachine.State = stStunned;
                    }
                    else if (NumKey[1].Pressed)
                    {
                        // fresh boss
                        for (int i = 1; i <= numPhases + 2; i++)
                            SceneAs<Level>().Session.SetFlag(PhaseFlag(i), false);
                        StateMachine.State = stEnter;
                    }
                    else if (NumKey[2].Pressed)
                    {
                        // phase 2
                        for (int i = 1; i <= numPhases + 2; i++)
                            SceneAs<Level>().Session.SetFlag(PhaseFlag(i), i < 2);
                        StateMachine.State = stEnter;
                    }
                    else if (NumKey[3].Pressed)
                    {
                        // phase 3
                        for (int i = 1; i <= numPhases + 2; i++)
                            SceneAs<Level>().Session.SetFlag(PhaseFlag(i), i < 3);
                        StateMachine.State = stEnter;
                    }
                    else if (NumKey[4].Pressed)
                    {
                        // kill boss
                        for (int i = 1; i <= numPhases; i++)
                            SceneAs<Level>().Session.SetFlag(PhaseFlag(i), i < 4);
                    }
                    else if (NumKey[5].Pressed)
                    {
                        // skip boss entirely
                        for (int i = 1; i <= numPhases; i++)
                            SceneAs<Level>().Session.SetFlag(PhaseFlag(i), i < 5);
                        // Key 5 sets every phase flag plus the survived flag, so the next Added
                        // skips the fight; key 4 sets only the phase flags, so the next Added
                        // starts at Phase 4, which is Dying.
                        SceneAs<Level>().Session.SetFlag(SurvivedDeathFlag, true);
                    }
                }
            }
            Animator.Update();
        }

        internal void Begin()
        {
            // Wakes the dormant boss: enables updating and drawing and starts the entry animation.
            Active = true;
            Visible = true;
            StateMachine.State = stEnter;
        }

        private void OnDamageTaken()
        {
            StateMachine.State = stStunned;
        }

        private void OnGoToNextPhase()
        {
            // Closes the dashable part, then advances Phase. From phase 3 the setter flags phase
            // 3, clears the sequence and picks Dying, and the else branch sets Dying again.
            Sprite.DeactivateCollidablePart();
            Phase++;
            if (Phase <= numPhases)
                StateMachine.State = stOpener;
            else
                StateMachine.State = stDying;
        }

        #endregion

        #region Idle

        private IEnumerator StStunned_Corou()
        {
            Animator.Do(BossAnimation.Stunned, 0.8f);
            for (float timer = 5f; timer > 0f; timer -= Engine.DeltaTime)
                yield return null;
            // Left undashed for 5 s, the stun ends: the dashable part closes and the boss goes
            // back to Idle and its attacks.
            Sprite.DeactivateCollidablePart();
            StateMachine.State = stIdle;
        }

        /// <summary>
        /// The phase sequences loop forever, so NextAttack never runs off the end; phase 3 cycles
        /// five attacks, phases 1 and 2 four, and each list ends on the crystal attack.
        /// </summary>
        IEnumerator<int> AttackSequence_Phase1()
        {
            while (true)
            {
                yield return stGrenadeBurstsAttack;
                yield return stFloorBreakAttack;
                yield return stOrbAttack_Easy;
                yield return stCrystalAttack;
            }
        }
        IEnumerator<int> AttackSequence_Phase2()
        {
            while (true)
            {
                yield return stGrenadeFallAttack;
                yield return stWallAttack;
                yield return stOrbAttack_Easy;
                yield return stCrystalAttack;
            }
        }
        IEnumerator<int> AttackSequence_Phase3()
        {
            while (true)
            {
                yield return stOrbAttack_Hard;
                yield return stGrenadeBurstsAttack;
                yield return stShockwavesAttack;
                yield return stWallAttack;
                yield return stCrystalAttack;
            }
        }
        IEnumerator<int> AttackSequence_DeathOnly()
        {
            while (true)
            {
                yield return stCrystalAttack;
            }
        }

        private void StEnter_Begin()
        {
            // The entry animation hands over to Opener from its completion callback.
            Animator.Do(BossAnimation.Enter, 0f, () =>
            {
                StateMachine.State = stOpener;
            });
        }

        private void StOpener_Begin()
        {
            // With the last phase's flag set the opening volley is skipped and the boss goes
            // straight to Idle.
            if (SceneAs<Level>().Session.GetFlag(PhaseFlag(numPhases)))
            {
                StateMachine.State = stIdle;
                return;
            }

            // Any phase outside 1 to 3 reuses the stage 1 volley.
            BossAnimation anim = Phase switch
            {
                1 => BossAnimation.OpeningVolley_Stage1,
                2 => BossAnimation.OpeningVolley_Stage2,
                3 => BossAnimation.OpeningVolley_Stage3,
                _ => BossAnimation.OpeningVolley_Stage1
            };

            Animator.Do(anim, 0.8f, () => {
                StateMachine.State = stIdle;
            });
        }

        private IEnumerator StIdle_Corou()
        {
            // Idle is the hub between attacks: neutral pose, a 0.5 s wait (a float yielded from a
            // Monocle coroutine waits that many seconds), then the next attack of the phase.
            Animator.Do(BossAnimation.Neutral, 0.8f);
            yield return 0.5f;
            StateMachine.State = NextAttack();
        }

        private void StCrystalAttack_Begin()
        {
            // Each attack begin action only plays its animation; the completion callback returns
            // to Idle, which picks the next attack, so the cycle runs Idle, attack, Idle.
            Animator.Do(BossAnimation.CrystalPowerAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StOrbAttackHard_Begin()
        {
            Animator.Do(BossAnimation.OrbAttack_Hard, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StOrbAttackEasy_Begin()
        {
            Animator.Do(BossAnimation.OrbAttack_Easy, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StWallAttack_Begin()
        {
            Animator.Do(BossAnimation.WallsAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }
        private void StGrenadeBurstsAttack_Begin()
        {
            Animator.Do(BossAnimation.GrenadeBurstsAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StGrenadeFallAttack_Begin()
        {
            Animator.Do(BossAnimation.GrenadeFallsAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StFloorBreakAttack_Begin()
        {
            Animator.Do(BossAnimation.FloorBreakAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        private void StShockwavesAttack_Begin()
        {
            Animator.Do(BossAnimation.ShockwavesAttack, 0.8f, () =>
            {
                StateMachine.State = stIdle;
            });
        }

        #endregion

        #region Death

        private void StDying_Begin()
        {
            // No completion callback is passed, so the state machine stays in Dying.
            Animator.Do(BossAnimation.Death, 0.8f);
        }

        #endregion

        #region Debug Anim Manip

        internal VirtualButton.KeyboardKey ModeToggleKey { get; private set; } = new VirtualButton.KeyboardKey(Keys.Space);
        /// <summary>
        /// Each index matches its digit key; Update reads keys 0 to 5.
        /// </summary>
        internal VirtualButton.KeyboardKey[] NumKey { get; private set; } = new VirtualButton.KeyboardKey[10] {
            new VirtualButton.KeyboardKey(Keys.D0),
            new VirtualButton.KeyboardKey(Keys.D1),
            new VirtualButton.KeyboardKey(Keys.D2),
            new VirtualButton.KeyboardKey(Keys.D3),
            new VirtualButton.KeyboardKey(Keys.D4),
            new VirtualButton.KeyboardKey(Keys.D5),
            new VirtualButton.KeyboardKey(Keys.D6),
            new VirtualButton.KeyboardKey(Keys.D7),
            new VirtualButton.KeyboardKey(Keys.D8),
            new VirtualButton.KeyboardKey(Keys.D9),
        };
        /// <summary>
        /// Normal runs the number-key shortcuts; Manip runs node editing.
        /// </summary>
        internal AnimMode Mode { get; private set; } = AnimMode.Normal;

        public enum AnimMode
        {
            Normal,
            Manip,
        }

        #endregion

    }
}
