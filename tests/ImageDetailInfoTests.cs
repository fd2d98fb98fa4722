namespace Tests;

using System;
using ImageGlass.Base;
using ImageMagick;
using Xunit;

/// <summary>
/// Clone and Dispose of ImageDetailInfo on real Magick.NET objects.
/// </summary>
public class ImageDetailInfoTests
{
    /// <summary>
    /// A details object read from a real JPEG with an sRGB profile, EXIF data and a thumbnail.
    /// </summary>
    private static ImageDetailInfo ReadDetails()
    {
        using var source = new MagickImage(MagickColors.Orange, 40, 30);
        source.SetProfile(ColorProfiles.SRGB);
        var exif = new ExifProfile();
        exif.SetValue(ExifTag.Make, "Test camera");
        source.SetProfile(exif);
        source.Format = MagickFormat.Jpeg;

        var image = new MagickImage(source.ToByteArray());
        var thumbnail = (MagickImage)image.Clone();
        thumbnail.Thumbnail(8, 6);
        return new ImageDetailInfo
        {
            ImageFullname = "/photos/sheet.jpg",
            OriWidth = image.Width,
            OriHeight = image.Height,
            OriFormat = image.Format,
            OriColorProfile = image.GetColorProfile(),
            OriExifProfile = image.GetExifProfile(),
            OriThumbnail = thumbnail,
        };
    }

    [Fact]
    public void CloneOwnsSeparateCopiesOfProfilesAndThumbnail()
    {
        using var original = ReadDetails();

        var copy = (ImageDetailInfo)original.Clone();

        Assert.Equal(("/photos/sheet.jpg", 40u, 30u, MagickFormat.Jpeg), (copy.ImageFullname, copy.OriWidth, copy.OriHeight, copy.OriFormat));
        Assert.NotSame(original.OriColorProfile, copy.OriColorProfile);
        Assert.Equal(original.OriColorProfile!.ToByteArray(), copy.OriColorProfile!.ToByteArray());
        Assert.NotSame(original.OriExifProfile, copy.OriExifProfile);
        Assert.Equal("Test camera", copy.OriExifProfile!.GetValue(ExifTag.Make)!.Value);
        Assert.NotSame(original.OriThumbnail, copy.OriThumbnail);
        Assert.Equal((8u, 6u), (copy.OriThumbnail!.Width, copy.OriThumbnail.Height));

        copy.Dispose();

        // The original's thumbnail still works after the copy's was disposed.
        Assert.NotEmpty(original.OriThumbnail!.ToByteArray());
    }

    [Fact]
    public void CloneWithoutProfilesOrThumbnailLeavesThemUnset()
    {
        using var original = new ImageDetailInfo { OriWidth = 5, OriQuality = 90 };

        using var copy = (ImageDetailInfo)original.Clone();

        Assert.Equal((5u, 90u), (copy.OriWidth, copy.OriQuality));
        Assert.Null(copy.OriColorProfile);
        Assert.Null(copy.OriExifProfile);
        Assert.Null(copy.OriThumbnail);
    }

    [Fact]
    public void DisposeReleasesThumbnailDropsProfilesAndRunsOnce()
    {
        var details = ReadDetails();
        var thumbnail = details.OriThumbnail!;

        details.Dispose();

        Assert.Null(details.OriColorProfile);
        Assert.Null(details.OriExifProfile);
        Assert.Throws<ObjectDisposedException>(() => thumbnail.ToByteArray());

        // A second Dispose must not touch the thumbnail again.
        details.OriThumbnail = new MagickImage(MagickColors.Red, 1, 1);
        details.Dispose();
        Assert.Equal(1u, details.OriThumbnail.Width);
    }
}
