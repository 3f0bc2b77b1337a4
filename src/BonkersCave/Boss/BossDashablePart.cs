/*
 * A dash target that is solid only while the boss has it open: a dash into it notifies the boss,
 * switches it off, plays freeze, sound and shockwave feedback and rebounds the player. Turning it
 * on is deferred until the player no longer overlaps it.
 */
using Celeste.Mod.BonkersCave.Entities;
using Microsoft.Xna.Framework;
using Monocle;
using MonoMod.Utils;
using System;
using static Celeste.Mod.BonkersCave.Boss.BossBonker;

namespace Celeste.Mod.BonkersCave.Boss
{
    [Tracked(false)]
    class BossDashablePart : Solid
    {
        public readonly Action OnDashed;

        private bool wantsToBeCollidable = false;

        /// <summary>
        /// The 40 by 36 box is shifted by half its size so it sits centred on the given point.
        /// </summary>
        public BossDashablePart(Vector2 position, Action onDashed)
            : base(position + new Vector2(-20f,-18f), 40f, 36f, false)
        {
            OnDashed = onDashed;
            OnDashCollide = OnReceiveDashCollide;
            Collidable = false;
            wantsToBeCollidable = false;
        }

        public DashCollisionResults OnReceiveDashCollide(Player p, Vector2 dir)
        {
            OnDashed?.Invoke();
            // Collision drops right after the callback, so no further dash registers until
            // BecomeCollidable is called again.
            Collidable = false;

            Celeste.Freeze(0.05f);
            Audio.Play("event:/game/general/platform_disintegrate", Center);
            Audio.Play("event:/game/general/wall_break_dirt", Center);
            FMOD.Studio.EventInstance instance = Audio.Play("event:/game/general/debris_dirt", Center);
            instance.setVolume(4f);
            Scene.Add(new Shockwave(p.Center, Shockwave.Variant.Small, false, 24f, false));

            return DashCollisionResults.Rebound;
        }

        public override void Update()
        {
            base.Update();
            // A pending request only takes effect on a frame when the player is outside the box,
            // so the solid never appears around the player.
            if (wantsToBeCollidable && !Collidable && !CollideCheck<Player>())
            {
                Collidable = true;
                wantsToBeCollidable = false;
            }
        }

        internal void BecomeCollidable()
        {
            wantsToBeCollidable = true;
        }

        internal void BecomeNonCollidable()
        {
            wantsToBeCollidable = false;
            Collidable = false;
        }
    }
}
