namespace Costura
{
    /// <summary>
    /// Attaches the AssemblyLoader when the module loads, before any of its types is used.
    /// </summary>
    static class ModuleInitializer
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Initialize()
        {
            AssemblyLoader.Attach();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here because net48 lacks it; the C# compiler recognizes it by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}
