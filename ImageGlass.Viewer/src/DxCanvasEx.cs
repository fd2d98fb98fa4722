/*
 * Lets the user mark four corners of a sheet on the displayed image, drag them, and turn them into
 * a corner mapping and a target size. Releasing the left button adds a corner in image coordinates
 * until there are four. After that, mouse-down hit-tests a corner, mouse-move drags it and
 * mouse-up releases it. The corner list is shared by hit testing, dragging, drawing, the size
 * calculation and GetTransform, which read indices 0 to 3 only once four exist. Rendering draws
 * the base image, then an optional processed bitmap over the same bounds, then the outline with
 * its size label, then a centred status message.
 */
using D2Phap;
using ImageGlass.Base;
using ImageGlass.Base.Photoing.Codecs;
using DirectN;

namespace ImageGlass.Viewer;

public class DxCanvasEx : DXCanvas
{
    /// <summary>
    /// Processed bitmap drawn over the image when EnablePure is on. SetPureImage owns it and
    /// disposes it when it is replaced.
    /// </summary>
    private Bitmap? Purebmp;
    /// <summary>
    /// Held while Purebmp is replaced or drawn, so a worker thread never disposes it mid-render.
    /// </summary>
    private readonly object PurebmpLock = new();
    /// <summary>
    /// Gets or sets image edit control point sizes
    /// </summary>
    public int ImageControlPointsize { get; set; } = 8;

    /// <summary>
    /// Gets or sets transform adjusting line stroke width
    /// </summary>
    public float StrokeWidth { get; set; } = 2;

    /// <summary>
    /// Any non-empty value makes DrawLayers show a centred message box on every render.
    /// </summary>
    public string StatusText = string.Empty;
    /// <summary>
    /// If either dimension is below 10, the measured corner edges give the output size; otherwise
    /// these values are used directly as width and height.
    /// </summary>
    public SizeF PaperSize = new(0, 0);
    public float PaperDPI = 150;
    /// <summary>
    /// When set, the PaperSize width and height are swapped in the reported size.
    /// </summary>
    public bool LandScape = false;

    /// <summary>
    /// Image edit control point positions
    /// </summary>
    private readonly List<PointF> ImageControlPoints = new();

    /// <summary>
    /// Hit testing walks only TopLeft through BottomLeft, whose values 0 to 3 match the indices of
    /// the corner list in click order.
    /// </summary>
    private enum ControlPoint
    {
        None = -1,
        TopLeft = 0,
        TopRight = 1,
        BottomRight = 2,
        BottomLeft = 3,
        Top = 4,
        Right = 5,
        Bottom = 6,
        Left = 7,
        Centre = 8
    }
    /// <summary>
    /// Corner grabbed on mouse-down and moved by mouse-move; None when nothing is being dragged.
    /// </summary>
    private ControlPoint CaptureImagePoint = ControlPoint.None;
    /// <summary>
    /// Latest mouse position in image coordinates, used as the loose end of the rubber-band line
    /// while corners are still being placed.
    /// </summary>
    private PointF CurMouseImagePoint;
    /// <summary>
    /// True until four corners exist; while true, clicks add corners instead of grabbing them.
    /// </summary>
    private bool AllowMarking => ImageControlPoints.Count < 4;
    private bool ismousedown = false;
    private bool enableTransform;
    private bool enablePure;
    public bool EnableTransform
    {
        get => enableTransform;
        // Acts only on a real change: turning the mode off restores the parent's cursor, and
        // either direction discards any marked corners.
        set
        {
            if (enableTransform != value)
            {
                enableTransform = value;
                if (!enableTransform && Parent != null)
                {
                    Cursor = Parent.Cursor;
                }
                CancelControlPoints();
            }
        }
    }
    public bool EnablePure
    {
        get => enablePure;
        set
        {
            // Repaints on every set, so the overlay appears or disappears at once.
            enablePure = value;
            Invalidate();
        }
    }

