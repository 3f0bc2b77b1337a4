/*
 * A wobbling or fixed solid bumper that launches the player away from whichever of its four sides
 * they touch, then goes inactive for a respawn period. Each one-pixel edge collider calls OnPlayer
 * with its own launch direction, snap offset and teleport direction. OnPlayer can snap or teleport
 * the player, then hands off to CardinalLaunch and disables the bumper until Update counts
 * respawnTimer back down. A launch without matching horizontal input stores the player so that
 * OnDash can cancel the deferred boost. A fragile bumper breaks instead of reactivating, and
 * OnBreak runs after it removes itself.
 */
using Celeste.Mod.Entities;
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using System;
namespace Celeste.Mod.Code.Entities
{
    [Tracked(false)]
    [CustomEntity("melvariaBonkersCave/CustomCardinalBumper")]
    public class CustomCardinalBumper : Solid
    {
        private const float indicatorFadeTime = 1f;

        /// <summary>
        /// Only the value at construction matters, because the wobble sine is created there and
        /// UpdatePosition checks the sine rather than this flag.
        /// </summary>
        public bool Wobble;

        /// <summary>
        /// Player from the last launch whose horizontal boost was deferred; OnDash cancels that
        /// boost once and then clears this field.
        /// </summary>
        private Player player = null;
        private readonly Sprite sprite;
        private readonly VertexLight light;
        private readonly BloomPoint bloom;
        /// <summary>
        /// Seconds until the bumper reactivates; while above zero, touches are ignored.
        /// </summary>
        private float respawnTimer;
        /// <summary>
        /// Rest position captured at construction; the wobble offset and the snap positions are
        /// measured from it, not from the current Position.
        /// </summary>
        private Vector2 anchor;
        private readonly bool snapToPosition = false;
        private readonly float sideHitLift = 0.4f;
        private readonly float boostPowerScale = 1.2f;
        private readonly float power = 350f;
        private readonly float respawnTime = 0.7f;
        /// <summary>
        /// Pixels the player is moved along the touched side's outward direction; magnitudes of 0.5
        /// or less disable it, and a negative value moves them the other way.
        /// </summary>
        private readonly float teleportDistance = 0f;
        /// <summary>
        /// Radius of the DestroyField spawned on each hit; values below 1 spawn none.
        /// </summary>
        private readonly float destroyRadius = 40f;
        private float hitAnimLerp = 0f;
        private Color indicatorColor = Color.SlateBlue;
        public bool Broken { get; private set; } = false;

        private readonly SineWave wobbleSine;

        /// <summary>
        /// When set, the bumper breaks once its respawn timer expires, so it launches only once.
        /// </summary>
        private readonly bool fragile;

        /// <summary>
        /// When set, launch speed grows with the player's incoming speed instead of staying at
        /// power.
        /// </summary>
        private readonly bool preserveMomentum;

        public Action OnBreak;

        public CustomCardinalBumper(EntityData data, Vector2 offset)
          : this(data.Position + offset, Calc.HexToColor(data.Attr("radiusIndicatorColor", "6a5acd")), data.Bool("snapToPosition"), data.Float("sideHitLift", 0.4f), data.Float("power", 350f), data.Float("boostPowerScale", 1.2f), data.Float("respawnTime", 0.7f), data.Float("teleportDistance"), data.Bool("wobble"), data.Float("spinnerDestroyRadius"), data.Bool("fragile"), data.Bool("preserveMomentum"), data.Attr("sprite", "Default"))
        {
        }

