/*
 * Places a breakable crystal solid that faces one of four ways and attaches to the surface behind
 * it. Each dash into it costs one of four health points and bounces the player back. Its shape
 * shrinks and its texture changes with health. Breaking it with a dash refills the player's dash
 * and grants crystal power through the player's PowerComponent. The horizontal and vertical move
 * overrides gather riders, push overlapping actors and carry riders themselves whenever the
 * crystal is moved.
 */
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;

namespace Celeste.Mod.BonkersCave.Entities
{
    [CustomEntity("melvariaBonkersCave/PowerCrystal")]
    public class PowerCrystal : Solid
    {
        /// <summary>
        /// Indexed by health, so full health (4) shows the last entry and a broken crystal (0)
        /// shows the first.
        /// </summary>
        private MTexture[] tex;
        private int health;
        private Spikes.Directions direction;
        private Image image;
        /// <summary>
        /// Holds all four shape pieces for this facing. SetHealth keeps only a leading slice of
        /// this array, so the order of the pieces matters.
        /// </summary>
        private Collider[] colliders;

        private static ParticleType P_Hit = new ParticleType
        {
            Source = GFX.Game["particles/blob"],
            Color = Calc.HexToColor("cc3399"),
            FadeMode = ParticleType.FadeModes.Late,
            LifeMin = 0.5f,
            LifeMax = 0.8f,
            Size = 0.4f,
            SizeRange = 0.25f,
            ScaleOut = true,
            Direction = (float)(Math.PI * 1.5),
            DirectionRange = 1,
            SpeedMin = 100,
            SpeedMax = 200,
            SpeedMultiplier = 0.05f,
            Acceleration = new Vector2(0, 90),
        };

        /// <summary>
        /// Any text other than Down, Left or Right, including an absent attribute, yields Up.
        /// </summary>
        private static Spikes.Directions GetDir(EntityData data)
        {
            string rawDir = data.Attr("direction");
            return rawDir switch
            {
                "Down" => Spikes.Directions.Down,
                "Left" => Spikes.Directions.Left,
                "Right" => Spikes.Directions.Right,
                _ => Spikes.Directions.Up
            };
        }

        public PowerCrystal(EntityData data, Vector2 offset)
            : this(data.Position + offset, GetDir(data))
        {
        }
        public PowerCrystal(Vector2 position, Spikes.Directions dir)
            : base(position, 32, 32, false)
        {
            Depth = 100;
            tex = new MTexture[] {
                GFX.Game[$"objects/melvaria/BonkersCave/PowerCrystal/crystal04"],
                GFX.Game[$"objects/melvaria/BonkersCave/PowerCrystal/crystal03"],
                GFX.Game[$"objects/melvaria/BonkersCave/PowerCrystal/crystal02"],
                GFX.Game[$"objects/melvaria/BonkersCave/PowerCrystal/crystal01"],
                GFX.Game[$"objects/melvaria/BonkersCave/PowerCrystal/crystal00"],
            };

            direction = dir;

            // Graphic
            Add(image = new Image(tex[4]));
            // Rotates the graphic around its centre to match the facing: Up by 0, Right a quarter
            // turn clockwise, Down a half turn, Left a quarter turn back.
            image.Rotation = DirToRotation(dir);
            // The graphic is offset so we have to account for that while preserving the center
            image.JustifyOrigin(Vector2.One * 0.5f);

            // Colliders
            colliders = GetColliders(dir);
            // SetHealth(4) below rebuilds these same four pieces. It still takes effect because
            // health starts at 0, and since there is no scene yet its effects and sound are
            // skipped.
            Collider = new ColliderList(colliders);

            // Setup
            SetHealth(4, null);
            OnDashCollide += OnDashed;

            Add(new VertexLight(Color.LightPink, 1f, 8, 64));
            Add(new BloomPoint(0.3f, 20));

            // Platform stuff
            StaticMover mover = new StaticMover();
            // Draws just behind the platform it attaches to, since a larger Depth renders further
            // back.
            mover.OnAttach = (Platform p) => Depth = p.Depth + 1;
            // Attachment is tested one pixel toward the side the crystal's base rests on: an Up
            // crystal looks below itself, and a Right one looks to its left.
            switch (dir)
            {
                case Spikes.Directions.Up:
                    mover.SolidChecker = (s) => CollideCheck(s, Position + Vector2.UnitY);
                    mover.JumpThruChecker = (jt) => CollideCheck(jt, Position + Vector2.UnitY);
                    break;
                case Spikes.Directions.Right:
                    mover.SolidChecker = (s) => CollideCheck(s, Position - Vector2.UnitX);
                    mover.JumpThruChecker = (jt) => CollideCheck(jt, Position - Vector2.UnitX);
                    break;
                case Spikes.Directions.Left:
                    mover.SolidChecker = (s) => CollideCheck(s, Position + Vector2.UnitX);
                    mover.JumpThruChecker = (jt) => CollideCheck(jt, Position + Vector2.UnitX);
                    break;
                case Spikes.Directions.Down:
                    mover.SolidChecker = (s) => CollideCheck(s, Position - Vector2.UnitY);
                    mover.JumpThruChecker = (jt) => CollideCheck(jt, Position - Vector2.UnitY);
                    break;
            }
            mover.OnEnable = OnEnable;
            mover.OnDisable = OnDisable;
            Add(mover);
        }

