using Celeste.Mod.BonkersCave.Boss;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;

namespace Celeste.Mod.BonkersCave.Events;

/// <summary>
/// Starts the boss fight when the player walks in. A retry builds the level again, so the trigger
/// is there again and the boss starts at the phase its flags say.
/// </summary>
[CustomEntity("melvariaBonkersCave/BossStartTrigger")]
public class BossStartTrigger : Trigger
{
    public BossStartTrigger(EntityData data, Vector2 offset) : base(data, offset)
    {
    }

    public override void OnEnter(Player player)
    {
        base.OnEnter(player);
        Scene.Tracker.GetEntity<BossBonker>()?.Begin();
        RemoveSelf();
    }
}
