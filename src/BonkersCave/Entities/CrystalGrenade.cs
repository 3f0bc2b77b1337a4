/*
 * Moves a projectile along a quadratic curve from its start to a target in MoveTime seconds,
 * spinning as it goes. It explodes at the end of the path, on touching a Solid or on touching the
 * player. Boom adds a small Shockwave and a sound, which is quieter when Quiet is set, and then
 * removes the grenade.
 */
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Monocle;
namespace Celeste.Mod.BonkersCave.Entities;

[CustomEntity("melvariaBonkersCave/CrystalGrenade")]
public class CrystalGrenade : Entity {
    private static readonly float spinSpeed = 10f;
    private static readonly float radius = 16f;
    /// <summary>
    /// Holds 1 until Path is assigned; the setter replaces it with the measured curve length.
    /// </summary>
    private float _pathLength = 1f;
    public SimpleCurve Path {
        get => this._path;

        private set {
            this._path = value;
            // Approximates the arc length from 16 samples along the curve.
            this._pathLength = this._path.GetLengthParametric(16);
        }
    }

    public float Speed { get; init; } = 200f;

    /// <summary>
    /// How long it takes to reach the target (seconds)
    /// </summary>
    public float MoveTime => this._pathLength / this.Speed;

    public bool Quiet { get; internal set; }

    private SimpleCurve _path;
    private Sprite sprite;
    private float timer = 0f;

    public CrystalGrenade(Vector2 pos, Vector2 target, Vector2 bezierPoint, float speed = 200f) : base(pos) {
        this.Speed = speed;
        this.Add(this.sprite = GFX.SpriteBank.Create("melvariaBonkersCaveCrystalGrenade"));
        // A 12-pixel hit circle, smaller than the 16-pixel blast radius.
        this.Collider = new Circle(radius - 4f);
        this.Add(new PlayerCollider(this.OnPlayerCollide));
        this.Path = new SimpleCurve(pos, target, bezierPoint);
    }

    /// <summary>
    /// From a level: the target is the first node and the curve point the second.
    /// </summary>
    public CrystalGrenade(EntityData data, Vector2 offset)
        : this(data.Position + offset, data.Nodes[0] + offset, data.Nodes[1] + offset, data.Float("speed", 200f)) {
    }

    public override void Update() {
        base.Update();
        if (this.timer < this.MoveTime) {
            this.timer += Engine.DeltaTime;
            // Reaching the end detonates at the previous position, without a final move onto the
            // target.
            if (this.timer >= this.MoveTime) {
                this.Boom();
                return;
            }
            float lerp = this.timer / this.MoveTime;
            // Progress is the curve parameter rather than distance travelled, so only the total
            // duration follows Speed.
            this.Position = this.Path.GetPoint(lerp);
            this.sprite.Rotation += CrystalGrenade.spinSpeed * Engine.DeltaTime;

            // Hit a solid?
            if (this.CollideCheck<Solid>()) {
                this.Boom();
                return;
            }
        }
    }

    public void OnPlayerCollide(Player p) {
        this.Boom();
    }

    public void Boom() {
        this.Scene.Add(new Shockwave(this.Position, Shockwave.Variant.Small, true, CrystalGrenade.radius, this.Quiet));
        EventInstance boom = Audio.Play("event:/new_content/game/10_farewell/puffer_splode", this.Position);
        // A Quiet grenade plays its explosion at 0.6 volume and passes Quiet on to the Shockwave.
        if (this.Quiet) {
            boom.setVolume(0.6f);
        }
        this.RemoveSelf();
    }
}