        private void OnEnable()
        {
            Visible = true;
            Collidable = true;
        }
        private void OnDisable()
        {
            Visible = false;
            Collidable = false;
        }

        private static float DirToRotation(Spikes.Directions dir)
        {
            switch (dir)
            {
                case Spikes.Directions.Down:
                    return (float)Math.PI;
                case Spikes.Directions.Left:
                    return (float)Math.PI * -0.5f;
                case Spikes.Directions.Right:
                    return (float)Math.PI * 0.5f;
            }
            return 0f;
        }
        private static Collider[] GetColliders(Spikes.Directions dir)
        {
            // Pieces are centred on Position, like the image. Index 0 is the thin 24x4 base plate
            // against the surface, 1 is the central core, and 2 and 3 are the side pieces. For Up,
            // the base spans x -12..12 and y 12..16.
            Collider[] result = new Collider[4];

            result[0] = dir switch
            {
                Spikes.Directions.Left => new Hitbox(4, 24, 12, -12),
                Spikes.Directions.Right => new Hitbox(4, 24, -16, -12),
                Spikes.Directions.Down => new Hitbox(24, 4, -12, -16),
                _ => new Hitbox(24, 4, -12, 12),
            };
            result[1] = dir switch
            {
                Spikes.Directions.Left => new Hitbox(22, 10, -10, -5),
                Spikes.Directions.Right => new Hitbox(22, 10, -12, -5),
                Spikes.Directions.Down => new Hitbox(10, 22, -5, -12),
                _ => new Hitbox(10, 22, -5, -10),
            };
            result[2] = dir switch
            {
                Spikes.Directions.Left => new Hitbox(12, 7, 0, 5),
                Spikes.Directions.Right => new Hitbox(12, 7, -12, -12),
                Spikes.Directions.Down => new Hitbox(7, 12, 5, -12),
                _ => new Hitbox(7, 12, -12, 0),
            };
            result[3] = dir switch
            {
                Spikes.Directions.Left => new Hitbox(12, 7, 0, -12),
                Spikes.Directions.Right => new Hitbox(12, 7, -12, 5),
                Spikes.Directions.Down => new Hitbox(7, 12, -12, -12),
                _ => new Hitbox(7, 12, 5, 0),
            };

            return result;
        }

        public void SetHealth(int h, Player p)
        {
            // Work out stuff
            h = Calc.Clamp(h, 0, 4);
            // Unchanged health does nothing, so repeated calls, or Break on a broken crystal, add
            // no effects.
            if (h == health) return;
            bool broke = h == 0;
            health = h;
            // For health 0 to 4 the kept piece counts are 1, 2, 2, 3 and 4, taken from the front
            // of colliders. So even a broken crystal keeps its base plate as a solid, and health 3
            // keeps the base, core and first side piece.
            int numColliders = new int[] { 1, 2, 2, 3, 4 }[h];
            Collider[] cols = new Collider[numColliders];
            Array.Copy(colliders, cols, numColliders);
            Collider = new ColliderList(cols);
            image.Texture = tex[h];

            // Stuff that doesn't matter on the map select screen
            Level l = SceneAs<Level>();
            // With no level, as during construction, the freeze, particles and sound are skipped.
            if (l != null)
            {
                // SFX VFX
                Engine.FreezeTimer = 0.05f;
                SceneAs<Level>().Particles.Emit(P_Hit, 10, Position, Vector2.One * 8f);
                Audio.Play("event:/game/06_reflection/fall_spike_smash", Position).setVolume(3f);

                // Give crystal power if it broke
                if (broke && p != null)
                {
                    // Only a break caused by a player grants the refill and the power; Break
                    // passes no player. A dash at health 1 calls SetHealth(0, player), which
                    // leaves one piece and shows texture 0 before these run. The power call is
                    // skipped if the player has no PowerComponent.
                    Audio.Play("event:/game/general/diamond_touch", Position);
                    p.UseRefill(true);
                    p.Get<PowerComponent>()?.GiveCrystalPower();
                }
            }
        }

