using Celeste.Mod.BonkersCave.Boss;
using Monocle;

namespace Celeste.Mod.BonkersCave.Utils;

/// <summary>
/// Shown while the hidden DebugVisuals setting is on: draws the boss animator's nodes, and leaves
/// the level when the boss does.
/// </summary>
public class BossDebugVFX : Entity
{
    private readonly BossBonker boss;

    public BossDebugVFX(BossBonker boss)
    {
        this.boss = boss;
        Depth = -1000000;
    }

    public override void Update()
    {
        base.Update();
        if (boss.Scene != Scene)
            RemoveSelf();
    }

    public override void Render()
    {
        base.Render();
        boss.Animator.DebugRender(boss.Position);
    }
}
