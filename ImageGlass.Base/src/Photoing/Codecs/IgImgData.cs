namespace ImageGlass.Base.Photoing.Codecs;

using System.Drawing;

/// <summary>
/// Holds the decoded image that is handed to the canvas
/// </summary>
public class IgImgData
{
    /// <summary>
    /// Gets or sets the image; null for none
    /// </summary>
    public Bitmap? Image { get; set; }
}
