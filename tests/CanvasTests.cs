namespace Tests;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Threading.Tasks;
using System.Windows.Forms;
using D2Phap;
using DirectN;
using ImageGlass.Base.Photoing.Codecs;
using ImageGlass.Viewer;
using Xunit;

/// <summary>
/// What DxCanvasEx does, shown in a Form under Xvfb. The canvas is 400x400 and the image
/// 200x100, so it is fitted at zoom 2 into (0, 100, 400, 200).
/// </summary>
public sealed class CanvasTests : IDisposable
{
    private readonly Form _form = new() { ClientSize = new Size(400, 400) };
    private readonly TestCanvas _canvas = new() { Size = new Size(400, 400) };

    public CanvasTests()
    {
        _form.Controls.Add(_canvas);
        _form.Show();
        Pump();
    }

    public void Dispose()
    {
        _form.Dispose();
    }

    [Fact]
    public void SetImageFitsTheImageAndMapsPointsBothWays()
    {
        Assert.Equal(DXImageSource.None, _canvas.Source);
        ShowImage();

        Assert.Equal(2f, _canvas.ZoomFactor);
        Assert.Equal(new RectangleF(0, 100, 400, 200), _canvas.ImageDestBounds);
        var bitmap = Assert.Single(_canvas.Render().Bitmaps);
        Assert.Equal((new RectangleF(0, 100, 400, 200), new RectangleF(0, 0, 200, 100), Color.FromArgb(255, 255, 0, 0)),
            (bitmap.Dest, bitmap.Src, bitmap.Pixel));
        Assert.Equal(new PointF(50, 25), _canvas.PointToImage(new Point(100, 150)));

        // A corner placed at a client point is drawn back at that point.
        _canvas.EnableTransform = true;
        _canvas.Up(100, 150);
        _canvas.Move(300, 300);
        Assert.Equal((new PointF(100, 150), new PointF(300, 300)), Assert.Single(_canvas.Render().Lines));

        _canvas.Size = new Size(200, 400);
        Assert.Equal((1f, new RectangleF(0, 150, 200, 100)), (_canvas.ZoomFactor, _canvas.ImageDestBounds));
    }

    [Fact]
    public void LeftReleasesOverTheImageAddCornersUntilFour()
    {
        _canvas.EnableTransform = true;
        MarkCorners();
        Assert.False(_canvas.GetTransform(out _, out _, out _));

        ShowImage();
        _canvas.EnableTransform = false;
        MarkCorners();
        _canvas.EnableTransform = true;
        Assert.False(_canvas.GetTransform(out _, out _, out _));
        MarkCorners(MouseButtons.Right);
        Assert.False(_canvas.GetTransform(out _, out _, out _));

        // Moving while nothing is grabbed still raises MouseMove.
        var moves = 0;
        _canvas.MouseMove += (_, _) => moves++;
        _canvas.Move(50, 250);
        Assert.Equal(1, moves);

        _canvas.Up(20, 120);
        _canvas.Up(380, 120);
        _canvas.Up(380, 280);
        _canvas.Move(50, 250);
        Assert.Equal(new[] { (P(20, 120), P(380, 120)), (P(380, 120), P(380, 280)), (P(380, 280), P(50, 250)) },
            _canvas.Render().Lines);

        _canvas.Up(20, 280);
        _canvas.Up(200, 200);
        Assert.True(_canvas.GetTransform(out _, out _, out var transform));
        Assert.Equal(new double[] { 10, 10, 10, 90, 190, 90, 190, 10 },
            new[] { transform[0], transform[1], transform[4], transform[5], transform[8], transform[9], transform[12], transform[13] });
    }

    [Fact]
    public void PressAndMoveDragACornerWithCtrlAndShiftHoldingAnAxis()
    {
        ShowImage();
        _canvas.EnableTransform = true;
        MarkCorners();

        // The hit box is 8 screen pixels, so 2 image pixels each way at zoom 2.
        _canvas.Move(25, 125);
        Assert.Equal(Cursors.Default, _canvas.Cursor);
        _canvas.Move(23, 123);
        Assert.Equal(Cursors.Cross, _canvas.Cursor);
        _canvas.Down(25, 125);
        _canvas.Move(60, 160);
        _canvas.Up(60, 160);
        Assert.Equal(new PointF(10, 10), Corner(0));

        _canvas.Down(23, 123);
        _canvas.Move(60, 160);
        _canvas.Up(60, 160);
        _canvas.Move(100, 200);
        Assert.Equal(new PointF(30, 30), Corner(0));

        DragHolding("ctrl", 380, 120, 300, 200);
        Assert.Equal(new PointF(150, 10), Corner(1));
        DragHolding("shift", 380, 280, 300, 200);
        Assert.Equal(new PointF(190, 50), Corner(2));

        // Where two boxes overlap, the first corner in order is grabbed.
        _canvas.CancelTransform();
        MarkCorners(MouseButtons.Left, 20, 120, 22, 120, 380, 280, 20, 280);
        _canvas.Down(21, 120);
        _canvas.Move(100, 200);
        Assert.Equal((new PointF(50, 50), new PointF(11, 10)), (Corner(0), Corner(1)));
    }

