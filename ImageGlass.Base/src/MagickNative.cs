namespace ImageGlass.Base;

using System;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// Lets Magick.NET's native library and GDI+ share one Mono process on Linux.
/// </summary>
/// <remarks>
/// The native library holds its own copies of glib, cairo and fontconfig and exports them, and
/// Mono loads native libraries into the global scope, so whichever of it and libgdiplus comes
/// second binds to the other's copies and the process crashes. <see cref="Load"/> binds the native
/// library to its own copies first, then libgdiplus to the system's.
/// </remarks>
public static class MagickNative
{
    private const int RTLD_NOW = 2;
    private const int RTLD_GLOBAL = 0x100;

    [DllImport("libdl.so.2")]
    private static extern IntPtr dlopen(string fileName, int flags);

    /// <summary>
    /// Loads both libraries; call it once at start, before any image is read or drawn.
    /// </summary>
    public static void Load()
    {
        var arch = RuntimeInformation.ProcessArchitecture == Architecture.Arm64 ? "arm64" : "x64";
        dlopen(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"libMagick.Native-Q8-{arch}.dll.so"), RTLD_NOW);
        dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
    }
}
