// Stand-in for the mod loader's (Everest) module base classes, attributes and logger: plain, written from how the mod calls them.
using System;
using Monocle;

namespace Celeste.Mod
{
    public abstract class EverestModule
    {
        public virtual Type SettingsType => null;

        public virtual Type SessionType => null;

        public EverestModuleSettings _Settings { get; set; }

        public EverestModuleSession _Session { get; set; }

        public abstract void Load();

        public abstract void Unload();
    }

    public abstract class EverestModuleSettings
    {
    }

    public abstract class EverestModuleSession
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SettingIgnoreAttribute : Attribute
    {
    }

    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error
    }

    // Log lines go to the trace; levels are not filtered.
    public static class Logger
    {
        public static void SetLogLevel(string tagPrefix, LogLevel minimumLevel)
        {
        }

        public static void Log(LogLevel level, string tag, string message)
        {
            Engine.Trace($"{tag}: {message}");
        }
    }
}

namespace Celeste.Mod.Entities
{
    // The level entity names an entity class is built for.
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomEntityAttribute : Attribute
    {
        public string[] IDs;

        public CustomEntityAttribute(params string[] ids)
        {
            IDs = ids;
        }
    }
}