        public CustomCardinalBumper(
          Vector2 pos,
          Color? _indicatorColor = null,
          bool _snapToPosition = false,
          float _sideHitLift = 0.4f,
          float _power = 350f,
          float _boostPowerScale = 1.2f,
          float _respawnTime = 0.7f,
          float _teleportDistance = 0f,
          bool _wobble = false,
          float _destroyRadius = 0f,
          bool _fragile = false,
          bool _preserveMomentum = false,
          string _sprite = "Default")
          : base(pos, 16f, 16f, false)
        {
            snapToPosition = _snapToPosition;
            sideHitLift = _sideHitLift;
            power = _power;
            boostPowerScale = _boostPowerScale;
            respawnTime = _respawnTime;
            teleportDistance = _teleportDistance;
            Wobble = _wobble;
            destroyRadius = _destroyRadius;
            // A null colour falls back to the same hex value as the map attribute's default.
            indicatorColor = _indicatorColor ?? Calc.HexToColor("6a5acd");
            fragile = _fragile;
            preserveMomentum = _preserveMomentum;
            // Keeps static movers from attaching to this solid, which can move every frame.
            AllowStaticMovers = false;
            anchor = Position;
            if (Wobble)
            {
                // Randomize gives the sine a random starting point, and UpdatePosition applies the
                // first offset before the first frame.
                Add(wobbleSine = new SineWave(0.44f, 0.0f).Randomize());
                UpdatePosition();
            }
            // The solid box spans x from -10 to 10 and y from -8 to 10. The edge boxes below sit
            // just outside it (left x -11 to -10, right x 10 to 11, top y -11 to -10, bottom y 10
            // to 11), so a player pressed against a face overlaps that side's collider.
            Collider = new Hitbox(20f, 18f, -10f, -8f);
            Collider leftSide = new Hitbox(1f, 20f, -11f, -10f);
            Collider rightSide = new Hitbox(1f, 20f, 10f, -10f);
            Collider topSide = new Hitbox(20f, 1f, -10f, -11f);
            Collider bottomSide = new Hitbox(20f, 1f, -10f, 10f);
            // With default values, a left-side hit launches along (-1, -0.4), which becomes (-350,
            // -140) at power 350: leftward and slightly up.
            Add(new PlayerCollider(p => OnPlayer(p, new Vector2(-1f, -sideHitLift), new Vector2(-15f,  6f), -Vector2.UnitX), leftSide));
            Add(new PlayerCollider(p => OnPlayer(p, new Vector2(1f,  -sideHitLift), new Vector2(14f, 6f), Vector2.UnitX), rightSide));
            // Top and bottom hits launch straight up or down; sideHitLift applies only to the side
            // hits.
            Add(new PlayerCollider(p => OnPlayer(p, new Vector2(0.0f, -1f), new Vector2(0.0f, -8f), -Vector2.UnitY), topSide));
            Add(new PlayerCollider(p => OnPlayer(p, new Vector2(0.0f, 1f), new Vector2(0.0f, 21f), Vector2.UnitY), bottomSide));
            // For example, the default sprite attribute produces the id
            // "melvariaCustomCardinalBumper_Default".
            string path = "melvariaCustomCardinalBumper_" + _sprite;
            Add(sprite = GFX.SpriteBank.Create(path));
            Add(light = new VertexLight(Color.Teal, 1f, 16, 32));
            Add(new VertexLight(Color.Orange, 1f, 16, 32));
            Add(bloom = new BloomPoint(0.5f, 16f));
            Add(new DashListener(OnDash));
        }

        public override void Update()
        {
            base.Update();
            if (hitAnimLerp > 0)
            {
                hitAnimLerp = Calc.Approach(hitAnimLerp, 0, Engine.DeltaTime / indicatorFadeTime);
            }
            // A fragile bumper breaks when the countdown crosses zero; any other bumper becomes
            // visible and collidable again.
            if (respawnTimer > 0f)
            {
                respawnTimer -= Engine.DeltaTime;
                if (respawnTimer <= 0f)
                {
                    if (fragile) 
                    {
                        Break();
                        // The entity has removed itself, so the particles and the wobble update
                        // below are skipped.
                        return;
                    }
                    light.Visible = true;
                    bloom.Visible = true;
                    Collidable = true;
                    sprite.Play("on");
                    Audio.Play("event:/game/06_reflection/pinballbumper_reset", Position);
                }
            }
            else if (Scene.OnInterval(0.05f) && Bumper.P_Ambience != null)
            {
                float direction = Calc.NextAngle(Calc.Random);
                float positionRange = 8f;
                SceneAs<Level>().Particles.Emit(Bumper.P_Ambience, 1, Center + Calc.AngleToVector(direction, positionRange), Vector2.One * 2f, direction);
            }
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (wobbleSine != null)
                Position = anchor + new Vector2(wobbleSine.Value * 3f, wobbleSine.ValueOverTwo * 2f);
        }

