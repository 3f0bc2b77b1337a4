/*
 * Assembles the boss's body from a head sprite and twelve centered part images, attaches them to
 * its owning entity, and places a separate hurtbox and dashable-part entity into the level beside
 * it. Added and Removed attach and detach the same set, and the scene hooks keep the cached Level
 * in step. Each update tilts the head at random and emits head and eye particles at points derived
 * from that tilt. The break methods hide parts and scatter debris around them, and BodyDeathRou
 * spaces the torso breaks over time.
 */
using System;
using System.Collections;
using Celeste.Mod.Code.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Boss;

class BossSprite : Component
{
    public Sprite Head { get; private set; }
    public Image ShoulderL { get; private set; }
    public Image ShoulderR { get; private set; }
    public Image ChestL { get; private set; }
    public Image ChestR { get; private set; }
    public Image BodyA { get; private set; }
    public Image BodyB { get; private set; }
    public Image ArmLA { get; private set; }
    public Image ArmLB { get; private set; }
    public Image ArmRA { get; private set; }
    public Image ArmRB { get; private set; }
    public Image HandL { get; private set; }
    public Image HandR { get; private set; }

    /// <summary>
    /// Unlike the eye and top-of-head points, this offset is not rotated with the head, so the
    /// laser origin stays 12 pixels below the head center whatever the tilt.
    /// </summary>
    public Vector2 MouthLaserOffset => Vector2.UnitY * 12;
    public Vector2 MouthLaserOrigin => Entity.Position + Head.Position + MouthLaserOffset;
    /// <summary>
    /// Subtracting the rotated UnitY gives a point 16 pixels from the head center along the head's
    /// up axis; at zero rotation it is straight up, because screen Y grows downward.
    /// </summary>
    public Vector2 TopOfHead => Entity.Position + Head.Position - Calc.Rotate(Vector2.UnitY, headRotation) * 16;
    /// <summary>
    /// The eye offsets are rotated by the same angle as the head image, so particles keep coming
    /// from the drawn eyes while the head tilts.
    /// </summary>
    public Vector2 LeftEye => Entity.Position + Head.Position + Calc.Rotate(new Vector2(-7, -1), headRotation);
    public Vector2 RightEye => Entity.Position + Head.Position + Calc.Rotate(new Vector2(7, -1), headRotation);
    public Vector2 LeftHand => Entity.Position + HandL.Position;
    public Vector2 RightHand => Entity.Position + HandR.Position;

    internal BossHurtbox Hurtbox { get; private set; }
    internal BossDashablePart DashablePart { get; private set; }
    internal Random Random { get; private set; }

    private Level level;
    /// <summary>
    /// Head tilt in radians, shared by Update and the head-relative points above so emitters match
    /// what is drawn.
    /// </summary>
    private float headRotation = 0f;

    /// <summary>
    /// The parts sit at fixed offsets from the entity origin, mirrored left and right, and HandR
    /// reuses the hand texture flipped. The two callbacks are handed on to the hurtbox and the
    /// dashable part.
    /// </summary>
    public BossSprite(Action onDamageTaken, Action onDashed) : base(true, true)
    {
        Head = GFX.SpriteBank.Create("melvariaBonkersCaveBossHead");
        ShoulderL = Pc("ShoulderL00", new(-24, 12));
        ShoulderR = Pc("ShoulderR00", new(24, 12));
        ChestL = Pc("ChestL00", new(-24, 32));
        ChestR = Pc("ChestR00", new(24, 32));
        BodyA = Pc("BodyA00", new(0, 56));
        BodyB = Pc("BodyB00", new(0, 88));
        ArmLA = Pc("ArmA00", new(-72, 24));
        ArmLB = Pc("ArmB00", new(-96, 32));
        ArmRA = Pc("ArmA00", new(72, 24));
        ArmRB = Pc("ArmB00", new(96, 32));
        HandL = Pc("HandA00", new(-120, 48));
        HandR = Pc("HandA00", new(120, 48), true);
        Hurtbox = new(onDamageTaken);
        DashablePart = new(Vector2.Zero, onDashed);
    }

    internal void ReseedRandom(int seed)
    {
        Random = new(seed);
    }