    [Fact]
    public void FourCornersDrawTheClosedOutlineWithTheSizeLabelAtItsCentre()
    {
        ShowImage();
        _canvas.EnableTransform = true;
        MarkCorners();

        var render = _canvas.Render();
        Assert.Equal(new[] { (P(20, 120), P(380, 120)), (P(380, 120), P(380, 280)), (P(380, 280), P(20, 280)), (P(20, 280), P(20, 120)) },
            render.Lines);
        var label = "校正后宽高：180 x 80";
        var (text, at) = Assert.Single(render.Texts);
        Assert.Equal((label, new PointF(200 - label.Length * 5, 190)), (text, at));
    }

    [Fact]
    public void GetTransformMapsTheCornersToTheMeasuredOrPaperSize()
    {
        ShowImage();
        _canvas.EnableTransform = true;
        MarkCorners(MouseButtons.Left, 0, 100, 200, 100, 200, 196, 72, 196);
        _canvas.CancelTransform();
        Assert.False(_canvas.GetTransform(out var width, out var height, out var transform));
        Assert.Equal((0f, 0f, 0), (width, height, transform.Length));

        // Image corners (0,0), (100,0), (100,48), (36,48): edges 100, 48, 64 and 60.
        MarkCorners(MouseButtons.Left, 0, 100, 200, 100, 200, 196, 72, 196);
        Assert.True(_canvas.GetTransform(out width, out height, out transform));
        Assert.Equal((100f, 60f), (width, height));
        Assert.Equal(new double[] { 0, 0, 0, 0, 36, 48, 0, 60, 100, 48, 100, 60, 100, 0, 100, 0 }, transform);

        _canvas.PaperSize = new SizeF(9, 297);
        _canvas.GetTransform(out width, out height, out _);
        Assert.Equal((100f, 60f), (width, height));
        _canvas.PaperSize = new SizeF(210, 297);
        _canvas.GetTransform(out width, out height, out _);
        Assert.Equal((210f, 297f), (width, height));
        _canvas.LandScape = true;
        _canvas.GetTransform(out width, out height, out transform);
        Assert.Equal((297f, 210f, 297d, 210d), (width, height, transform[10], transform[11]));
    }

    [Fact]
    public void CancelEscapeAndSwitchingTransformOffClearTheCorners()
    {
        ShowImage();
        _canvas.EnableTransform = true;
        MarkCorners();
        _canvas.EnableTransform = true;
        Assert.True(_canvas.GetTransform(out _, out _, out _));
        _canvas.CancelTransform();
        Assert.False(_canvas.GetTransform(out _, out _, out _));

        MarkCorners();
        _canvas.Key(Keys.Escape);
        Assert.False(_canvas.GetTransform(out _, out _, out _));

        MarkCorners();
        _form.Cursor = Cursors.Hand;
        _canvas.EnableTransform = false;
        Assert.False(_canvas.GetTransform(out _, out _, out _));
        Assert.Equal(Cursors.Hand, _canvas.Cursor);
    }

    [Fact]
    public void PureImageFromAnotherThreadIsDrawnOverTheImageAndReplacedOnesAreDisposed()
    {
        ShowImage();
        var first = Filled(10, 5, Color.Blue);
        var task = Task.Run(() => _canvas.SetPureImage(first));
        while (!task.IsCompleted)
        {
            Application.DoEvents();
        }
        Assert.Single(_canvas.Render().Bitmaps);

        _canvas.EnablePure = true;
        var bitmaps = _canvas.Render().Bitmaps;
        Assert.Equal(2, bitmaps.Count);
        Assert.Equal((new RectangleF(0, 100, 400, 200), new RectangleF(0, 0, 200, 100), Color.FromArgb(255, 0, 0, 255)),
            (bitmaps[1].Dest, bitmaps[1].Src, bitmaps[1].Pixel));

        _canvas.SetPureImage(Filled(10, 5, Color.Green));
        Assert.Throws<ArgumentException>(() => first.Width);
        Assert.Equal(Color.FromArgb(255, 0, 128, 0), _canvas.Render().Bitmaps[1].Pixel);
        _canvas.SetPureImage(null);
        Assert.Single(_canvas.Render().Bitmaps);

        // A worker replacing the overlay while renders run never disposes the one being drawn.
        var worker = Task.Run(() =>
        {
            for (var i = 0; i < 200; i++)
            {
                _canvas.SetPureImage(Filled(1000, 1000, Color.Green));
                _canvas.SetPureImage(null);
            }
        });
        while (!worker.IsCompleted)
        {
            _canvas.Render();
            Application.DoEvents();
        }
        Assert.Null(worker.Exception);
    }