        private void OnPlayer(Player player, Vector2 launchVector, Vector2 snapPos, Vector2 teleDir)
        {
            // Because a hit starts the timer and turns collision off, each respawn cycle accepts
            // only one hit.
            if (respawnTimer > 0f || Broken)
                return;

            Audio.Play("event:/game/06_reflection/pinballbumper_hit", Position);
            // The timer always runs, so a respawn time of zero brings the bumper back next frame.
            respawnTimer = Math.Max(respawnTime, float.Epsilon);
            if (player != null)
            {
                if (snapToPosition)
                {
                    // Uses the anchor, not the wobbled position; for a left hit, the player lands
                    // 15 px left of and 6 px below the anchor.
                    player.Position = anchor + snapPos;
                }
                if (Math.Abs(teleportDistance) > 0.5f)
                {
                    // For example, a top hit with a distance of 24 moves the player 24 px upward
                    // before the launch.
                    player.Position += teleDir * teleportDistance;
                    SceneAs<Level>().EnforceBounds(player);
                    // Landing inside a solid after the teleport kills the player rather than
                    // leaving them embedded, and a dead player is not launched.
                    if (player.CollideFirst<Solid>() != null)
                        player.Die(teleDir);
                    SlashFx.Burst(player.Center, teleDir.Angle());
                    SceneAs<Level>().Displacement.AddBurst(player.Center, 0.2f, 4f, 32f, 0.5f);
                }
                // The bumper still deactivates below even when no launch happens.
                if (!player.Dead)
                    CardinalLaunch(player, launchVector);
            }
            sprite.Play("hit", true);
            light.Visible = false;
            bloom.Visible = false;
            Collidable = false;
            SceneAs<Level>().Displacement.AddBurst(Center, 0.3f, 8f, 32f, 0.8f);
            // The field is centred on the current, possibly wobbled, Position rather than on the
            // anchor.
            if (destroyRadius >= 1)
                Scene.Add(new DestroyField(Position, destroyRadius, indicatorColor));
        }

        public void CardinalLaunch(Player player, Vector2 launchVector)
        {
            // Clears any remaining variable-jump time before the new speed is set.
            player.varJumpTimer = 0f;
            // Entering the launch state and then returning to normal resets the current state before speed is
            // applied.
            player.StateMachine.State = Player.StLaunch;
            player.AutoJump = true;
            Input.Rumble(RumbleStrength.Strong, RumbleLength.Medium);
            // Brief hit-stop of 0.1 s on each launch.
            Celeste.Freeze(0.1f);
            // With power 350 and preserveMomentum, an incoming speed of 400 gives max(350, 400 +
            // 175) = 575, while an incoming speed of 100 gives max(350, 275) = 350.
            float speed = preserveMomentum ? Calc.Max(power, player.Speed.Length() + power/2) : power;
            Vector2 vector = launchVector * speed;
            // Math.Sign of a neutral stick is 0, so only input held toward the launch's X
            // direction scales it now; for example, (-350, -140) with left held and a scale of 1.2
            // becomes (-420, -140).
            if (Math.Abs(vector.X)>0.01f && (Math.Sign(Input.MoveX.Value) == Math.Sign(vector.X)))
            {
                vector.X *= boostPowerScale;
            }
            else
            {
                // Otherwise, the scaled X speed goes into the player's explode-launch boost fields
                // with a 0.1 s timer instead of being applied now; for top and bottom hits, that
                // speed is 0.
                player.explodeLaunchBoostTimer = 0.1f;
                player.explodeLaunchBoostSpeed = vector.X * boostPowerScale;
                this.player = player;
            }
            // The dash is refilled unless the inventory forbids refills, but stamina is always
            // refilled.
            if (!player.Inventory.NoRefills)
            {
                player.RefillDash();
            }
            SlashFx.Burst(Center, vector.Angle());
            player.RefillStamina();
            player.Speed = vector;
            player.StateMachine.State = Player.StNormal;
        }

        public void Break()
        {
            // Broken is set before removal so that OnPlayer ignores any further touch, and OnBreak
            // runs only after RemoveSelf.
            Broken = true;
            Audio.Play("event:/game/06_reflection/fall_spike_smash", Position);
            CrystalDebris.Burst(Position, Color.AliceBlue, true, 8);
            RemoveSelf();
            OnBreak?.Invoke();
        }

        private void OnDash(Vector2 vector)
        {
            if (player != null)
            {
                // A dash after a deferred-boost launch sets a negative timer to cancel that
                // pending boost, and clearing the player limits the cancel to one dash.
                player.explodeLaunchBoostTimer = -0.1f;
                player = null;
            }
        }
    }
}