    /// <summary>
    /// Halving the texture size with shifts centers the origin, so pos names the part's center; a
    /// 48x32 texture gets origin (24,16).
    /// </summary>
    private Image Pc(string sprite, Vector2 pos, bool flipX = false)
    {
        var tex = GFX.Game["objects/melvaria/BonkersCave/Boss/" + sprite];
        var ret = new Image(tex);
        ret.Origin = new(tex.Width >> 1, tex.Height >> 1);
        ret.Position = pos;
        ret.FlipX = flipX;
        return ret;
    }

    /// <summary>
    /// Components render in list order, so the body goes first and the head last to draw on top.
    /// The hurtbox and dashable part are separate entities added to the level, not to the owner.
    /// </summary>
    public override void Added(Entity entity)
    {
        base.Added(entity);
        level = entity.Scene as Level;
        entity.Add(BodyA);
        entity.Add(BodyB);
        entity.Add(ShoulderL);
        entity.Add(ShoulderR);
        entity.Add(ChestL);
        entity.Add(ChestR);
        entity.Add(ArmLA);
        entity.Add(ArmRA);
        entity.Add(ArmLB);
        entity.Add(ArmRB);
        entity.Add(HandL);
        entity.Add(HandR);
        entity.Add(Head);
        level.Add(Hurtbox);
        DashablePart.Position = entity.Position + new Vector2(-14, 60); // Position is only set when added to scene, so we can do this
        level.Add(DashablePart);
    }

    /// <summary>
    /// Detaches exactly the images attached in Added and removes the two level entities, so
    /// re-adding the component starts from a clean state.
    /// </summary>
    public override void Removed(Entity entity)
    {
        base.Removed(entity);
        level = null;
        entity.Remove(BodyA);
        entity.Remove(BodyB);
        entity.Remove(ShoulderL);
        entity.Remove(ShoulderR);
        entity.Remove(ChestL);
        entity.Remove(ChestR);
        entity.Remove(ArmLA);
        entity.Remove(ArmRA);
        entity.Remove(ArmLB);
        entity.Remove(ArmRB);
        entity.Remove(HandL);
        entity.Remove(HandR);
        entity.Remove(Head);
        Hurtbox.RemoveSelf();
        DashablePart.RemoveSelf();
    }

    public override void EntityAdded(Scene scene)
    {
        base.EntityAdded(scene);
        level = scene as Level;
    }

    public override void EntityRemoved(Scene scene)
    {
        base.EntityRemoved(scene);
        level = null;
    }

    public override void Update()
    {
        base.Update();

        // OnInterval fires on the frame that crosses each 0.17-second boundary, so the tilt jumps
        // to a new angle about six times a second, with no easing between angles.
        if (level.OnInterval(0.17f))
        {
            // Multiplying two uniform values skews the result toward zero, so small tilts are far
            // more common than large ones. With percent 0.5, SineInOut gets 0.157 and returns
            // about 0.06 radians. The largest possible tilt is about 0.22 radians, and its sign is
            // picked at random.
            float percent = Calc.NextFloat(System.Random.Shared) * Calc.NextFloat(System.Random.Shared);
            headRotation = Ease.SineInOut(percent * 0.1f * MathF.PI) * Calc.Choose(System.Random.Shared, 1, -1);
            Head.Rotation = headRotation;
        }

        // Emits two particles per frame inside a 12 by 4 box around the top of the head, using the
        // type's own upward direction.
        level?.ParticlesBG.Emit(P_HeadStuff, 2, TopOfHead, new(12, 4));

        // Direction π sends the left eye's stream to the left and direction 0 sends the right
        // eye's stream to the right.
        level?.ParticlesFG.Emit(P_EyeStream, 1, LeftEye, new(3, 2), MathF.PI);
        level?.ParticlesFG.Emit(P_EyeStream, 1, RightEye, new(3, 2), 0);
    }

    internal void ActivateCollidablePart()
    {
        DashablePart.BecomeCollidable();
    }

    internal void DeactivateCollidablePart()
    {
        DashablePart.BecomeNonCollidable();
    }