    /// <summary>
    /// Passes every argument unchanged to the base implementation.
    /// </summary>
    public override void SetImage(IgImgData imgData, uint frameIndex = 0, bool resetZoom = true, bool enableFading = false, float initOpacity = 0.5F, float opacityStep = 0.05F, bool isForPreview = false, bool autoAnimate = false, ImgTransform? transforms = null)
    {
        base.SetImage(imgData, frameIndex, resetZoom, enableFading,initOpacity,opacityStep, isForPreview, autoAnimate,transforms);
    }

    public void SetPureImage(Bitmap? purebmp)
    {
        // Nothing to replace and nothing to clear, so the repaint is skipped.
        if (purebmp == null && Purebmp == null)
        {
            return;
        }
        // The previous bitmap is disposed before the new one is stored, so callers must not keep
        // using a bitmap after replacing it. The lock waits for a render that is drawing it.
        lock (PurebmpLock)
        {
            Purebmp?.Dispose();
            Purebmp = purebmp;
        }
        try
        {
            // Invoke runs the repaint on the control's UI thread, so this can be called from a
            // worker thread. If the invoke throws, the new bitmap stays stored and appears on the
            // next paint.
            this.Invoke(() => Invalidate());
        }
        catch
        {

        }
    }
    /// <summary>
    /// Returns false with zero sizes and an empty array until four corners exist. Otherwise it
    /// returns 16 numbers in groups of srcX, srcY, dstX, dstY. Corner 0 goes to (0,0), corner 3 to
    /// (0,h), corner 2 to (w,h) and corner 1 to (w,0), where w and h come from CalculateFinalSize.
    /// </summary>
    public bool GetTransform(out float finalwidth, out float finalheight, out double[] Transform)
    {
        finalwidth = 0;
        finalheight = 0;
        Transform = Array.Empty<double>();

        if (AllowMarking)
        {
            return false;
        }
        CalculateFinalSize(out finalwidth, out finalheight);
        Transform = new double[]
        {
            ImageControlPoints[0].X,ImageControlPoints[0].Y,0,0,
            ImageControlPoints[3].X,ImageControlPoints[3].Y,0,finalheight,
            ImageControlPoints[2].X,ImageControlPoints[2].Y,finalwidth,finalheight,
            ImageControlPoints[1].X,ImageControlPoints[1].Y,finalwidth,0
        };

        return true;
    }

    public void CancelTransform()
    {
        CancelControlPoints();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Escape discards the corners but still reaches the base handling, so other key behaviour
        // is kept.
        if (keyData ==  Keys.Escape)
        {
            CancelControlPoints();
            return base.ProcessCmdKey(ref msg, keyData);
        }
        return base.ProcessCmdKey(ref msg, keyData);
    }

