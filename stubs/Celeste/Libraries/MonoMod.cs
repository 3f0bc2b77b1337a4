// Stand-in for the MonoMod hooking library's namespaces the mod names: DynamicData keeps named values per object.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace MonoMod.Utils
{
    public class DynamicData
    {
        private static readonly ConditionalWeakTable<object, DynamicData> all = new();

        public Dictionary<string, object> Data { get; } = new();

        public static DynamicData For(object obj) => all.GetValue(obj, _ => new DynamicData());

        public T Get<T>(string name) => Data.TryGetValue(name, out object value) ? (T)value : default;

        public void Set(string name, object value) => Data[name] = value;
    }
}

namespace MonoMod.RuntimeDetour
{
    // The mod only writes `using MonoMod.RuntimeDetour;`; a namespace needs a type to exist.
    internal class Placeholder
    {
    }
}
