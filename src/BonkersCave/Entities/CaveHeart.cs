/*
 * Implements a heart that bounces the player on touch and, when dash-attacked, runs a one-time
 * collection sequence. OnPlayer either bounces the player or calls Collect, which disables
 * collision and starts CollectRoutine on raw delta time. That routine locks pausing and mutes
 * music. It clears crystal spinners and freezes and zooms the camera. It starts every
 * BossBlockSpawner and slows time to zero while darkening the level, then restores time and drops
 * the player into the fall state. Lighting values captured in Added and the music snapshot taken
 * in stopMusic are both restored by Removed and SceneEnd. Afterwards, DeathAction runs
 * EndingRoutine, which fades out and completes the area.
 */
using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.Code;
using Celeste.Mod.Entities;
using FMOD.Studio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Monocle;
using MonoMod.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Celeste.Mod.BonkersCave.Entities;

[CustomEntity("melvariaBonkersCave/CaveHeart")]
public class CaveHeart : Entity {
    private Sprite sprite;
    private Sprite white;
    private Wiggler moveWiggler;
    private Wiggler ScaleWiggler;
    private Vector2 moveWiggleDir;
    private float timer;
    private float bounceSfxDelay;
    private PlayerCollider playerCollider;
    private bool collecting;
    /// <summary>
    /// Mute snapshot held from stopMusic until resumeMusic releases it; null whenever no snapshot
    /// is held.
    /// </summary>
    private EventInstance pauseMusicSnapshot;
    /// <summary>
    /// Lighting.Alpha and Session.LightingAlphaAdd as they were when the heart was added, written
    /// back on Removed and SceneEnd so the darkening from the collection sequence does not outlive
    /// the entity.
    /// </summary>
    private float levelBaseDarknessAlpha;
    private float levelBaseBloom;

    /// <summary>
    /// The id is not used; sprite, collider and wigglers are all built in Awake.
    /// </summary>
    public CaveHeart(EntityData data, Vector2 position, EntityID id) : base(data.Position + position) { }

    public override void Awake(Scene scene) {
        base.Awake(scene);
        collecting = false;
        Add(sprite = GFX.SpriteBank.Create("heartgem3"));
        sprite.Play("spin", restart: false, randomizeFrame: false);
        // Runs each time an animation loops; only the spin animation, and only while visible,
        // produces the pulse sound, scale wiggle and displacement burst.
        sprite.OnLoop = delegate (string anim) {
            if (Visible && anim == "spin") {
                Audio.Play("event:/new_content/game/10_farewell/fakeheart_pulse", Position);
                ScaleWiggler.Start();
                ((Level)Scene).Displacement.AddBurst(Position, 0.35f, 8f, 48f, 0.25f);
            }
        };
        // 16x16 box centred on Position.
        Collider = new Hitbox(16f, 16f, -8f, -8f);
        Add(playerCollider = new PlayerCollider(OnPlayer));
        moveWiggler = Wiggler.Create(0.8f, 2f);
        moveWiggler.StartZero = true;
        Add(moveWiggler);
        // Scale is 1 + f * 0.25, so a wiggle value of 1 gives 1.25x and -1 gives 0.75x.
        Add(ScaleWiggler = Wiggler.Create(0.5f, 4f, delegate (float f) {
            sprite.Scale = Vector2.One * (1f + f * 0.25f);
        }));
    }

    public override void Added(Scene scene) {
        base.Added(scene);
        if (scene is Level level) {
            levelBaseDarknessAlpha = level.Lighting.Alpha;
            levelBaseBloom = level.Session.LightingAlphaAdd;
        }
    }

    /// <summary>
    /// Releases the snapshot first so leaving mid-sequence does not keep main music muted.
    /// </summary>
    public override void Removed(Scene scene) {
        this.resumeMusic();
        base.Removed(scene);
        if (scene is Level level) {
            level.Lighting.Alpha = this.levelBaseDarknessAlpha;
            level.Session.LightingAlphaAdd = this.levelBaseBloom;
        }
    }

    public override void SceneEnd(Scene scene) {
        resumeMusic();
        base.SceneEnd(scene);
        if (scene is Level level) {
            level.Lighting.Alpha = this.levelBaseDarknessAlpha;
            level.Session.LightingAlphaAdd = this.levelBaseBloom;
        }
    }

