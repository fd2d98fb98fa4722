/*
 * Stand-in for the DirectN interop (Direct2D and WIC), which needs Windows and COM. It holds only
 * the types that DXHelper's signatures need, each a thin holder of a GDI+ Bitmap or nothing.
 */
namespace DirectN;

using System;
using System.Drawing;

/// <summary>
/// Stands in for the Direct2D device context that device bitmaps are made on; GDI+ needs none.
/// </summary>
public sealed class D2D1DeviceContext
{
}

/// <summary>
/// Stands in for a WIC bitmap source: reads a GDI+ bitmap that its caller owns.
/// </summary>
public sealed class WicBitmapSource : IDisposable
{
    /// <summary>
    /// Gets the bitmap that is read
    /// </summary>
    public Bitmap Bitmap { get; }

    public WicBitmapSource(Bitmap bitmap)
    {
        Bitmap = bitmap;
    }

    /// <summary>
    /// Leaves the bitmap to its owner; device bitmaps made from this source hold their own copy.
    /// </summary>
    public void Dispose()
    {
    }
}

/// <summary>
/// Stands in for a Direct2D device bitmap: owns a GDI+ bitmap.
/// </summary>
public sealed class D2D1Bitmap : IDisposable
{
    /// <summary>
    /// Gets the held bitmap
    /// </summary>
    public Bitmap Bitmap { get; }

    public D2D1Bitmap(Bitmap bitmap)
    {
        Bitmap = bitmap;
    }

    public void Dispose()
    {
        Bitmap.Dispose();
    }
}
