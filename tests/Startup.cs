namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Marks a method that runs when the module loads; .NET Framework lacks the attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Tests
{
    using System.Runtime.CompilerServices;
    using ImageGlass.Base;

    internal static class Startup
    {
        /// <summary>
        /// Loads Magick.NET's native library and GDI+ before any test uses either.
        /// </summary>
        [ModuleInitializer]
        internal static void Load() => MagickNative.Load();
    }
}
