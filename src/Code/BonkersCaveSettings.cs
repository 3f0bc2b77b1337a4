namespace Celeste.Mod.Code;

public class BonkersCaveSettings : EverestModuleSettings
{
    /// <summary>
    /// Hidden from the settings menu.
    /// </summary>
    [SettingIgnore] // Left for my debug purposes
    public bool DebugVisuals { get; set; } = false;
}