    internal void ResetSpriteAnimations()
    {
        if (Head.CurrentAnimationID == "open" || Head.CurrentAnimationID == "opened")
            Head.Play("close");
        else
            Head.Play("closed"); // This initializes the head sprite in a non-emitting state. 
    }

    internal void BreakLeftArm()
    {
        BreakAndThrowDebris(HandL);
        BreakAndThrowDebris(ArmLA);
        BreakAndThrowDebris(ArmLB);
    }

    internal void BreakRightArm()
    {
        BreakAndThrowDebris(HandR);
        BreakAndThrowDebris(ArmRA);
        BreakAndThrowDebris(ArmRB);
    }

    /// <summary>
    /// Coroutine: each float yield waits that many seconds, so the six torso pieces break over half
    /// a second, bottom body piece first.
    /// </summary>
    internal IEnumerator BodyDeathRou()
    {
        BreakAndThrowDebris(BodyB);
        yield return 0.1f;
        BreakAndThrowDebris(BodyA);
        yield return 0.1f;
        BreakAndThrowDebris(ChestL);
        yield return 0.1f;
        BreakAndThrowDebris(ShoulderR);
        yield return 0.1f;
        BreakAndThrowDebris(ShoulderL);
        yield return 0.1f;
        BreakAndThrowDebris(ChestR);
    }

    internal void BreakHead()
    {
        BreakAndThrowDebris(Head);
    }

    /// <summary>
    /// Hides the part, then spawns 24 pooled debris pieces, one per 15-degree slice of a unit
    /// circle around the part's world center, and blasts each outward from that center. Nothing
    /// happens without an image or a level.
    /// </summary>
    private void BreakAndThrowDebris(Image img)
    {
        if (img == null || level == null) return;
        img.Visible = false;
        Vector2 offset = Entity.Position + img.Position;
        const int numDebris = 24;
        for (int i = 0; i < numDebris; i++)
        {
            // Each piece gets a random angle inside its own slice; for i = 6 the base is π/2 and
            // the jitter adds up to π/12.
            Vector2 origin = offset + Calc.Rotate(Vector2.UnitX, i * MathF.Tau / numDebris + Calc.NextFloat(Calc.Random, MathF.Tau / numDebris));
            Debris dbr = Engine.Pooler.Create<Debris>().Init(origin, 'C', true);
            Scene?.Add(dbr);
            dbr.BlastFrom(offset);
        }
    }

    /// <summary>
    /// Translucent particles that fade to a darker color late in life, shrink out and accelerate
    /// upward, since negative Y is up.
    /// </summary>
    private static ParticleType P_HeadStuff = new()
    {
        Source = GFX.Game["particles/fire"],
        Color = Calc.HexToColorWithAlpha("cc3399") * 0.5f,
        Color2 = Calc.HexToColorWithAlpha("220411"),
        ColorMode = ParticleType.ColorModes.Fade,
        FadeMode = ParticleType.FadeModes.Late,
        Acceleration = new(0, -60),
        LifeMin = 1.0f,
        LifeMax = 1.5f,
        Size = 0.8f,
        SizeRange = 0.4f,
        Direction = -MathF.PI * 0.5f,
        DirectionRange = MathF.PI * 0.5f,
        SpeedMin = 5,
        SpeedMax = 15,
        SpeedMultiplier = 0.2f,
        ScaleOut = true,
    };

    /// <summary>
    /// Eye particles get their direction from each Emit call; upward acceleration bends the
    /// sideways streams up as they slow.
    /// </summary>
    private static ParticleType P_EyeStream = new()
    {
        SourceChooser = new Chooser<MTexture>(GFX.Game["particles/circle"]),
        Color = Calc.HexToColorWithAlpha("cc3399"),
        Color2 = Calc.HexToColorWithAlpha("220411"),
        ColorMode = ParticleType.ColorModes.Fade,
        FadeMode = ParticleType.FadeModes.Late,
        Acceleration = new(0, -40),
        LifeMin = 1.2f,
        LifeMax = 1.8f,
        Size = 0.7f,
        SizeRange = 0.2f,
        SpeedMin = 30,
        SpeedMax = 50,
        SpeedMultiplier = 0.2f,
        ScaleOut = true,
    };
}