    public void OnPlayer(Player player) {
        // Ignores touches once collection has started and while the level is frozen, such as
        // during the Celeste.Freeze calls inside CollectRoutine.
        if (collecting)
            return;
        if (((Level)Scene).Frozen) {
            return;
        }
        if (player.DashAttacking) {
            Collect(player);
        } else {
            // The collider fires on every overlapping frame, so the bounce sound is limited to
            // once per 0.1 seconds.
            if (bounceSfxDelay <= 0f) {
                Audio.Play("event:/new_content/game/10_farewell/fakeheart_bounce", Position);
                bounceSfxDelay = 0.1f;
            }
            player.PointBounce(Center);
            moveWiggler.Start();
            ScaleWiggler.Start();
            // Points from the player to the heart, falling back to straight down when the centres
            // coincide; Update offsets the sprite along it by the move wiggle times -8.
            moveWiggleDir = (Center - player.Center).SafeNormalize(Vector2.UnitY);
            Input.Rumble(RumbleStrength.Medium, RumbleLength.Medium);
        }
    }

    public override void Update() {
        base.Update();
        // Only compared against zero, so letting it go negative is harmless.
        bounceSfxDelay -= Engine.DeltaTime;
        timer += Engine.DeltaTime;
        // A 2-pixel vertical bob with a period of pi seconds, plus up to 8 pixels of bounce offset
        // from the move wiggler.
        sprite.Position = Vector2.UnitY * (float)Math.Sin(timer * 2f) * 2f + moveWiggleDir * moveWiggler.Value * -8f;
    }

    private void Collect(Player player) {
        if (collecting)
            return;
        collecting = true;
        // With collision off, OnPlayer stops firing, so neither a bounce nor a second Collect can
        // follow.
        Collidable = false;
        Level level = player.SceneAs<Level>();
        var routine = new Coroutine(this.CollectRoutine(player, level));
        // CollectRoutine drives Engine.TimeRate down to zero; with scaled delta time, its own
        // waits would then never finish.
        routine.UseRawDeltaTime = true;
        Add(routine);
    }