    [Fact]
    public void StatusTextIsDrawnInACentredBoxThatTurnsLightBlueWithPure()
    {
        ShowImage();
        _canvas.StatusText = "Hello";
        var render = _canvas.Render();
        var (rect, fill) = Assert.Single(render.Rectangles);
        Assert.Equal((200f, 200f), ((float)Math.Floor(rect.X + rect.Width / 2), rect.Y + rect.Height / 2));
        Assert.Equal(Color.FromArgb(60, 255, 255, 255), fill);
        Assert.Equal("Hello", Assert.Single(render.Texts).Text);

        _canvas.ForeColor = Color.White;
        Assert.Equal(Color.FromArgb(60, 0, 0, 0), _canvas.Render().Rectangles[0].Fill);
        _canvas.EnablePure = true;
        Assert.Equal(Color.LightBlue, _canvas.Render().Rectangles[0].Fill);
    }

    private static PointF P(float x, float y) => new(x, y);

    private static Bitmap Filled(int width, int height, Color color)
    {
        var bitmap = new Bitmap(width, height);
        using var g = Graphics.FromImage(bitmap);
        g.Clear(color);
        return bitmap;
    }

    private void ShowImage()
    {
        _canvas.SetImage(new IgImgData { Image = Filled(200, 100, Color.Red) });
    }

    /// <summary>
    /// Releases the button at each client point; by default at image corners (10,10), (190,10),
    /// (190,90) and (10,90).
    /// </summary>
    private void MarkCorners(MouseButtons button = MouseButtons.Left, params int[] xy)
    {
        xy = xy.Length > 0 ? xy : new[] { 20, 120, 380, 120, 380, 280, 20, 280 };
        for (var i = 0; i < xy.Length; i += 2)
        {
            _canvas.Up(xy[i], xy[i + 1], button);
        }
    }

    private PointF Corner(int index)
    {
        var corner = new[] { 0, 12, 8, 4 }[index];
        _canvas.GetTransform(out _, out _, out var transform);
        return new PointF((float)transform[corner], (float)transform[corner + 1]);
    }

    /// <summary>
    /// Drags from one client point to another while a real key is held through X, so that
    /// Control.ModifierKeys sees it.
    /// </summary>
    private void DragHolding(string key, int fromX, int fromY, int toX, int toY)
    {
        Process.Start("xdotool", "keydown --window " + _canvas.Handle + " " + key)!.WaitForExit();
        Pump();
        _canvas.Down(fromX, fromY);
        _canvas.Move(toX, toY);
        _canvas.Up(toX, toY);
        Process.Start("xdotool", "keyup --window " + _canvas.Handle + " " + key)!.WaitForExit();
        Pump();
    }

    private static void Pump()
    {
        for (var i = 0; i < 10; i++)
        {
            Application.DoEvents();
            System.Threading.Thread.Sleep(10);
        }
    }

    /// <summary>
    /// Exposes the handlers that WinForms calls.
    /// </summary>
    private sealed class TestCanvas : DxCanvasEx
    {
        public void Down(int x, int y) => OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));

        public void Up(int x, int y, MouseButtons button = MouseButtons.Left) => OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));

        public new void Move(int x, int y) => OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, x, y, 0));

        public bool Key(Keys key)
        {
            var message = new Message();
            return ProcessCmdKey(ref message, key);
        }

        public RecordingGraphics Render()
        {
            var g = new RecordingGraphics();
            OnRender(g);
            return g;
        }
    }

    /// <summary>
    /// Records what a render draws; text measures 10 pixels a character by 20.
    /// </summary>
    private sealed class RecordingGraphics : IGraphics
    {
        public List<(RectangleF Dest, RectangleF Src, Color Pixel)> Bitmaps { get; } = new();
        public List<(PointF, PointF)> Lines { get; } = new();
        public List<(RectangleF Rect, Color Fill)> Rectangles { get; } = new();
        public List<(string Text, PointF At)> Texts { get; } = new();

        public void DrawBitmap(D2D1Bitmap bitmap, RectangleF destRect, RectangleF srcRect, InterpolationMode interpolation)
            => Bitmaps.Add((destRect, srcRect, bitmap.Bitmap.GetPixel(0, 0)));

        public void DrawLine(PointF start, PointF end, Color color, float strokeWidth) => Lines.Add((start, end));

        public void DrawEllipse(RectangleF rect, Color lineColor, Color fillColor, float strokeWidth)
        {
        }

        public void DrawRectangle(RectangleF rect, float radius, Color lineColor, Color fillColor) => Rectangles.Add((rect, fillColor));

        public void DrawText(string text, string fontName, float fontSize, RectangleF rect, Color color, float dpi,
            StringAlignment hAlign, StringAlignment vAlign, bool noWrap) => Texts.Add((text, rect.Location));

        public void DrawText(string text, string fontName, float fontSize, float x, float y, Color color, float dpi,
            StringAlignment hAlign, StringAlignment vAlign, bool noWrap, bool nearBorders) => Texts.Add((text, new PointF(x, y)));

        public SizeF MeasureText(string text, string fontName, float fontSize, float width, float height, float dpi,
            bool noWrap, bool nearBorders) => new(text.Length * 10, 20);
    }
}
