/*
 * Runs a solid block that moves along scripted paths, breaks under strong enough dashes and clears
 * obstacles in its way. MoveTo, SlamDirection and Follow record a start time, end time, base
 * position, base speed and target. Each Update then advances aliveTimer, and DoMovementUpdate
 * picks a curve by PieceMoveType, or the follow curve, to get this frame's goal. It moves there
 * one pixel at a time through the NEW_Move methods, breaking dash blocks, crystals and,
 * optionally, other boss blocks on the way. Being stopped by a solid calls OnMoveCollide, which
 * ends the move. Break runs its effects and OnBreak once, then removes the block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using Celeste.Mod.Code.Entities;
using Celeste.Mod.BonkersCave.Entities;

namespace Celeste.Mod.BonkersCave.Boss
{
    /// <summary>
    /// Tracked so the Tracker can list blocks; BossBlockSpawner.FindAndCreate uses this to find
    /// live blocks by tag.
    /// </summary>
    [Tracked]
    public class BossBlock : Solid
    {
        public enum MoveType
        {
            Smooth,
            Slam,
            Instant,
            Linear,
        }
        /// <summary>
        /// Length of the current move in seconds, never negative; a collision sets the end time to
        /// the moment of impact, so afterwards this is the part actually travelled.
        /// </summary>
        public float MoveTime => Calc.Clamp(moveEndTime - moveStartTime, 0, float.MaxValue);
        public Level Level { get; private set; }
        /// <summary>
        /// Progress of the current move from 0 to 1 on the block's own clock, e.g. start 2, end 3,
        /// clock 2.25 gives 0.25; when start is not before end (an instant move, Follow,
        /// StopFollow, fresh block) it reads as finished.
        /// </summary>
        private float moveLerp => moveStartTime >= moveEndTime ? 1 : Calc.ClampedMap(currentTime(), moveStartTime, moveEndTime);
        // Current time that Celeste wants to use for level logic stuff
        private float currentTime() => aliveTimer;
        /// <summary>
        /// Setting this also shows or hides the reinforced tile overlay; OnDashed and BumperEffect
        /// check it to refuse breaking.
        /// </summary>
        public bool Invincible {
            get => _invincible;
            set
            {
                reinforcedTiles.Visible = value;
                _invincible = value;
            }
        }
        public bool CollideOtherBossPieces { get; set; } = false;
        public bool Broken { get; private set; } = false;
        public string SpawnerTag { get; private set; }
        /// <summary>
        /// Cleared by DoMovementUpdate once a move reaches its end, so it must be set again for
        /// each move that should smash other boss blocks.
        /// </summary>
        public bool BreakOthersOnCollide { get; internal set; }
        public bool BreakOnImpact { get; internal set; } = false;
        public bool BreakOnFinishedMoving { get; internal set; } = false;
        public MoveType PieceMoveType = MoveType.Smooth;
        /// <summary>
        /// Called with the block and the dash speed length when a dash was too slow to break it.
        /// </summary>
        public Action<BossBlock, float> OnFailedDash;
        private Vector2 pieceSpeed = Vector2.Zero;
        private bool thisMoveCollided = false;
        private bool lastMoveCollided = false;
        private float flashLerp = 0f;
        private readonly static float flashTime = 0.5f;
        private Color flashColor = Color.Black;
        private float healthFlashLerp = 0f;
        private readonly static float healthFlashTime = 1f;
        /// <summary>
        /// Dash speed divided by health from the last failed dash; Render draws it as the red part
        /// of the health bar.
        /// </summary>
        private float healthHitPercentage = 0f;

        /// <summary>
        /// Compared against the player's speed length on each dash; it is never reduced by hits.
        /// </summary>
        private float health;
        /// <summary>
        /// moveLerp at the last movement step; DoMovementUpdate only moves when progress has passed
        /// it, and OnMoveCollide sets it to 1 to stop the move.
        /// </summary>
        private float lerpAtLastMove = 0f;

        private float moveStartTime = 0f;
        private float moveEndTime = 0f;
        /// <summary>
        /// Start of the current curve; moveBaseSpeed is its starting slope, measured per whole move
        /// (per unit of moveLerp), not per second.
        /// </summary>
        private Vector2 moveBasePos;
        private Vector2 moveBaseSpeed;
        public Vector2 TargetPosition { get; set; }

        private Entity following;
        private bool followReduceApproachTime;
        private Rectangle followBounds;
        private float followApproachTime;

        internal Action<BossBlock> OnBreak;

        float aliveTimer = 0f;

        private char tileType;
        private char reinforcedTileType;
        private TileGrid tiles;
        private TileGrid reinforcedTiles;
        bool _invincible = false;

        /// <summary>
        /// Position arrives as the top-left corner; the entity is placed at the center and the
        /// collider shifted back by half the size, so it covers the same rectangle. E.g. size 32x16
        /// at (100,50) gives Position (116,58), collider at (-16,-8) and a 4x2 tile grid.
        /// </summary>
        public BossBlock(Vector2 position, Vector2 size, float health, char tileType, char reinforcedTileType, Action<BossBlock> onBreak, string tag) : base(position + (size / 2), size.X, size.Y, false)
        {
            SpawnerTag = tag;
            // The local copy is moved to the center too, so the base and target positions below
            // match Position.
            position += size / 2;
            Collider.Position = -size / 2;

            this.OnBreak = onBreak;
            this.health = health;
            OnDashCollide = OnDashed;

            this.moveBasePos = Calc.Floor(position);
            this.moveBaseSpeed = this.pieceSpeed = Vector2.Zero;
            this.TargetPosition = Calc.Floor(position);
            this.tileType = tileType;
            // Both tile grids use one tile per 8 pixels and are offset like the collider; the
            // reinforced grid sits on top and is only visible while Invincible.
            tiles = GFX.FGAutotiler.GenerateBox(tileType, (int)size.X / 8, (int)size.Y / 8).TileGrid;
            tiles.Position -= size / 2;
            Add(tiles);

            this.reinforcedTileType = reinforcedTileType;
            reinforcedTiles = GFX.FGAutotiler.GenerateBox(this.reinforcedTileType, (int)size.X / 8, (int)size.Y / 8).TileGrid;
            reinforcedTiles.Position -= size / 2;
            reinforcedTiles.Visible = Invincible;
            Add(reinforcedTiles);
        }
        /// <summary>
        /// Level is set before base.Added; a block that was broken before being added removes
        /// itself right away.
        /// </summary>
        public override void Added(Scene scene)
        {
            Level = scene as Level;
            base.Added(scene);
            if(Broken)
            {
                RemoveSelf();   
            }
        }
        public override void Removed(Scene scene)
        {
            Level = null;
            base.Removed(scene);
            DestroyStaticMovers();
        }
        /// <summary>
        /// Does nothing on a broken block and cancels any follow. Durations under 0.015 s or
        /// Instant snap to the target and mark the move finished; otherwise the curve starts from
        /// the current floored position with the current speed. Resetting lerpAtLastMove lets
        /// DoMovementUpdate run again.
        /// </summary>
        public void MoveTo(Vector2 target, float moveTime, MoveType type)
        {
            if (Broken) return;
            PieceMoveType = type;
            following = null;
            if (moveTime < 0.015f || type == MoveType.Instant)
            {
                this.pieceSpeed = Vector2.Zero;
                this.TargetPosition = Calc.Floor(target);
                Position = Calc.Floor(target);
                // Dropping the subpixel remainder keeps a leftover fraction from shifting the
                // snapped position on the next step.
                this.movementCounter = Vector2.Zero;

                this.moveStartTime = moveEndTime = currentTime();
                this.moveBasePos = Calc.Floor(target);
                this.moveBaseSpeed = Vector2.Zero;
            }
            else
            {
                this.moveStartTime = currentTime();
                this.moveEndTime = moveStartTime + moveTime;

                this.TargetPosition = Calc.Floor(target);
                this.moveBasePos = Calc.Floor(Position);
                this.moveBaseSpeed = pieceSpeed;
            }
            lerpAtLastMove = 0;
        }
        /// <summary>
        /// Equal start and end times make moveLerp read 1, so only following keeps DoMovementUpdate
        /// moving; when reduceApproachTime is set, the approach time shrinks every frame,
        /// tightening the chase.
        /// </summary>
        public void Follow(Entity target, Rectangle bounds, float approachTime, bool reduceApproachTime = false)
        {
            this.followApproachTime = approachTime;
            followBounds = bounds;
            following = target;
            followReduceApproachTime = reduceApproachTime;
            moveEndTime = moveStartTime;
            lerpAtLastMove = 0f;
        }
        internal void StopFollow()
        {
            following = null;
            moveEndTime = moveStartTime;
            lerpAtLastMove = 0f;
        }
        /// <summary>
        /// Swaps an active follow for a smooth move to the followed entity's center, clamped to the
        /// bounds, taking the current approach time.
        /// </summary>
        internal void ConvertFollowToSmooth()
        {
            if (following == null) return;
            MoveTo(Calc.Clamp(following.Center, followBounds.Left, followBounds.Top, followBounds.Right, followBounds.Bottom), followApproachTime, MoveType.Smooth);
        }
        /// <summary>
        /// Probes forward by step, at most maxSteps times, until a hitbox shrunk by one pixel on
        /// each side overlaps a solid that CanCollideWith accepts. The shrink keeps solids that
        /// only share an edge from counting. The target is that first overlapping step, e.g. step
        /// (0,8) with a floor 20 px below stops at +24, so the slam is cut short against the floor
        /// and OnMoveCollide fires.
        /// </summary>
        public void SlamDirection(Vector2 step, float time, int maxSteps=100)
        {
            if (Broken) return;
            Collider collider = Collider;
            Collider hitbox = new Hitbox(collider.Width - 2f, collider.Height - 2f, collider.Left + 1f, collider.Top + 1f);
            Collider = hitbox;

            Vector2 pos = Position;
            int counter = 0;
            while(counter++ < maxSteps)
            {
                pos += step;
                try
                {
                    List<Entity> other = CollideAll<Solid>(pos);
                    if (other.Any(e => CanCollideWith(e as Solid))) break;
                }
                catch (Exception)
                {
                    break; // This might throw an out-of-map exception - don't actually care
                }
            }

            // The real collider must be restored before moving, or the movement would use the
            // shrunken box.
            Collider = collider;
            MoveTo(pos, time, MoveType.Slam);
        }
        public void Break(Player p, bool playsound, bool doVFX=true, bool killPlayerIfRiding=false, bool makeDebris=true)
        {
            // A block breaks once; a move that still overlaps it on a later pixel step, or an
            // impact followed by the move's end, finds it broken already.
            if (Broken) return;
            Broken = true;
            // The short freeze, shake and flash are skipped by the silent breaks from impacts,
            // finished moves and other boss blocks.
            if (doVFX)
            {
                Engine.FreezeTimer = 0.05f;
                Level?.Shake(0.2f);
                Level?.Flash(Color.Black * 0.5f, false);
            }
            if (playsound) Audio.Play("event:/game/general/wall_break_stone", Position);
            if(makeDebris)
            {
                // 24 debris pieces of the block's tile type start at random points inside its
                // bounds and are blasted away from the center; when riders are killed they fly six
                // times faster.
                for (int i = 0; i < 24; i++)
                {
                    Vector2 pos = Center + Calc.Range(Calc.Random, -Width / 2f, Width / 2f) * Vector2.UnitX + Calc.Range(Calc.Random, -Height / 2f, Height / 2f) * Vector2.UnitY;
                    Debris debris = Engine.Pooler.Create<Debris>().Init(pos, tileType, true).BlastFrom(Center);
                    if(killPlayerIfRiding)
                    {
                        debris.speed *= 6;
                    }
                    Scene?.Add(debris);
                }
            }
            if(killPlayerIfRiding)
            {
                GetPlayerRider()?.Die(Vector2.Zero, false, true);
            }
            OnBreak?.Invoke(this);
            // Only a breaking dash passes a player, so only that case refills the dash.
            p?.RefillDash();
            Components.Get<SolidOnInvinciblePlayer>()?.RemoveSelf();
            RemoveSelf();
        }
        public void Flash(Color color)
        {
            flashLerp = 1;
            flashColor = color;
        }
        /// <summary>
        /// A dash breaks the block when the player's speed length reaches health. Otherwise the
        /// flash runs from white toward red with the ratio, e.g. health 300 and speed 240 give 0.8,
        /// clamped 0.8 + 0.5 to full red, and the bar shows 80%. The collision result is the same
        /// in every case.
        /// </summary>
        private DashCollisionResults OnDashed(Player player, Vector2 direction)
        {
            float dashSpeedLength = player.Speed.Length();
            if (Invincible)
            {
                Audio.Play("event:/game/05_mirror_temple/seeker_hit_lightwall", Position);
                Flash(Color.AliceBlue*0.5f);
            }
            else if(dashSpeedLength >= health)
            {
                Break(player, true, true, false, true);
            }
            else
            {
                Audio.Play("event:/game/05_mirror_temple/seeker_hit_lightwall", Position);
                Flash(Color.Lerp(Color.White, Color.Red, Calc.Clamp((dashSpeedLength / health) + 0.5f, 0, 1)) * 0.5f);
                healthFlashLerp = 1;
                healthHitPercentage = dashSpeedLength / health;
                OnFailedDash?.Invoke(this, dashSpeedLength);
            }
            return DashCollisionResults.NormalCollision;
        }
        /// <summary>
        /// The flash covers the collider and fades over flashTime. The health bar is an 8 px strip
        /// inset 4 px from the sides: green base, red part filling from the right by
        /// healthHitPercentage. Alpha is healthFlashLerp times 3, clamped, so it stays solid until
        /// the last third, e.g. 0.2 gives 0.6.
        /// </summary>
        public override void Render()
        {
            base.Render();
            if(flashLerp > 0)
            {
                Draw.Rect(Collider, flashColor * flashLerp);
            }
            if(healthFlashLerp > 0)
            {
                float left = Left + 4;
                float right = Right - 4;
                float top = CenterY - 4;
                float bottom = CenterY + 4;
                float widthHp = (right - left) * healthHitPercentage;
                float lerp = Calc.Clamp(healthFlashLerp * 3, 0, 1);
                Draw.Rect(left, top, right - left, bottom - top, Color.Green * lerp);
                Draw.Rect(right - widthHp, top, widthHp, bottom - top, Color.Lerp(Color.Red, Color.DarkRed, healthFlashLerp) * lerp);
                Draw.HollowRect(left, top, right - left, bottom - top, Color.Silver * lerp);
            }
        }
        // This gets called every frame that we try to move but get blocked by a wall
        // (so it might get called over and over).
        private void OnMoveCollide(Vector2 direction, Vector2 distance, Platform other)
        {
            if (Broken) return;
            thisMoveCollided = true;
            // Only the first frame of a blocked run does the rest; lastMoveCollided is also set at
            // once, so a vertical hit in the same frame as a horizontal one is ignored.
            if (lastMoveCollided) return;
            lastMoveCollided = true;

            if(PieceMoveType == MoveType.Slam)
            {
                Audio.Play("event:/game/general/fallblock_impact", Position);
                Level?.Shake(0.2f);
            }
            // Setting the end time to now makes moveLerp 1 and lerpAtLastMove 1, so
            // DoMovementUpdate stops moving and runs its end-of-move checks in the same call; a
            // follow is not cancelled.
            pieceSpeed = Vector2.Zero;
            moveEndTime = currentTime();
            lerpAtLastMove = 1f;
            Position = Calc.Floor(Position);
            TargetPosition = Calc.Floor(Position);
            movementCounter = Vector2.Zero;
            Flash(Color.SlateGray * 0.5f);
            if (BreakOnImpact) Break(null, true, false, false, true);
        }

        /// <summary>
        /// base.Update runs first; once broken, the clock, movement and flash fades all stop.
        /// </summary>
        public override void Update()
        {
            base.Update();

            if(Broken) return;
            aliveTimer += Engine.DeltaTime;
            DoMovementUpdate();
            if(flashLerp > 0)
            {
                flashLerp -= Engine.DeltaTime / flashTime;
            }
            if(healthFlashLerp > 0)
            {
                healthFlashLerp -= Engine.DeltaTime / healthFlashTime;
            }
        }
        /// <summary>
        /// Moves only when progress has advanced or a follow is active, and skips goals closer than
        /// 0.1 px. The horizontal and vertical parts move separately, so a block stopped on one
        /// axis still slides on the other. The end-of-move check also runs while idle, so
        /// BreakOnFinishedMoving breaks a block on its next update unless a move is in progress.
        /// </summary>
        public void DoMovementUpdate()
        {
            if (lerpAtLastMove < moveLerp || following != null)
            {
                Vector2 target = UpdateSpeedPosition();
                if ((target - Position).LengthSquared() > 0.01f)
                {
                    thisMoveCollided = false;
                    NEW_MoveHCollideSolids(target.X - Position.X, true, OnMoveCollide);
                    NEW_MoveVCollideSolids(target.Y - Position.Y, true, OnMoveCollide);
                    lastMoveCollided = thisMoveCollided;
                }
                lerpAtLastMove = moveLerp;
            }
            if (moveLerp >= 1f)
            {
                BreakOthersOnCollide = false;
                if (BreakOnFinishedMoving)
                {
                    Break(null, false, false, false, false);
                }
            }
        }
        /// <summary>
        /// Returns where the block should be now; the Smooth and Follow curves also update
        /// pieceSpeed as they go.
        /// </summary>
        public Vector2 UpdateSpeedPosition()
        {
            // Follow has a priority over any other type
            if(following != null)
            {
                return UpdateSpeedPosition_Follow();
            }
            else switch (PieceMoveType)
            {
                case MoveType.Slam:
                    return UpdateSpeedPosition_Slam();
                case MoveType.Smooth:
                    return UpdateSpeedPosition_Smooth();
                case MoveType.Instant:
                    return UpdateSpeedPosition_Instant();
                case MoveType.Linear:
                    return UpdateSpeedPosition_Linear();
                default:
                    return Position;
            }
        }
        /// <summary>
        /// Cubic Hermite curve from moveBasePos with slope moveBaseSpeed to TargetPosition with
        /// slope zero, so it eases in. E.g. base 0, target 10, speed 0: a = -20, b = 30, and t =
        /// 0.5 gives -2.5 + 7.5 = 5.
        /// </summary>
        private Vector2 UpdateSpeedPosition_Smooth()
        {
            float t = moveLerp;
            Vector2 a = moveBaseSpeed + 2 * (moveBasePos - TargetPosition);
            Vector2 b = 3 * (TargetPosition - moveBasePos) - 2 * moveBaseSpeed;
            Vector2 c = moveBaseSpeed;
            Vector2 d = moveBasePos;

            float t2 = t * t;
            float t3 = t2 * t;
            pieceSpeed = 3 * a * t2 + 2 * b * t + c;
            return a * t3 + b * t2 + c * t + d;
        }
        /// <summary>
        /// Quadratic that starts at moveBasePos with slope moveBaseSpeed and ends on
        /// TargetPosition, accelerating into it. From rest, half the time covers a quarter of the
        /// distance.
        /// </summary>
        private Vector2 UpdateSpeedPosition_Slam()
        {
            float t = moveLerp;
            Vector2 a = (TargetPosition - moveBasePos) - moveBaseSpeed;
            Vector2 b = moveBaseSpeed;
            Vector2 c = moveBasePos;

            float t2 = t * t;
            return a * t2 + b * t + c;
        }
        /// <summary>
        /// Constant speed from the base to the target over the move time.
        /// </summary>
        private Vector2 UpdateSpeedPosition_Linear()
        {
            return Vector2.Lerp(moveBasePos, TargetPosition, moveLerp);
        }
        private Vector2 UpdateSpeedPosition_Instant()
        {
            return TargetPosition;
        }
        /// <summary>
        /// Builds a fresh Hermite step every frame from the current position and speed toward the
        /// followed center clamped to followBounds, evaluated at t = frame time / approach time, at
        /// most 1. E.g. 1/60 s and 0.5 s give t = 1/30. With reduceApproachTime, the approach time
        /// drops by one second per second toward 0.015 s.
        /// </summary>
        private Vector2 UpdateSpeedPosition_Follow()
        {
            if (following == null) return Position;
            if(followReduceApproachTime) followApproachTime = Calc.Approach(followApproachTime, 0.015f, Engine.DeltaTime);
            float t = Engine.DeltaTime / Calc.Max(Engine.DeltaTime, followApproachTime);
            Vector2 to = Calc.Clamp(following.Center, followBounds.Left, followBounds.Top, followBounds.Right, followBounds.Bottom);

            Vector2 a = pieceSpeed + 2 * (Position - to);
            Vector2 b = 3 * (to - Position) - 2 * pieceSpeed;
            Vector2 c = pieceSpeed;
            Vector2 d = Position;

            float t2 = t * t;
            float t3 = t2 * t;
            pieceSpeed = 3 * a * t2 + 2 * b * t + c;
            return a * t3 + b * t2 + c * t + d;
        }
        /// <summary>
        /// Other boss blocks stop this one only when CollideOtherBossPieces is set; dash blocks
        /// only when not moving through them; bumpers and power crystals never do; every other
        /// solid always does.
        /// </summary>
        private bool CanCollideWith(Platform solid, bool thruDashBlocks = true)
        {
            return solid is BossBlock ? CollideOtherBossPieces
                : solid is DashBlock ? !thruDashBlocks
                : !(solid is CustomCardinalBumper || solid is PowerCrystal);
        }
        /// <summary>
        /// LiftSpeed comes from the requested float move (0 when the frame time is 0). Subpixels
        /// build up in movementCounter and whole rounded pixels are moved, e.g. 0.3 + 0.4 = 0.7
        /// moves 1 px and leaves -0.3. Returns true when blocked.
        /// </summary>
        public bool NEW_MoveHCollideSolids(float moveH, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            LiftSpeed.X = Engine.DeltaTime == 0f ? 0f : (moveH / Engine.DeltaTime);
            movementCounter.X += moveH;
            int pixels = (int)Math.Round(movementCounter.X);
            if (pixels != 0)
            {
                movementCounter.X -= pixels;
                return NEW_MoveHExactCollideSolids(pixels, thruDashBlocks, onCollide);
            }
            return false;
        }
        public bool NEW_MoveVCollideSolids(float moveV, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            LiftSpeed.Y = Engine.DeltaTime == 0f ? 0f : (moveV / Engine.DeltaTime);
            movementCounter.Y += moveV;
            int pixels = (int)Math.Round(movementCounter.Y);
            if (pixels != 0)
            {
                movementCounter.Y -= pixels;
                return NEW_MoveVExactCollideSolids(pixels, thruDashBlocks, onCollide);
            }
            return false;
        }
        /// <summary>
        /// Probes one pixel ahead at a time. Every solid touching the probe is handled first: dash
        /// blocks break when moving through them, boss blocks break if BreakOthersOnCollide is set,
        /// crystals always break. Then the first blocker stops the loop. X only steps temporarily
        /// for probing and is restored, so MoveHExact moves the counted pixels in one call.
        /// </summary>
        public bool NEW_MoveHExactCollideSolids(int moveH, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            float movedXPre = X;
            int sign = Math.Sign(moveH);
            int moved = 0;
            Solid exactHit = null;
            while (moveH != 0)
            {
                IEnumerable<Solid> hits = CollideAll<Solid>(Position + Vector2.UnitX * sign).Cast<Solid>();
                foreach (Solid s in hits)
                {
                    if(thruDashBlocks && s is DashBlock)
                    {
                        DashBlock db = (DashBlock)s;
                        db.Break(Center, Vector2.UnitX * sign, true, true);
                        Level?.Shake(0.2f);
                        Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
                    }
                    else if(BreakOthersOnCollide && s is BossBlock)
                    {
                        BossBlock b = (BossBlock)s;
                        b.Break(null, true, false, false, false);
                    }
                    else if(s is PowerCrystal crys)
                    {
                        crys.Break();
                    }
                }
                exactHit = hits.FirstOrDefault(e => CanCollideWith(e, thruDashBlocks));
                if (exactHit != null)
                {
                    break;
                }
                else
                {
                    moved += sign;
                    moveH -= sign;
                    X += sign;
                }
            }
            X = movedXPre;
            MoveHExact(moved);
            if (exactHit != null)
            {
                // Passes the direction, the distance actually moved and the solid that stopped the
                // block.
                onCollide?.Invoke(Vector2.UnitX * sign, Vector2.UnitX * moved, exactHit);
            }
            return exactHit != null;
        }
        /// <summary>
        /// Matches the horizontal version, except that power crystals are not broken here and a
        /// jump-through also stops downward moves.
        /// </summary>
        public bool NEW_MoveVExactCollideSolids(int moveV, bool thruDashBlocks, Action<Vector2, Vector2, Platform> onCollide = null)
        {
            float movedYPre = Y;
            int sign = Math.Sign(moveV);
            int moved = 0;
            Platform exactHit = null;
            while (moveV != 0)
            {
                // Solids only; a jump-through is checked further down, and only when moving down
                // into it from outside.
                IEnumerable<Platform> hits = CollideAll<Solid>(Position + Vector2.UnitY * sign).Cast<Platform>();
                if(thruDashBlocks)
                {
                    foreach (Platform p in hits)
                    {
                        if (p is DashBlock)
                        {
                            DashBlock db = (DashBlock)p;
                            db.Break(Center, Vector2.UnitY * sign, true, true);
                            Level?.Shake(0.2f);
                            Input.Rumble(RumbleStrength.Light, RumbleLength.Medium);
                        }
                    }
                }
                if(BreakOthersOnCollide)
                {
                    foreach(Solid s in hits.Cast<Solid>())
                    {
                        if(s is BossBlock)
                        {
                            BossBlock b = (BossBlock)s;
                            b.Break(null, true, false, false, false);
                        }
                    }
                }
                exactHit = hits.FirstOrDefault(e => CanCollideWith(e, thruDashBlocks));
                if (exactHit != null)
                {
                    break;
                }
                else if(moveV > 0)
                {
                    exactHit = CollideFirstOutside<JumpThru>(Position + Vector2.UnitY * sign);
                    if (exactHit != null)
                    {
                        break;
                    }
                }
                moved += sign;
                moveV -= sign;
                Y += sign;
            }
            Y = movedYPre;
            MoveVExact(moved);
            if (exactHit != null)
            {
                onCollide?.Invoke(Vector2.UnitY * sign, Vector2.UnitY * moved, exactHit);
            }
            return exactHit != null;
        }

        /// <summary>
        /// Returns false and leaves the block whole while it is Invincible; otherwise breaks it
        /// with effects and debris and returns true.
        /// </summary>
        internal bool BumperEffect(bool playsound)
        {
            if (Invincible) return false;
            Break(null, playsound, true, false, true);
            return true;
        }
    }
}