    private IEnumerator CollectRoutine(Player player, Level level) {
        // Pausing stays locked until the end of the routine, where PauseLock is cleared.
        level.PauseLock = true;
        this.stopMusic();

        EventInstance badelineSong = Audio.Play("event:/char/badeline/booster_final");
        badelineSong.setVolume(0f);

        Audio.Play("event:/game/06_reflection/boss_spikes_burst");

        // Remove all crystal spinners
        foreach (CrystalStaticSpinner crystal in Scene.Tracker.GetEntities<CrystalStaticSpinner>()) {
            crystal.Destroy(true);
        }

        sprite.RemoveSelf();
        Add(white = GFX.SpriteBank.Create("heartGemWhite"));
        Depth = -2000000;
        yield return null;

        Celeste.Freeze(0.2f);
        yield return null;

        white.RemoveSelf();
        // Zoom focus is the player's screen position clamped to 120..200 horizontally and 60..120
        // vertically; a player at screen (20, 150) gives (120, 120).
        Vector2 at = new(Calc.Clamp(player.X - level.Camera.X, 120f, 200f), Calc.Clamp(player.Y - level.Camera.Y, 60f, 120f));
        Add(new Coroutine(level.ZoomTo(at, 1.5f, 2f)));
        // Saved here and restored once time resumes.
        float playerOrigLightAlpha = player.Light.Alpha;
        player.Light.Alpha = 0f;

        // Shake when the blocks should be in place
        level.Shake(0.3f);
        Input.Rumble(RumbleStrength.Strong, RumbleLength.FullSecond);

        // Activate the spawners
        List<Entity> spawners = Scene.Tracker.GetEntities<BossBlockSpawner>();
        float maxDelay = 0f;
        for (int idx = 0; idx < spawners.Count; ++idx) {
            BossBlockSpawner spawner = spawners[idx] as BossBlockSpawner;
            // These coroutines use scaled delta time, so each spawner's delay stretches as
            // TimeRate falls and halts while it is zero.
            Add(new Coroutine(this.SpawnOnePiece(spawner)));
            if (spawner.Delay > maxDelay) maxDelay = spawner.Delay;
        }

        // Slow-mo toward the end
        while (Engine.TimeRate > 0f) {
            // Lowering by RawDeltaTime / 1.2 takes 1.2 real seconds to go from 1 to 0. Darkness
            // runs from the base alpha at rate 1 up to 1 at rate 0; for example, a base of 0.2 at
            // rate 0.5 gives 0.6.
            Engine.TimeRate = Calc.Approach(Engine.TimeRate, 0f, Engine.RawDeltaTime / 1.2f);
            float darkness = Calc.LerpClamp(1f, this.levelBaseDarknessAlpha, Engine.TimeRate);
            this.SetDarkness(darkness);

            yield return null;
        }

        // One second of real time, since this coroutine uses raw delta.
        yield return 1f;
        EventInstance cutscene = Audio.Play("event:/char/badeline/booster_final", this.Position);
        // FMOD timeline positions are in milliseconds.
        cutscene.setTimelinePosition(850);
        player.Light.Alpha = playerOrigLightAlpha;
        player.Speed = Vector2.Zero;
        player.Position = this.Position;
        this.SetDarkness(this.levelBaseDarknessAlpha);
        Engine.TimeRate = 1f;
        // Hands the player straight to the fall state once time resumes at normal speed.
        player.StateMachine.State = Player.StFall;
        yield return null;

        // Runs one frame after time returns to normal speed.
        player.CleanUpTriggers();
        Celeste.Freeze(0.2f);
        Input.Rumble(RumbleStrength.Strong, RumbleLength.Long);
        level.Shake();
        level.Flash(Color.Black, true);
        level.Displacement.AddBurst(player.Center, 0.6f, 8f, 64f, 0.5f);
        level.ResetZoom();
        level.PauseLock = false;
        // Forces the invincibility assist off whenever save data and its assists exist.
        if (SaveData.Instance?.Assists is not null) {
            SaveData.Instance.Assists.Invincible = false;
        }
        if (BonkersCaveModule.Session is not null) {
            // Registers DeathAction on the module session; DeathAction starts EndingRoutine, which
            // fades out and completes the area.
            BonkersCaveModule.Session.ReplaceDeathAction = this.DeathAction;
        }
    }

    private IEnumerator SpawnOnePiece(BossBlockSpawner spawner) {
        // Waits the spawner's own delay, then creates the block and waits one more frame before
        // calling SlamDirection on it.
        yield return spawner.Delay;
        BossBlock piece = spawner.Create();
        yield return null;
        piece.SlamDirection(Vector2.UnitY * 16f, 0.5f);
    }

    private void SetDarkness(float darkness) {
        Level level = SceneAs<Level>();
        level.Lighting.Alpha = darkness;
        // The added lighting is the requested darkness minus the level's base, so base plus add
        // equals the request; darkness 1 over a base of 0.1 stores 0.9.
        level.Session.LightingAlphaAdd = darkness - level.BaseLightingAlpha;
    }

    private void stopMusic() {
        // Mutes main music through a snapshot and stops all gameplay sound effects immediately.
        this.pauseMusicSnapshot = Audio.CreateSnapshot("snapshot:/music_mains_mute", true);
        Audio.BusStopAll("bus:/gameplay_sfx", true);
    }

    private void resumeMusic() {
        // Clearing the field makes a second call do nothing, so Removed and SceneEnd can both call
        // it.
        if (this.pauseMusicSnapshot != null) {
            Audio.ReleaseSnapshot(this.pauseMusicSnapshot);
            this.pauseMusicSnapshot = null;
        }
    }

    private void DeathAction() {
        Add(new Coroutine(this.EndingRoutine()));
    }

    private IEnumerator EndingRoutine() {
        Level level = SceneAs<Level>();
        FadeWipe fadeWipe = new FadeWipe(level, wipeIn: false);
        fadeWipe.Duration = 3.25f;
        // Waits for the 3.25-second fade-out; the area is then completed with its screen wipe
        // skipped, since the fade already covered the screen.
        yield return fadeWipe.Duration;

        level.CompleteArea(spotlightWipe: false, skipScreenWipe: true, skipCompleteScreen: false);
    }
}