    private void CancelControlPoints()
    {
        // Clearing the list puts the control back into marking mode, because AllowMarking becomes
        // true.
        ImageControlPoints.Clear();
        ismousedown = false;
        Invalidate();
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        base.OnMouseDown(e);
        if (Source == DXImageSource.None)
        {
            return;
        }

        if (!EnableTransform)
        {
            return;
        }

        if (e.Button != MouseButtons.Left)
        {
            return;
        }

        // While corners are still being placed, the press does nothing; the corner is added on
        // release in OnMouseUp.
        if (AllowMarking)
        {
            return;
        }

        ismousedown = true;
        var click_imgPoint = PointToImage(e.Location);
        // Records which corner, if any, lies under the press so that mouse-move can drag it.
        CaptureImagePoint = GetImageControlPoint(click_imgPoint);
    }
    protected override void OnMouseUp(MouseEventArgs e)
    {
        base.OnMouseUp(e);
        if (Source == DXImageSource.None)
        {
            return;
        }
        if (!EnableTransform)
        {
            return;
        }
        if (e.Button != MouseButtons.Left)
        {
            return;
        }

        var click_imgPoint = PointToImage(e.Location);

        // Adds a corner only while fewer than four exist; releases after a drag leave the list
        // unchanged.
        if (ImageControlPoints.Count < 4)
        {
            ImageControlPoints.Add(click_imgPoint);
        }

        if (EnableTransform && ImageControlPoints.Count > 0)
        {
            Invalidate();
        }
        ismousedown = false;
        // Ends any drag so later moves only update the cursor.
        CaptureImagePoint = ControlPoint.None;
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        // The base move handling is skipped only while a corner is grabbed in transform mode, so
        // dragging a corner does not also feed the base control's move logic.
        if (!EnableTransform || CaptureImagePoint == ControlPoint.None)
        {
            base.OnMouseMove(e);
        }
        if (Source == DXImageSource.None)
        {
            return;
        }

        if (!EnableTransform)
        {
            return;
        }
        CurMouseImagePoint = PointToImage(e.Location);

        // Repaints on each move while marking so the rubber-band line follows the pointer.
        if (AllowMarking)
        {
            Invalidate();
            return;
        }

        if (ismousedown)
        {
            // MoveControlPoint returns false only when no corner was grabbed, so a press on empty
            // space causes no repaint.
            if (MoveControlPoint(CaptureImagePoint, CurMouseImagePoint))
            {
                Invalidate();
                return;
            }
        }
        else
        {
            // Without a press, the cursor becomes a cross over a corner's hit box to show it can
            // be dragged.
            if (GetImageControlPoint(CurMouseImagePoint) == ControlPoint.None)
            {
                this.Cursor = Cursors.Default;
                return;
            }
            this.Cursor = Cursors.Cross;
        }
    }

    private ControlPoint GetImageControlPoint(PointF location)
    {
        // Half the hit-box side, converted from screen pixels to image pixels. Example: size 8 at
        // zoom 2 gives 2 image pixels, which is still 4 screen pixels each way. Callers reach this
        // only after four corners exist, so indices 0 to 3 are valid.
        var ps = ImageControlPointsize / 2f / this.ZoomFactor;
        for (var cp = ControlPoint.TopLeft; cp <= ControlPoint.BottomLeft; cp++)
        {
            if (location.X >= ImageControlPoints[(int)cp].X - ps &&
                location.X <= ImageControlPoints[(int)cp].X + ps &&
                location.Y >= ImageControlPoints[(int)cp].Y - ps &&
                location.Y <= ImageControlPoints[(int)cp].Y + ps)
            {
                // When boxes overlap, the first corner in list order wins.
                return cp;
            }
        }

        return ControlPoint.None;
    }

    /// <summary>
    /// Moves the grabbed corner to the target point, with one axis held when exactly Control or
    /// Shift is down. Ctrl+Shift together matches neither test, so both axes move.
    /// </summary>
    private bool MoveControlPoint(ControlPoint cp, PointF target)
    {
        if (cp == ControlPoint.None)
        {
            return false;
        }

        var dx = target.X - ImageControlPoints[(int)cp].X;
        var dy = target.Y - ImageControlPoints[(int)cp].Y;
        //按住ctrl保持y坐标不变
        if (ModifierKeys == Keys.Control)
        {
            dy = 0;

        }
        //按住shift保持x坐标不变
        if (ModifierKeys == Keys.Shift)
        {
            dx = 0;
        }
        // Adding the offset to the current position equals the target on any axis that was not
        // zeroed.
        ImageControlPoints[(int)cp] = new PointF(ImageControlPoints[(int)cp].X + dx, ImageControlPoints[(int)cp].Y + dy);
        return true;
    }

    protected override void OnRender(IGraphics g)
    {
        base.OnRender(g);
        DrawLayers(g);    
    }

