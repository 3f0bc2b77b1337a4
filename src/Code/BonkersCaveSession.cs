/*
 * Holds a one-shot callback that replaces the end of death.
 */
using System;

namespace Celeste.Mod.Code;

public class BonkersCaveSession : EverestModuleSession
{
    public Action ReplaceDeathAction;
}
