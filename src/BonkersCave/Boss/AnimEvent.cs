/*
 * Pairs an Action with a Time value; both default to zero and null.
 */
using System;

namespace Celeste.Mod.BonkersCave.Boss;

internal class AnimEvent
{
    public float Time { get; set; } = 0.0f;
    public Action Action { get; set; } = null;
}