    private void DrawLayers(IGraphics g)
    {
        if (Source == DXImageSource.None)
        {
            return;
        }
        // Layer order matters: the processed bitmap covers the base image, and the outline and
        // status are drawn over it.
        if (enablePure)
        {
            DrawPureLayer(g);
        }

        if (enableTransform)
        {
            DrawTransformLayer(g);
        }

        if(!string.IsNullOrEmpty(StatusText))
        {
            DrawStatusLayer(g);
        }
    }

    private void DrawStatusLayer(IGraphics g)
    {
        // TextHeading comes from the base control; the box is drawn when either the heading or
        // StatusText is set.
        var hasHeading = !string.IsNullOrEmpty(TextHeading);
        var hasBody = !string.IsNullOrEmpty(StatusText);
        if (!hasHeading && !hasBody)
        {
            return;
        }
        //消息内容最小间距
        var textPadding = 20;
        //水平+
        var hp = Padding.Horizontal;
        //垂直+
        var vp = Padding.Vertical;

        // The 20-pixel gap is inserted only when both heading and body are present.
        var textSpacing = hasHeading && hasBody ? textPadding : 0;
        // hp / 2 and vp / 2 are integer divisions, so an odd padding total loses half a pixel on
        // the left and top.
        var availableTextBlockRect = new RectangleF(hp / 2, vp / 2, System.Math.Max(0, this.Width - hp), System.Math.Max(0, this.Height - vp));

        var headingSize = SizeF.Empty;
        var bodySize = SizeF.Empty;
        var headingFontSize = this.Font.Size * 1.5f;
        var bodyFontSize = this.Font.Size * 1.1f;
        var autoWrap = false;

        // measure heading and body size
        if (hasHeading)
        {
            headingSize = g.MeasureText(
                text: TextHeading,
                fontName: this.Font.Name,
                fontSize: headingFontSize,
                width: availableTextBlockRect.Width,
                height: availableTextBlockRect.Height,
                dpi: DeviceDpi,
                noWrap: !autoWrap,
                nearBorders: false);
        }

        if (hasBody)
        {
            bodySize = g.MeasureText(
                text: StatusText,
                fontName: this.Font.Name,
                fontSize: bodyFontSize,
                width: availableTextBlockRect.Width,
                height: availableTextBlockRect.Height,
                dpi: DeviceDpi,
                noWrap: !autoWrap,
                nearBorders: false);
        }

        // get bounding rect and vertical offset
        var centerX = availableTextBlockRect.X + availableTextBlockRect.Width / 2;
        // Heading and body are stacked and centred vertically around this point, with the spacing
        // split evenly above and below the midline.
        var centerY = availableTextBlockRect.Y + availableTextBlockRect.Height / 2;

        // get heading and text rect
        RectangleF headingRect = new()
        {
            X = centerX - headingSize.Width / 2,
            Y = centerY - (headingSize.Height + bodySize.Height) / 2 - textSpacing / 2,
            Width = headingSize.Width + hp - availableTextBlockRect.X * 2 + 1,
            Height = headingSize.Height + vp / 2 - availableTextBlockRect.Y,
        };

        // body size rect
        RectangleF bodyRect = new()
        {
            X = centerX - bodySize.Width / 2,
            Y = centerY - (headingSize.Height + bodySize.Height) / 2 + headingSize.Height + textSpacing / 2,
            Width = bodySize.Width + hp - availableTextBlockRect.X * 2 + 1,
            Height = bodySize.Height + vp / 2 - availableTextBlockRect.Y,
        };

        // body block rect
        RectangleF blockRect = new()
        {
            X = System.Math.Min(bodyRect.X, headingRect.X) - textPadding / 2,
            Y = System.Math.Min(bodyRect.Y, headingRect.Y) - textPadding / 2,
            Width = System.Math.Max(bodyRect.Width, headingRect.Width) + textPadding,
            Height = bodyRect.Height + headingRect.Height + textPadding + textSpacing
        };

        // draw background
        var msgbc = ForeColor.InvertBlackOrWhite(60);
        // The message background turns light blue while the processed overlay is shown, which sets
        // it apart from the default contrast colour.
        if (enablePure)
        {
            msgbc = System.Drawing.Color.LightBlue;
        }
        g.DrawRectangle(
            rect: blockRect,
            radius: MessageBorderRadius,
            fillColor: msgbc,
            lineColor: msgbc);

        // draw heading
        if (hasHeading)
        {
            g.DrawText(
                text: TextHeading,
                fontName: Font.Name,
                fontSize: headingFontSize,
                rect: headingRect,
                color: AccentColor,
                dpi: DeviceDpi,
                hAlign: StringAlignment.Center,
                vAlign: StringAlignment.Near,
                noWrap: !autoWrap);
        }

        // draw status
        if (hasBody)
        {
            var foreColor = ForeColor.WithAlpha(230);
            g.DrawText(
                text: StatusText,
                fontName: Font.Name,
                fontSize: bodyFontSize,
                rect: bodyRect,
                color: foreColor,
                dpi: DeviceDpi,
                hAlign: StringAlignment.Center,
                vAlign: StringAlignment.Near,
                noWrap: !autoWrap);
        }
    }
    private void DrawPureLayer(IGraphics g)
    {
        lock (PurebmpLock)
        {
            if (Purebmp == null)
            {
                return;
            }

            // The WIC source is a temporary wrapper released after this method returns.
            using var wicBitmapSource = ImageGlass.Base.BHelper.ToWicBitmapSource(Purebmp);
            // The GDI bitmap is turned into a device bitmap on every render, then drawn with the same
            // destination and source bounds as the main image so it lines up through zoom and pan.
            var devicebmp = DXHelper.ToD2D1Bitmap(Device, wicBitmapSource);
            g.DrawBitmap(devicebmp, ImageDestBounds, ImageSourceBounds, interpolation: CurrentInterpolation);
            // The device bitmap is released right after drawing, so nothing is kept between frames.
            DXHelper.DisposeD2D1Bitmap(ref devicebmp);
        }
    }
    private void DrawTransformLayer(IGraphics g)
    {

        var cpCount = ImageControlPoints.Count;
        // No corners yet means nothing is drawn.
        if (cpCount == 0)
        {
            return;
        }
        // With one corner, only the rubber-band line from it to the pointer and its marker are
        // drawn.
        if (cpCount == 1)
        {
            var start = ImageToPoint(ImageControlPoints[0]);
            var end = ImageToPoint(CurMouseImagePoint);
            g.DrawLine(start, end, System.Drawing.Color.Blue.WithAlpha(200), StrokeWidth);
            var rect = new RectangleF(new PointF(start.X - ImageControlPointsize / 2, start.Y - ImageControlPointsize / 2), new SizeF(ImageControlPointsize, ImageControlPointsize));
            g.DrawEllipse(rect, fillColor: System.Drawing.Color.White.WithAlpha(50), lineColor: System.Drawing.Color.Black.WithAlpha(200), strokeWidth: ImageControlPointsize);
            g.DrawEllipse(rect, fillColor: AccentColor.WithAlpha(255), lineColor: System.Drawing.Color.White.WithAlpha(200), strokeWidth: ImageControlPointsize / 2);
            return;
        }
        // Draws each edge between consecutive corners with a marker at its start. The last
        // corner's marker is drawn by the branch below.
        for (var i = 0; i < cpCount - 1; i++)
        {
            var start = ImageToPoint(ImageControlPoints[i]);
            var end = ImageToPoint(ImageControlPoints[i + 1]);
            g.DrawLine(start, end, System.Drawing.Color.Blue.WithAlpha(200), StrokeWidth);
            var rect = new RectangleF(new PointF(start.X - ImageControlPointsize / 2, start.Y - ImageControlPointsize / 2), new SizeF(ImageControlPointsize, ImageControlPointsize));
            g.DrawEllipse(rect, fillColor: System.Drawing.Color.White.WithAlpha(50), lineColor: System.Drawing.Color.Black.WithAlpha(200), strokeWidth: ImageControlPointsize);
            g.DrawEllipse(rect, fillColor: AccentColor.WithAlpha(255), lineColor: System.Drawing.Color.White.WithAlpha(200), strokeWidth: ImageControlPointsize / 2);

        }
        // While fewer than four corners exist, the open end follows the pointer instead of closing
        // the outline.
        if (cpCount < 4)
        {
            var start = ImageToPoint(ImageControlPoints[cpCount - 1]);
            var end = ImageToPoint(CurMouseImagePoint);
            g.DrawLine(start, end, System.Drawing.Color.Blue.WithAlpha(200), StrokeWidth);
            var rect = new RectangleF(new PointF(start.X - ImageControlPointsize / 2, start.Y - ImageControlPointsize / 2), new SizeF(ImageControlPointsize, ImageControlPointsize));
            g.DrawEllipse(rect, fillColor: System.Drawing.Color.White.WithAlpha(50), lineColor: System.Drawing.Color.Black.WithAlpha(200), strokeWidth: ImageControlPointsize);
            g.DrawEllipse(rect, fillColor: AccentColor.WithAlpha(255), lineColor: System.Drawing.Color.White.WithAlpha(200), strokeWidth: ImageControlPointsize / 2);
            return;
        }
        // With four corners, the closing edge from corner 3 back to corner 0 completes the
        // quadrilateral.
        var start2 = ImageToPoint(ImageControlPoints[3]);
        var end2 = ImageToPoint(ImageControlPoints[0]);
        g.DrawLine(start2, end2, System.Drawing.Color.Blue.WithAlpha(200), StrokeWidth);
        var rect2 = new RectangleF(new PointF(start2.X - ImageControlPointsize / 2, start2.Y - ImageControlPointsize / 2), new SizeF(ImageControlPointsize, ImageControlPointsize));
        g.DrawEllipse(rect2, fillColor: System.Drawing.Color.White.WithAlpha(50), lineColor: System.Drawing.Color.Black.WithAlpha(200), strokeWidth: ImageControlPointsize);
        g.DrawEllipse(rect2, fillColor: AccentColor.WithAlpha(255), lineColor: System.Drawing.Color.White.WithAlpha(200), strokeWidth: ImageControlPointsize / 2);
        CalculateFinalSize(out var finalwidth, out var finalheight);

        //DrawString
        var adjText = $"校正后宽高：{finalwidth:f0} x {finalheight:f0}";
        var textsize = g.MeasureText(adjText, this.Font.Name, 14, float.MaxValue, float.MaxValue, this.DeviceDpi, false, false);
        var padding = new Padding(6, 6, 6, 6);
        // Centre of the four corners in image coordinates, used as the label's centre.
        var aveX = (ImageControlPoints[0].X + ImageControlPoints[1].X + ImageControlPoints[3].X + ImageControlPoints[2].X) / 4;
        var aveY = (ImageControlPoints[0].Y + ImageControlPoints[1].Y + ImageControlPoints[3].Y + ImageControlPoints[2].Y) / 4;
        // Half the label's screen size is divided by zoom to get image units, so the label stays
        // centred after ImageToPoint. Example: a 100-pixel-wide label at zoom 2 is shifted 25
        // image pixels left.
        var textLocation = new PointF(aveX - textsize.Width / this.ZoomFactor / 2, aveY - textsize.Height / this.ZoomFactor / 2);
        textLocation = ImageToPoint(textLocation);
        var bgRect = new RectangleF(textLocation.X - padding.Left, textLocation.Y - padding.Top, textsize.Width + padding.Horizontal,
            textsize.Height + padding.Vertical);
        // Two rounded rectangles are layered: a light backing, then a translucent accent tint over
        // it.
        g.DrawRectangle(
                rect: bgRect,
                radius: textsize.Height / 5,
                fillColor: System.Drawing.Color.White.WithAlpha(200),
                lineColor: System.Drawing.Color.Black.WithAlpha(200));
        g.DrawRectangle(
                rect: bgRect,
                radius: textsize.Height / 5,
                fillColor: AccentColor.WithAlpha(100),
                lineColor: AccentColor.WithAlpha(200));

        g.DrawText(adjText, this.Font.Name, 14, textLocation.X, textLocation.Y, System.Drawing.Color.White, this.DeviceDpi,
            System.Drawing.StringAlignment.Near, System.Drawing.StringAlignment.Near, false, false);
    }

