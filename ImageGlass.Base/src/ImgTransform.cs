namespace ImageGlass.Base;

/// <summary>
/// Transforms to apply to an image when it is shown; the canvas applies none yet.
/// </summary>
public class ImgTransform
{
}
