namespace ImageGlass.Base;

using System;
using System.Xml.Serialization;
using ImageMagick;

/// <summary>
/// Represents the detail info of an image
/// </summary>
public class ImageDetailInfo : ICloneable, IDisposable
{
    /// <summary>
    /// Gets or sets whether the image is loaded successfully
    /// </summary>
    public bool isSuccess;

    /// <summary>
    /// Gets or sets the image full file name
    /// </summary>
    public string ImageFullname;

    /// <summary>
    /// Gets or sets file size in bytes
    /// </summary>
    public long Filesize;

    /// <summary>
    /// Gets or sets whether the image is JBIG2 file format
    /// </summary>
    public bool isJBIG2;

    /// <summary>
    /// Gets or sets whether the image has embedded thumbnail (used to preview HEIF file)
    /// </summary>
    public bool hasEmbeddedThumbnail;

    /// <summary>
    /// Gets or sets whether the image is converted/cloned from embedded thumbnail
    /// </summary>
    public bool hasSaveAs;

    /// <summary>
    /// Gets the unit of the density
    /// </summary>
    public DensityUnit OriDensityUnits = DensityUnit.PixelsPerInch;

    /// <summary>
    /// Gets or sets the image format
    /// </summary>
    public MagickFormat OriFormat;

    /// <summary>
    /// Gets or sets the image density width (original)
    /// </summary>
    public double OriDensityX = 96;

    /// <summary>
    /// Gets or sets the image density height (original)
    /// </summary>
    public double OriDensityY = 96;

    /// <summary>
    /// Gets or sets the image width (original)
    /// </summary>
    public uint OriWidth;

    /// <summary>
    /// Gets or sets the image height (original)
    /// </summary>
    public uint OriHeight;

    /// <summary>
    /// Gets whether the image has alpha chanel.
    /// </summary>
    public bool OriHasAlpha = true;

    /// <summary>
    /// Gets or sets the image quality (original)
    /// </summary>
    public uint OriQuality;

    /// <summary>
    /// Gets or sets the image quality (save as)
    /// </summary>
    public int SaveAsQuality;

    /// <summary>
    /// Gets or sets the image compress method of origianl image
    /// </summary>
    public CompressionMethod OriCompress = CompressionMethod.NoCompression;

    /// <summary>
    /// Gets or sets the image color depth (original).
    /// </summary>
    /// <remarks>
    /// Example: <code>8</code>
    /// </remarks>
    public uint OriColorDepth = 8;

    /// <summary>
    /// Gets or sets the image channel count (original).
    /// </summary>
    /// <remarks>
    /// Example: <code>4</code>
    /// </remarks>
    public uint OriChannelCount = 4;

    /// <summary>
    /// Gets or sets the image color space (original).
    /// </summary>
    public ColorSpace OriColorSpace;

    /// <summary>
    /// Gets or sets the image color type (original).
    /// </summary>
    public ColorType OriColorType;

    /// <summary>
    /// Gets or sets image color profile (original).
    /// </summary>
    [XmlIgnore]
    public IColorProfile? OriColorProfile;

    /// <summary>
    /// Gets or sets image EXIF profile (original).
    /// </summary>
    public IExifProfile? OriExifProfile;

    /// <summary>
    /// Gets or sets image embedded thumbnail.
    /// </summary>
    public IMagickImage? OriThumbnail;

    /// <summary>
    /// Guards against a second clean-up, so the thumbnail is disposed at most once even if Dispose
    /// is called repeatedly or the finalizer runs later.
    /// </summary>
    private bool _isDisposed;
    /// <summary>
    /// Provides central fucntion for the Dispose() methods and the destructor.
    /// </summary>
    /// <param name="disposing">True if the call is from the Dispose() method.</param>
    protected virtual void Dispose(bool disposing)
    {
        // Check to see if Dispose has already been called.
        if (_isDisposed)
        {
            // Repeated calls are a no-op.
            return;
        }

        // If this call is from the Dispose method then dispose managed resources.
        if (disposing)
        {
            // Only the thumbnail is disposed; this instance owns it, which is why Clone gives each
            // copy its own image.
            OriThumbnail?.Dispose();
            // The profiles are only dropped, not disposed.
            OriColorProfile = null;
            OriExifProfile = null;
        }

        // Set on both paths, including the finalizer path, where managed members are left
        // untouched because they may already have been finalized.
        _isDisposed = true;
    }

    /// <summary>
    /// Dispose managed and unmanaged objects.
    /// </summary>
    public virtual void Dispose()
    {
        // Perform the actual cleaning up.
        Dispose(true);

        // Suppress object finalization since this object has already been disposed.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases the object when it is finalized.
    /// </summary>
    ~ImageDetailInfo()
    {
        // Do not re-create Dispose clean-up code here.
        // Calling Dispose(false) is optimal in terms of
        // readability and maintainability.
        Dispose(false);
    }

    /// <summary>
    /// Gets new cloned object
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
        // Value fields are copied directly, so changing them on the copy never affects this
        // instance.
        var newDetail = new ImageDetailInfo()
        {
            isSuccess = isSuccess,
            ImageFullname = ImageFullname,
            Filesize = Filesize,
            isJBIG2 = isJBIG2,
            hasEmbeddedThumbnail = hasEmbeddedThumbnail,
            hasSaveAs = hasSaveAs,
            OriFormat = OriFormat,
            OriDensityX = OriDensityX,
            OriDensityY = OriDensityY,
            OriDensityUnits = OriDensityUnits,
            OriWidth = OriWidth,
            OriHeight = OriHeight,
            OriHasAlpha = OriHasAlpha,
            OriQuality = OriQuality,
            SaveAsQuality = SaveAsQuality,
            OriCompress = OriCompress,
            OriColorDepth = OriColorDepth,
            OriChannelCount = OriChannelCount,
            OriColorSpace = OriColorSpace,
            OriColorType = OriColorType,
        };

        if (OriColorProfile is not null)
        {
            // The profile is rebuilt from its bytes so the copy holds its own instance rather than
            // sharing this one.
            newDetail.OriColorProfile = new ColorProfile(OriColorProfile.ToByteArray());
        }

        if (OriExifProfile is not null)
        {
            // Rebuilt from bytes like the color profile, so edits to the copy's EXIF data stay
            // separate.
            newDetail.OriExifProfile = new ExifProfile(OriExifProfile.ToByteArray());
        }

        if (OriThumbnail is not null)
        {
            // Encoded and decoded again so the copy owns a separate image; sharing it would let
            // disposing one object dispose the other's thumbnail.
            newDetail.OriThumbnail = new MagickImage(OriThumbnail.ToByteArray());
        }

        return newDetail;
    }
}
