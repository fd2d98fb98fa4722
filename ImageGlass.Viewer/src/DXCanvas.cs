namespace ImageGlass.Viewer;

using System.Drawing.Drawing2D;
using D2Phap;
using DirectN;
using ImageGlass.Base;
using ImageGlass.Base.Photoing.Codecs;

/// <summary>
/// Image canvas: shows the whole image fitted in the control, aspect kept and centred.
/// </summary>
public class DXCanvas : DXControl
{
    /// <summary>
    /// Device bitmap of the image, made once in SetImage.
    /// </summary>
    private D2D1Bitmap? _imageBitmap;

    /// <summary>
    /// Gets what the canvas shows; None until an image is set
    /// </summary>
    public DXImageSource Source { get; private set; } = DXImageSource.None;

    /// <summary>
    /// Gets the zoom factor: screen pixels per image pixel
    /// </summary>
    public float ZoomFactor { get; private set; } = 1;

    /// <summary>
    /// Gets the part of the image that is shown, in image coordinates
    /// </summary>
    public RectangleF ImageSourceBounds { get; private set; }

    /// <summary>
    /// Gets where the image is drawn, in client coordinates
    /// </summary>
    public RectangleF ImageDestBounds { get; private set; }

    /// <summary>
    /// Gets the interpolation for the current zoom: smooth when shrinking, sharp pixels when enlarging
    /// </summary>
    public InterpolationMode CurrentInterpolation => ZoomFactor < 1 ? InterpolationMode.HighQualityBicubic : InterpolationMode.NearestNeighbor;

    /// <summary>
    /// Gets or sets the heading of the message box
    /// </summary>
    public string TextHeading { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the corner radius of the message box
    /// </summary>
    public float MessageBorderRadius { get; set; } = 6;

    /// <summary>
    /// Gets or sets the accent colour
    /// </summary>
    public Color AccentColor { get; set; } = Color.FromArgb(0, 120, 215);

    /// <summary>
    /// Shows the image of imgData fitted in the control, or clears the canvas when it has none.
    /// When resetZoom is false the zoom factor is kept. Frames, fading, animation and transforms
    /// are not supported.
    /// </summary>
    public virtual void SetImage(IgImgData imgData, uint frameIndex = 0, bool resetZoom = true, bool enableFading = false, float initOpacity = 0.5F, float opacityStep = 0.05F, bool isForPreview = false, bool autoAnimate = false, ImgTransform? transforms = null)
    {
        DXHelper.DisposeD2D1Bitmap(ref _imageBitmap);
        Source = DXImageSource.None;
        if (imgData.Image != null)
        {
            using var wicBitmapSource = BHelper.ToWicBitmapSource(imgData.Image);
            _imageBitmap = DXHelper.ToD2D1Bitmap(Device, wicBitmapSource);
            ImageSourceBounds = new RectangleF(0, 0, imgData.Image.Width, imgData.Image.Height);
            Source = DXImageSource.D2D1Bitmap;
            LayoutImage(resetZoom);
        }
        Invalidate();
    }

    /// <summary>
    /// Maps a client point to image coordinates.
    /// </summary>
    public PointF PointToImage(Point point)
    {
        var x = (point.X - ImageDestBounds.X) / ZoomFactor + ImageSourceBounds.X;
        var y = (point.Y - ImageDestBounds.Y) / ZoomFactor + ImageSourceBounds.Y;
        return new PointF(x, y);
    }

    protected override void OnResize(EventArgs e)
    {
        base.OnResize(e);
        LayoutImage(true);
    }

    /// <summary>
    /// Fits the zoom factor to the client size when fit is set, then centres the image.
    /// </summary>
    private void LayoutImage(bool fit)
    {
        if (Source == DXImageSource.None)
        {
            return;
        }
        if (fit)
        {
            ZoomFactor = Math.Min(ClientSize.Width / ImageSourceBounds.Width, ClientSize.Height / ImageSourceBounds.Height);
        }
        var width = ImageSourceBounds.Width * ZoomFactor;
        var height = ImageSourceBounds.Height * ZoomFactor;
        ImageDestBounds = new RectangleF((ClientSize.Width - width) / 2, (ClientSize.Height - height) / 2, width, height);
    }

    protected override void OnRender(IGraphics g)
    {
        base.OnRender(g);
        if (_imageBitmap != null)
        {
            g.DrawBitmap(_imageBitmap, ImageDestBounds, ImageSourceBounds, CurrentInterpolation);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            DXHelper.DisposeD2D1Bitmap(ref _imageBitmap);
        }
        base.Dispose(disposing);
    }
}
