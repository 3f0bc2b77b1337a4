using Monocle;

namespace Celeste.Mod.BonkersCave.Components;

/// <summary>
/// Put on the player once the arena is cleared: it drops the player out of the opened room in the
/// fall state, then removes itself.
/// </summary>
public class AfterBossWinFall : Component
{
    public AfterBossWinFall() : base(true, false)
    {
    }

    public override void Update()
    {
        base.Update();
        if (Entity is not Player player || player.Scene is not Level)
            return;
        player.StateMachine.State = Player.StFall;
        RemoveSelf();
    }
}
