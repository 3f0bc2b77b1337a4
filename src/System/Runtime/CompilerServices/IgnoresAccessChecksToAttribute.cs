/*
 * Declares the attribute that lets the runtime skip access checks into the Celeste assembly, and
 * applies it to that assembly.
 */
using System.Runtime.CompilerServices;

[assembly: IgnoresAccessChecksTo("Celeste")]
namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName) { }
    }
}
