/*
 * A 40 by 40 hitbox, centred 4 px below the entity position, that passes power blasts on to the
 * boss as damage.
 */
using Celeste.Mod.BonkersCave.Entities;
using Celeste.Mod.Entities;
using Monocle;
using MonoMod.Utils;
using System;
using System.Runtime.CompilerServices;
using static Celeste.Mod.BonkersCave.Boss.BossBonker;

namespace Celeste.Mod.BonkersCave.Boss
{
    [Tracked(false)]
    class BossHurtbox : Entity
    {
        public readonly Action OnDamageTaken;
        
        public BossHurtbox(Action onDamageTaken) 
        {
            OnDamageTaken = onDamageTaken;
            Collider = new Hitbox(40f, 40f, -20, -16);
        }

        /// <summary>
        /// The blast itself is not inspected; any blast counts as one hit.
        /// </summary>
        public void OnPowerBlast(PowerBlast blast)
        {
            OnDamageTaken?.Invoke();
        }
    }
}
