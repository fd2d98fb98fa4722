namespace Example;

using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using ImageGlass.Base;
using ImageGlass.Base.Photoing.Codecs;
using ImageGlass.Viewer;
using ImageMagick;

/// <summary>
/// Opens IMAGE in a DxCanvasEx. Click the four corners of a sheet, drag them, press Escape to
/// start again, and Enter to straighten the sheet and show the result over the image.
/// </summary>
internal static class Program
{
    [STAThread]
    private static void Main(string[] args)
    {
        MagickNative.Load();
        using var image = new MagickImage(args[0]);
        var canvas = new DxCanvasEx { Dock = DockStyle.Fill, EnableTransform = true };
        canvas.SetImage(new IgImgData { Image = ToBitmap(image) });
        var form = new Form { Text = Path.GetFileName(args[0]), ClientSize = new Size(800, 600), KeyPreview = true };
        form.Controls.Add(canvas);
        form.KeyDown += (_, e) =>
        {
            if (e.KeyCode == Keys.Enter)
            {
                Apply(canvas, image);
            }
        };
        Application.Run(form);
    }

    /// <summary>
    /// Maps the marked corners onto the corrected rectangle with a perspective distort.
    /// </summary>
    private static void Apply(DxCanvasEx canvas, MagickImage image)
    {
        if (!canvas.GetTransform(out var width, out var height, out var transform))
        {
            canvas.StatusText = "Mark four corners first";
            canvas.Invalidate();
            return;
        }
        using var corrected = (MagickImage)image.Clone();
        corrected.VirtualPixelMethod = VirtualPixelMethod.White;
        corrected.Distort(DistortMethod.Perspective, transform);
        canvas.StatusText = $"{width:f0} x {height:f0}";
        canvas.SetPureImage(ToBitmap(corrected));
        canvas.EnablePure = true;
        Console.WriteLine($"{width:f0} x {height:f0}: {string.Join(" ", transform)}");
    }

    private static Bitmap ToBitmap(MagickImage image)
    {
        using var stream = new MemoryStream(image.ToByteArray(MagickFormat.Png));
        using var decoded = new Bitmap(stream);
        return new Bitmap(decoded);
    }
}
