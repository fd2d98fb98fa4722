namespace ImageGlass.Viewer;

/// <summary>
/// What the canvas shows
/// </summary>
public enum DXImageSource
{
    /// <summary>
    /// No image is set
    /// </summary>
    None,

    /// <summary>
    /// A device bitmap
    /// </summary>
    D2D1Bitmap,
}