    /// <summary>
    /// Measures all four edges and takes the longer of each opposite pair unless a paper size is
    /// set. Example: corners (0,0), (100,0), (100,50), (0,60) give edges 100, 50, 100.5 and 60, so
    /// the result is width 100.5 and height 60. Needs four corners in the list.
    /// </summary>
    private void CalculateFinalSize(out float finalwidth, out float finalheight)
    {
        //1-2
        float x = ImageControlPoints[0].X;
        float y = ImageControlPoints[0].Y;
        float ex = ImageControlPoints[1].X;
        float ey = ImageControlPoints[1].Y;
        var dx = Math.Abs(ex - x);
        var dy = Math.Abs(ey - y);
        var line12 = Math.Sqrt(dx * dx + dy * dy);
        //2-3
        x = ImageControlPoints[1].X;
        y = ImageControlPoints[1].Y;
        ex = ImageControlPoints[2].X;
        ey = ImageControlPoints[2].Y;
        dx = Math.Abs(ex - x);
        dy = Math.Abs(ey - y);
        var line23 = Math.Sqrt(dx * dx + dy * dy);
        //3-4
        x = ImageControlPoints[2].X;
        y = ImageControlPoints[2].Y;
        ex = ImageControlPoints[3].X;
        ey = ImageControlPoints[3].Y;
        dx = Math.Abs(ex - x);
        dy = Math.Abs(ey - y);
        var line34 = Math.Sqrt(dx * dx + dy * dy);
        //4-1
        x = ImageControlPoints[3].X;
        y = ImageControlPoints[3].Y;
        ex = ImageControlPoints[0].X;
        ey = ImageControlPoints[0].Y;
        dx = Math.Abs(ex - x);
        dy = Math.Abs(ey - y);
        var line41 = Math.Sqrt(dx * dx + dy * dy);



        // Edges 0-1 and 2-3 are the top and bottom, so their maximum becomes the reported width.
        float maxHorizontal = (float)(line12 > line34 ? line12 : line34);//判断横向线哪根长点
        float maxVertical = (float)(line41 > line23 ? line41 : line23);//判断纵向线哪根长点

        // A dimension under 10 counts as no paper size chosen.
        if (PaperSize.Width < 10 || PaperSize.Height < 10)
        {
            finalwidth = maxHorizontal;
            finalheight = maxVertical;
        }
        else
        {
            if(LandScape)
            {
                finalwidth = PaperSize.Height;
                finalheight = PaperSize.Width;
            }
            else
            {
                finalwidth = PaperSize.Width;
                finalheight = PaperSize.Height;
            }
        }

    }

    /// <summary>
    /// Maps an image point to client coordinates: subtract the source origin, scale by zoom, then
    /// add the destination origin. Example: source X 100, zoom 2, destination X 10 and point X 150
    /// give 110.
    /// </summary>
    PointF ImageToPoint(PointF imgpoint)
    {
        var x = (imgpoint.X - ImageSourceBounds.X) * ZoomFactor + ImageDestBounds.X;
        var y = (imgpoint.Y - ImageSourceBounds.Y) * ZoomFactor + ImageDestBounds.Y;
        return new PointF(x, y);
    }
}
