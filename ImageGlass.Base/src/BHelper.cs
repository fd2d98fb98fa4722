namespace ImageGlass.Base;

using System.Drawing;
using DirectN;

/// <summary>
/// Bitmap and colour helpers
/// </summary>
public static class BHelper
{
    /// <summary>
    /// Makes a bitmap source that reads the bitmap without owning it, so disposing it leaves the
    /// bitmap usable.
    /// </summary>
    public static WicBitmapSource ToWicBitmapSource(Bitmap bmp)
    {
        return new WicBitmapSource(bmp);
    }

    /// <summary>
    /// Gets the colour with its alpha replaced.
    /// </summary>
    public static Color WithAlpha(this Color color, int alpha)
    {
        return Color.FromArgb(alpha, color);
    }

    /// <summary>
    /// Gets black or white, whichever stands out against the colour, at the given alpha.
    /// </summary>
    public static Color InvertBlackOrWhite(this Color color, int alpha)
    {
        var luminance = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
        return Color.FromArgb(alpha, luminance > 127.5 ? Color.Black : Color.White);
    }
}
