/*
 * Names the two orientations, vertical or horizontal, an attack indicator can take.
 */
namespace Celeste.Mod.BonkersCave.Boss;

public enum AttackIndicatorStyle
{
    Vertical,
    Horizontal,
}
