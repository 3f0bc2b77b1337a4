using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.BonkersCave.Entities
{
    /// <summary>
    /// Gives the entity a power-up that lets it shoot powered blasts
    /// </summary>
    internal class PowerComponent : Component
    {
        /// <summary>
        /// Tracks the player's lighting and single powered shot, dimming the level while the shot
        /// is held.
        /// </summary>
        public bool HasCrystalPower { get; private set; } = false;
        private Level level;

        /// <summary>
        /// Alpha the level had before power was given; restored on removal and used as the
        /// unpowered end of the fade.
        /// </summary>
        private float lightAlpha = 0.95f;
        private float lightAlphaWithPower = 0.7f;
        private float lightFadeLerp = 0f;
        private const float fadeTimeScale = 1.5f;
        private float TargetLightAlpha => HasCrystalPower ? lightAlphaWithPower : lightAlpha;
        /// <summary>
        /// Eased blend between the normal and powered alpha; at lightFadeLerp 0.5 it is halfway,
        /// 0.825 with the defaults.
        /// </summary>
        private float CurrentLightFade => Calc.LerpClamp(lightAlpha, lightAlphaWithPower, Ease.CubeInOut(lightFadeLerp));

        /// <summary>
        /// Starts inactive, so Update does not run until GiveCrystalPower sets Active, which then
        /// stays true to finish the fade back.
        /// </summary>
        public PowerComponent() : base(false, false) { }

        /// <summary>
        /// The entity may already be in a level, or join one later; both paths record the level's
        /// lighting.
        /// </summary>
        public override void Added(Entity entity)
        {
            base.Added(entity);
            Level l = entity.Scene as Level;
            if (l != null) InitializeLevelInfo(l);
        }

        public override void EntityAdded(Scene scene)
        {
            base.EntityAdded(scene);
            Level l = scene as Level;
            if (l != null) InitializeLevelInfo(l);
        }

        public override void Removed(Entity entity)
        {
            base.Removed(entity);
            RestoreLevelInfo();
        }

        public override void EntityRemoved(Scene scene)
        {
            base.EntityRemoved(scene);
            RestoreLevelInfo();
        }

        public override void Update()
        {
            base.Update();
            if (level != null)
            {
                // Fade lighting
                lightFadeLerp = Calc.Approach(lightFadeLerp, HasCrystalPower ? 1 : 0, Engine.DeltaTime * fadeTimeScale);
                SetLightAlpha(level, CurrentLightFade);
                if (HasCrystalPower)
                {
                    // Particles.
                    level.ParticlesBG.Emit(P_Powered, 2, Entity.Center, Vector2.One * 8f);
                }
            }
        }

        /// <summary>
        /// Remembers the level and its current lighting
        /// </summary>
        private void InitializeLevelInfo(Level l)
        {
            // Callers already skip null, so this branch only restores lighting if that check ever
            // changes.
            if (l == null)
            {
                RestoreLevelInfo();
                return;
            }
            level = l;
            lightAlpha = level.Lighting.Alpha;
        }

        /// <summary>
        /// Restores lighting back to normal
        /// </summary>
        private void RestoreLevelInfo()
        {
            if (level == null) return;
            SetLightAlpha(level, lightAlpha);
        }


        /// <summary>
        /// Provide the player with the ability to fire a powered blast
        /// </summary>
        public void GiveCrystalPower()
        {
            // Repeat grants do nothing while holding power, so the saved alpha is not overwritten
            // by the dimmed value.
            if (HasCrystalPower) return;
            // Needs the level to have been recorded first, otherwise this throws. While the light
            // still fades back from the last power, the saved normal alpha is kept.
            if (lightFadeLerp <= 0f)
                lightAlpha = level.Lighting.Alpha;
            Active = true;
            HasCrystalPower = true;
            // Play sound
            Audio.Play("event:/game/05_mirror_temple/seeker_playercontrolstart");
        }


        /// <summary>
        /// Fire the player's attack
        /// </summary>
        /// <param name="dir">The direction to shoot in</param>
        public void UseCrystalPower(Vector2 dir)
        {
            if (HasCrystalPower)
            {
                Scene?.Add(new PowerBlast(Entity.Center, dir, friendly: true));
                // The power is used up only when a blast is actually fired; with no Scene nothing
                // is fired and the power is lost.
                HasCrystalPower = false;
            }
        }

        private void SetLightAlpha(Level level, float val)
        {
            if (level == null) return;
            level.Lighting.Alpha = val;
            // The session offset is kept in step with the alpha, so the change stays recorded in
            // the session.
            level.Session.LightingAlphaAdd = val - level.BaseLightingAlpha;
        }

        private static ParticleType P_Powered = new ParticleType
        {
            Source = GFX.Game[$"particles/fire"],
            Color = Calc.HexToColor("cc3399"),
            Color2 = Color.WhiteSmoke,
            ColorMode = ParticleType.ColorModes.Fade,
            FadeMode = ParticleType.FadeModes.Late,
            Acceleration = new Vector2(0f, -60),
            LifeMin = 1f,
            LifeMax = 1.5f,
            Size = 0.5f,
            SizeRange = 0.4f,
            Direction = -MathHelper.PiOver2,
            DirectionRange = MathHelper.Pi * 1.5f,
            SpeedMin = 20f,
            SpeedMax = 45f,
            SpeedMultiplier = 0.2f,
            ScaleOut = true
        };
    }
}