        private DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            // Each dash removes one point and rebounds the player, so four dashes break a fresh
            // crystal. After that, the remaining base plate behaves as an ordinary solid.
            if (health > 0)
            {
                SetHealth(health - 1, player);
                return DashCollisionResults.Rebound;
            }
            return DashCollisionResults.NormalCollision;
        }

        /// <summary>
        /// Does the horizontal move itself, including carrying riders and pushing actors. Riders
        /// are gathered before X changes, so riding is judged at the old position, and the list is
        /// cleared at the end.
        /// </summary>
        public override void MoveHExact(int move)
        {
            GetRiders();
            Player player = Scene.Tracker.GetEntity<Player>();
            // The player is moved down one pixel before the crystal moves when three things hold:
            // the player holds and moves in the direction of travel, is not riding, and would
            // overlap the crystal's new spot raised by one pixel.
            if (player != null && Input.MoveX.Value == Math.Sign(move) && Math.Sign(player.Speed.X) == Math.Sign(move) && !riders.Contains(player) && CollideCheck(player, Position + Vector2.UnitX * move - Vector2.UnitY))
            {
                player.MoveV(1f);
            }

            X += move;
            if (Collidable)
            {
                foreach (Actor actor in Scene.Tracker.GetEntities<Actor>())
                {
                    if (!actor.AllowPushing)
                    {
                        continue;
                    }

                    bool collidable = actor.Collidable;
                    actor.Collidable = true;
                    if (!actor.TreatNaive && CollideCheck(actor, Position))
                    {
                        // The crystal is made non-collidable while it moves an actor, so the actor
                        // does not stop against the crystal itself. The actor's squish callback
                        // runs if it is crushed against something else.
                        Collidable = false;
                        actor.MoveHExact(move, actor.SquishCallback, this);
                        actor.LiftSpeed = LiftSpeed;
                        Collidable = true;
                    }
                    else if (riders.Contains(actor))
                    {
                        // Riders that do not overlap are carried the same distance, and naive
                        // actors are shifted without collision.
                        Collidable = false;
                        if (actor.TreatNaive)
                        {
                            actor.NaiveMove(Vector2.UnitX * move);
                        }
                        else
                        {
                            actor.MoveHExact(move);
                        }

                        actor.LiftSpeed = LiftSpeed;
                        Collidable = true;
                    }

                    actor.Collidable = collidable;
                }
            }

            riders.Clear();
        }

        public override void MoveVExact(int move)
        {
            // Works like the horizontal move but without the player nudge. Riders are gathered at
            // the old Y, overlapping actors are pushed with their squish callback, and riders are
            // carried along.
            GetRiders();
            Y += move;
            if (Collidable)
            {
                foreach (Actor actor in Scene.Tracker.GetEntities<Actor>())
                {
                    if (!actor.AllowPushing)
                    {
                        continue;
                    }

                    bool collidable = actor.Collidable;
                    actor.Collidable = true;
                    if (!actor.TreatNaive && CollideCheck(actor, Position))
                    {
                        Collidable = false;
                        actor.MoveVExact(move, actor.SquishCallback, this);
                        actor.LiftSpeed = LiftSpeed;
                        Collidable = true;
                    }
                    else if (riders.Contains(actor))
                    {
                        Collidable = false;
                        if (actor.TreatNaive)
                        {
                            actor.NaiveMove(Vector2.UnitY * move);
                        }
                        else
                        {
                            actor.MoveVExact(move);
                        }

                        actor.LiftSpeed = LiftSpeed;
                        Collidable = true;
                    }

                    actor.Collidable = collidable;
                }
            }

            riders.Clear();
        }

        #region Misc private helper things

        /// <summary>
        /// Breaks the crystal at once with no player, so no refill or power is given. Does nothing
        /// if the crystal is already broken.
        /// </summary>
        internal void Break()
        {
            SetHealth(0, null);
        }

        #endregion
    }
}
