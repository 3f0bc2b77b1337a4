// Stand-in for the mod loader (Everest): creates the mod's modules, loads its folder and builds its entities by name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Celeste.Mod.Entities;
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod
{
    public static class Everest
    {
        public static readonly List<EverestModule> Modules = new();

        // [CustomEntity] name -> entity class, from the loaded mod assembly.
        public static readonly Dictionary<string, Type> EntityTypes = new();

        public static string ModFolder;

        // Creates each module in the assembly with its settings and session, loads the mod folder's graphics and
        // dialog, then calls each module's Load().
        public static void Load(Assembly modAssembly, string modFolder = null)
        {
            ModFolder = modFolder ?? FindModFolder();
            foreach (Type type in modAssembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(EverestModule)) && !type.IsAbstract)
                {
                    var module = (EverestModule)Activator.CreateInstance(type, true);
                    if (module.SettingsType != null)
                        module._Settings = (EverestModuleSettings)Activator.CreateInstance(module.SettingsType, true);
                    NewSession(module);
                    Modules.Add(module);
                }
                foreach (CustomEntityAttribute attribute in type.GetCustomAttributes<CustomEntityAttribute>())
                    foreach (string id in attribute.IDs)
                        EntityTypes[id.Trim()] = type;
            }
            GFX.Load(ModFolder);
            Dialog.Load(ModFolder);
            foreach (EverestModule module in Modules)
                module.Load();
        }

        public static void Unload()
        {
            foreach (EverestModule module in Modules)
                module.Unload();
            Modules.Clear();
            EntityTypes.Clear();
        }

        public static void NewSession(EverestModule module)
        {
            if (module.SessionType != null)
                module._Session = (EverestModuleSession)Activator.CreateInstance(module.SessionType, true);
        }

        // The folder holding everest.yaml, looked for upwards from the current directory and from the program's own.
        public static string FindModFolder()
        {
            foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
            {
                for (DirectoryInfo dir = new(start); dir != null; dir = dir.Parent)
                {
                    if (File.Exists(Path.Combine(dir.FullName, "everest.yaml")))
                        return dir.FullName;
                }
            }
            throw new DirectoryNotFoundException("no everest.yaml above the current or the program's directory");
        }

        private static readonly Type[][] constructorForms =
        {
            new[] { typeof(EntityData), typeof(Vector2), typeof(EntityID) },
            new[] { typeof(EntityData), typeof(Vector2) },
            new[] { typeof(Vector2) },
            Type.EmptyTypes,
        };

        // Builds a mod entity by its [CustomEntity] name through the first constructor that fits; null when it cannot.
        public static Entity CreateEntity(EntityData data, Vector2 offset)
        {
            if (!EntityTypes.TryGetValue(data.Name, out Type type))
                return null;
            foreach (Type[] form in constructorForms)
            {
                ConstructorInfo constructor = type.GetConstructor(form);
                if (constructor == null)
                    continue;
                object[] args = form.Length switch
                {
                    3 => new object[] { data, offset, new EntityID(data.Level.Name, data.ID) },
                    2 => new object[] { data, offset },
                    1 => new object[] { data.Position + offset },
                    _ => Array.Empty<object>(),
                };
                try
                {
                    return (Entity)constructor.Invoke(args);
                }
                catch (TargetInvocationException e)
                {
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                }
            }
            return null;
        }
    }
}
