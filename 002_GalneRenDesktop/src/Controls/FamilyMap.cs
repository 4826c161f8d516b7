/*
 * Draws a family map of frames, edges and nodes with Avalonia drawing calls, and captures a pen
 * signature. FamilyMapRenderer.Draw paints in a fixed order: background, then frames, then edges,
 * then nodes, so node fills sit over the lines that meet them. The same Draw serves
 * FamilyMapControl, which sizes itself to the map and picks a palette from the app theme, and
 * RenderPng, which draws with the light palette into a bitmap. InkPadControl gathers pointer input
 * into an ordered list of strokes, redraws them, stores them as JSON pairs of floats and hands
 * them to SignatureImageRenderer for a PNG.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using GalneRen.Core.Services.Casework;
using System.Globalization;

namespace GalneRen.Desktop.Controls;

/// <summary>
/// Resolved colours for drawing a <see cref="FamilyMap"/>. The colour is decoration; the shape, the dash and the
/// cross carry the meaning.
/// </summary>
public sealed record FamilyMapPalette(
    Color Text,
    Color Caption,
    Color NodeFill,
    Color FrameFill,
    Color FrameStroke,
    Color Background)
{
    /// <summary>The app's light theme, also used for the PNG rendering.</summary>
    public static FamilyMapPalette Light { get; } = new(
        Text: Color.Parse("#162426"),
        Caption: Color.Parse("#5A6B6D"),
        NodeFill: Colors.White,
        FrameFill: Color.Parse("#E9F3F4"),
        FrameStroke: Color.Parse("#4CA1A8"),
        Background: Colors.White);

    /// <summary>The app's dark theme: transparent, so the page shows through.</summary>
    public static FamilyMapPalette Dark { get; } = new(
        Text: Color.Parse("#ECF1F0"),
        Caption: Color.Parse("#9FB0AF"),
        NodeFill: Color.Parse("#16211F"),
        FrameFill: Color.Parse("#1E2B2A"),
        FrameStroke: Color.Parse("#4CA1A8"),
        Background: Colors.Transparent);
}

/// <summary>
/// Vector drawing of a <see cref="FamilyMap"/> on an Avalonia drawing context, shared by the on-screen control
/// and the PNG export. 96 units per inch.
/// </summary>
public static class FamilyMapRenderer
{
    /// <summary>Fixed accent colours, independent of the palette.</summary>
    private static readonly Color Primary = Color.Parse("#0E6E77");
    /// <summary>
    /// Node colours are chosen by shape below: Circle, Square and Institution. The institution
    /// colour is also used for Network edges.
    /// </summary>
    private static readonly Color Mother = Color.Parse("#B3402F");
    private static readonly Color Father = Color.Parse("#2F6DB3");
    private static readonly Color Institution = Color.Parse("#B8862E");

    /// <summary>
    /// Map coordinates are used as given, so the drawing fills a rectangle of map.Width by
    /// map.Height units from the origin.
    /// </summary>
    public static void Draw(DrawingContext ctx, FamilyMap map, FamilyMapPalette palette)
    {
        // An empty map draws nothing at all, not even its background.
        if (map.IsEmpty)
        {
            return;
        }

        // The dark palette's background has alpha 0, so the fill is skipped and whatever lies
        // underneath shows through.
        if (palette.Background.A > 0)
        {
            ctx.FillRectangle(new SolidColorBrush(palette.Background), new Rect(0, 0, map.Width, map.Height));
        }

        // Frames for another address get a dashed outline.
        Pen frame = new(new SolidColorBrush(palette.FrameStroke), 1.2);
        // Dash pattern of 6 on and 4 off, starting at offset 0.
        Pen boundary = new(new SolidColorBrush(palette.FrameStroke), 1.2, new DashStyle([6, 4], 0));
        foreach (FamilyMapFrame f in map.Frames)
        {
            Rect bounds = new(f.X, f.Y, f.Width, f.Height);
            // Corner radius 14. The label sits in an 18-high band inset 12 from each side and 4
            // from the top.
            ctx.DrawRectangle(new SolidColorBrush(palette.FrameFill), f.IsOtherAddress ? boundary : frame, bounds, 14, 14);
            DrawText(ctx, f.Label, 12, FontWeight.Bold, Primary, new Rect(f.X + 12, f.Y + 4, f.Width - 24, 18), TextAlignment.Left);
        }

        foreach (FamilyMapEdge edge in map.Edges)
        {
            // Network and Care edges take the fixed accents. Every other kind uses the palette
            // text colour, so it follows the theme.
            Color color = edge.Kind switch
            {
                FamilyMapEdgeKind.Network => Institution,
                FamilyMapEdgeKind.Care => Primary,
                _ => palette.Text,
            };
            // The three partnership-like kinds are drawn at 2.2 thickness and all other edges at
            // 1.6.
            bool throughLine = edge.Kind is FamilyMapEdgeKind.Partnership or FamilyMapEdgeKind.SeparatedPartnership or FamilyMapEdgeKind.Cohabitation;
            double thickness = throughLine ? 2.2 : 1.6;
            // Network gets long dashes, Cohabitation short dashes and Care near-dots. Every other
            // kind is drawn solid.
            DashStyle? dash = edge.Kind switch
            {
                FamilyMapEdgeKind.Network => new DashStyle([5, 4], 0),
                FamilyMapEdgeKind.Cohabitation => new DashStyle([3, 2], 0),
                FamilyMapEdgeKind.Care => new DashStyle([1, 1.5], 0),
                _ => null,
            };
            Pen pen = new(new SolidColorBrush(color), thickness, dash);
            // The edge is a polyline drawn one segment at a time, so an edge with fewer than two
            // points draws nothing.
            for (int i = 1; i < edge.Points.Count; i++)
            {
                ctx.DrawLine(pen, new Point(edge.Points[i - 1].X, edge.Points[i - 1].Y), new Point(edge.Points[i].X, edge.Points[i].Y));
            }

            // Two short solid strokes across the middle segment mark this kind, which still reads in greyscale.
            if (edge.Kind == FamilyMapEdgeKind.SeparatedPartnership && edge.Points.Count >= 2)
            {
                // Picks the middle segment. With 2 points, mid is 0 and the segment is 0–1. With 5
                // points, mid is 2 and the segment is 2–3. The Count >= 2 check keeps mid + 1 in
                // range.
                int mid = (edge.Points.Count - 1) / 2;
                // Midpoint of that segment, which becomes the centre of the two marks.
                double x = (edge.Points[mid].X + edge.Points[mid + 1].X) / 2;
                double y = (edge.Points[mid].Y + edge.Points[mid + 1].Y) / 2;
                Pen strong = new(new SolidColorBrush(color), thickness);
                // Two parallel slashes, each 6 wide and 14 high, with a gap of 2 units between
                // them at x.
                ctx.DrawLine(strong, new Point(x - 7, y + 7), new Point(x - 1, y - 7));
                ctx.DrawLine(strong, new Point(x + 1, y + 7), new Point(x + 7, y - 7));
            }
        }

        foreach (FamilyMapNode node in map.Nodes)
        {
            // Shapes other than Circle, Square and Institution fall back to the primary accent.
            Color color = node.Shape switch
            {
                FamilyMapShape.Circle => Mother,
                FamilyMapShape.Square => Father,
                FamilyMapShape.Institution => Institution,
                _ => Primary,
            };
            // Children get a thinner outline (1.6 against 2.2). People outside the household get a
            // dashed outline.
            Pen nodeStroke = new(
                new SolidColorBrush(color),
                node.IsChild ? 1.6 : 2.2,
                node.OutsideHousehold ? new DashStyle([4, 3], 0) : null);
            SolidColorBrush fill = new(palette.NodeFill);
            Rect bounds = new(node.X, node.Y, node.Width, node.Height);
            switch (node.Shape)
            {
                case FamilyMapShape.Circle:
                    ctx.DrawEllipse(fill, nodeStroke, bounds);
                    break;
                case FamilyMapShape.Square:
                    ctx.DrawRectangle(fill, nodeStroke, bounds, 0);
                    break;
                case FamilyMapShape.Institution:
                    // A corner radius of half the height turns the rectangle into a pill with
                    // round ends.
                    ctx.DrawRectangle(fill, nodeStroke, bounds, node.Height / 2, node.Height / 2);
                    break;
                default:
                    // Any other shape is a rectangle with corners of radius 12.
                    ctx.DrawRectangle(fill, nodeStroke, bounds, 12, 12);
                    break;
            }

            // Deceased reads as a cross drawn over the node rather than dimmer ink and, unlike a tint, still
            // says so in greyscale.
            if (node.IsDeceased)
            {
                // For a circle, 0.1464 ≈ (1 − 1/√2)/2 puts the cross ends on the outline at 45°.
                // For a width of 100, the point (14.64, 14.64) is 35.36 = 50/√2 from the centre on
                // each axis. For rectangles the cross keeps a 4% margin from the edges.
                double inset = node.Shape == FamilyMapShape.Circle ? 0.1464 : 0.04;
                Pen cross = new(new SolidColorBrush(palette.Caption), 1.4);
                ctx.DrawLine(cross, new Point(node.X + (node.Width * inset), node.Y + (node.Height * inset)), new Point(node.X + (node.Width * (1 - inset)), node.Y + (node.Height * (1 - inset))));
                ctx.DrawLine(cross, new Point(node.X + (node.Width * (1 - inset)), node.Y + (node.Height * inset)), new Point(node.X + (node.Width * inset), node.Y + (node.Height * (1 - inset))));
            }

            // A long caption wraps onto two lines in a smaller size and moves the label up.
            bool hasCaption = !string.IsNullOrWhiteSpace(node.Caption);
            // More than 22 characters counts as a long caption.
            bool longCaption = hasCaption && node.Caption.Length > 22;
            // With a caption, the label sits 8 (long) or 12 (short) below the top. Without one it
            // is roughly centred: a node 60 high puts its 20-high label box at y + 21.
            DrawText(ctx, node.Label, 13, FontWeight.Bold, palette.Text, new Rect(node.X + 8, node.Y + (hasCaption ? (longCaption ? 8 : 12) : (node.Height / 2) - 9), node.Width - 16, 20), TextAlignment.Center);
            if (hasCaption)
            {
                // A long caption is drawn at 9.5 size in up to two lines in a 30-high box at y +
                // 29. A short one is drawn at 11 size in one line at y + 34.
                DrawText(ctx, node.Caption, longCaption ? 9.5 : 11, FontWeight.Normal, palette.Caption, new Rect(node.X + 6, node.Y + (longCaption ? 29 : 34), node.Width - 12, longCaption ? 30 : 18), TextAlignment.Center, maxLines: longCaption ? 2 : 1);
            }
        }
    }

    /// <summary>
    /// Text wraps at the bounds width, stops at maxLines and ends in an ellipsis when cut. Only the
    /// top-left corner of bounds places it, so its height does not clip. A width of at least 1
    /// guards against narrow or negative boxes.
    /// </summary>
    private static void DrawText(DrawingContext ctx, string text, double size, FontWeight weight, Color color, Rect bounds, TextAlignment alignment, int maxLines = 1)
    {
        FormattedText formatted = new(
            text,
            CultureInfo.CurrentUICulture,
            FlowDirection.LeftToRight,
            new Typeface(FontFamily.Default, FontStyle.Normal, weight),
            size,
            new SolidColorBrush(color))
        {
            MaxTextWidth = Math.Max(1, bounds.Width),
            MaxLineCount = maxLines,
            Trimming = TextTrimming.CharacterEllipsis,
            TextAlignment = alignment,
        };
        ctx.DrawText(formatted, bounds.TopLeft);
    }

    /// <summary>
    /// The map as a PNG, drawn with the light palette at <paramref name="scale"/> times 96 dpi.
    /// </summary>
    public static byte[] RenderPng(FamilyMap map, double scale = 2d)
    {
        using RenderTargetBitmap bitmap = new(
            new PixelSize((int)Math.Ceiling(map.Width * scale), (int)Math.Ceiling(map.Height * scale)),
            new Vector(96 * scale, 96 * scale));
        // A map of 400 by 300 at scale 2 gives an 800 by 600 pixel bitmap at 192 dpi, so map units
        // still map to 96 per inch. The context is disposed before saving, so drawing is finished
        // first.
        using (DrawingContext ctx = bitmap.CreateDrawingContext())
        {
            Draw(ctx, map, FamilyMapPalette.Light);
        }

        using MemoryStream stream = new();
        bitmap.Save(stream);
        return stream.ToArray();
    }
}

/// <summary>
/// Shows a <see cref="FamilyMap"/> in the current light or dark theme; a missing or empty map takes no space.
/// </summary>
public sealed class FamilyMapControl : Control
{
    /// <summary>
    /// Null or empty maps are allowed and make the control collapse to nothing.
    /// </summary>
    public static readonly StyledProperty<FamilyMap?> MapProperty = AvaloniaProperty.Register<FamilyMapControl, FamilyMap?>(nameof(Map));

    static FamilyMapControl()
    {
        // Setting Map both redraws and re-measures, because the control's size comes from the map.
        AffectsRender<FamilyMapControl>(MapProperty);
        AffectsMeasure<FamilyMapControl>(MapProperty);
    }

    public FamilyMap? Map
    {
        get => GetValue(MapProperty);
        set => SetValue(MapProperty, value);
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // Returns the map's own size whatever space is offered. A null or empty map measures 0 by
        // 0.
        return Map is not { IsEmpty: false } map ? new Size(0, 0) : new Size(map.Width, map.Height);
    }

    public override void Render(DrawingContext context)
    {
        if (Map is not { IsEmpty: false } map)
        {
            return;
        }

        // The theme is read at each render. With no current application, the light palette is
        // used.
        bool dark = Application.Current?.ActualThemeVariant == ThemeVariant.Dark;
        FamilyMapRenderer.Draw(context, map, dark ? FamilyMapPalette.Dark : FamilyMapPalette.Light);
    }
}

/// <summary>An interactive pen pad for client signature capture.</summary>
public sealed class InkPadControl : Control
{
    static InkPadControl()
    {
        // Changing the ink thickness triggers a redraw.
        AffectsRender<InkPadControl>(InkThicknessProperty);
    }

    public InkPadControl()
    {
        // Clipping keeps strokes dragged past the edge from painting outside the pad.
        ClipToBounds = true;
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    public double InkThickness
    {
        get => GetValue(InkThicknessProperty);
        set => SetValue(InkThicknessProperty, value);
    }

    public static readonly StyledProperty<double> InkThicknessProperty =
        AvaloniaProperty.Register<InkPadControl, double>(nameof(InkThickness), defaultValue: 2.5);

    public event EventHandler? ContentChanged;

    /// <summary>
    /// True only when some stroke has a point. Strokes begun by a press always do, but loaded
    /// strokes can be empty.
    /// </summary>
    public bool HasContent => _strokes.Any(s => s.Count > 0);

    public void Clear()
    {
        _strokes.Clear();
        _current = null;
        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Removes the most recent stroke, even one still being drawn. Clearing _current stops later
    /// moves from extending the removed list.
    /// </summary>
    public void Undo()
    {
        if (_strokes.Count == 0)
        {
            return;
        }

        _strokes.RemoveAt(_strokes.Count - 1);
        _current = null;
        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Re-loads a previously captured signature so it can be amended without re-asking from zero.</summary>
    public void LoadPoints(byte[]? json)
    {
        // Loading replaces all existing strokes. Malformed JSON leaves the pad empty, and
        // ContentChanged is still raised.
        _strokes.Clear();
        _current = null;

        if (json is { Length: > 0 })
        {
            try
            {
                List<List<float[]>>? strokes = System.Text.Json.JsonSerializer.Deserialize<List<List<float[]>>>(json);
                if (strokes is not null)
                {
                    foreach (List<float[]> s in strokes)
                    {
                        // Entries with fewer than two numbers are dropped and extra numbers
                        // ignored. A stroke left with no points is kept, but render and HasContent
                        // skip it.
                        _strokes.Add(s.Where(p => p.Length >= 2).Select(p => new Point(p[0], p[1])).ToList());
                    }
                }
            }
            catch (System.Text.Json.JsonException)
            {
            }
        }

        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    public byte[] SerializePoints()
    {
        // Writes an array of strokes, each an array of [x, y] float pairs, which LoadPoints reads
        // back. Coordinates lose precision from double to float.
        return System.Text.Json.JsonSerializer.SerializeToUtf8Bytes<List<List<float[]>>>([.. _strokes
            .Select(s => s.Select(p => new[] { (float)p.X, (float)p.Y }).ToList())]);
    }

    public byte[] RenderPng(double scale = 2.0)
    {
        // Before layout the bounds are zero, so the export falls back to 600 by 300.
        double w = Bounds.Width > 0 ? Bounds.Width : 600;
        double h = Bounds.Height > 0 ? Bounds.Height : 300;
        return SignatureImageRenderer.RenderPng(_strokes, w, h, InkThickness, scale);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        PointerPoint pt = e.GetCurrentPoint(this);
        // A stroke starts on a left press or on any pen contact. Other buttons are ignored.
        if (!pt.Properties.IsLeftButtonPressed && pt.Pointer.Type != PointerType.Pen)
        {
            return;
        }

        // The stroke begins with the press point and is added to the list at once. Capturing the
        // pointer keeps moves and the release coming here after the pointer leaves the pad.
        _current = [e.GetPosition(this)];
        _strokes.Add(_current);
        e.Pointer.Capture(this);
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        // Moves with no stroke in progress, such as hovering, are ignored.
        if (_current is null)
        {
            return;
        }

        _current.Add(e.GetPosition(this));
        InvalidateVisual();
        e.Handled = true;
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_current is null)
        {
            return;
        }

        // The release point ends the stroke. ContentChanged fires once per finished stroke, not on
        // every move.
        _current.Add(e.GetPosition(this));
        _current = null;
        e.Pointer.Capture(null);
        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
        e.Handled = true;
    }

    protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e)
    {
        base.OnPointerCaptureLost(e);
        // The stroke ends without a final point, and no further points are added to it.
        if (_current is not null)
        {
            // Keep the stroke drawn so far when the platform takes pointer capture mid-stroke.
            _current = null;
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Strokes are kept in drawing order, so the last one is what Undo removes. While dragging,
    /// _current is the same list as the last entry of _strokes.
    /// </summary>
    private readonly List<List<Point>> _strokes = [];
    private List<Point>? _current;

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        // The pad is always white with corner radius 8, whatever the theme, so black ink stays
        // visible.
        context.FillRectangle(Brushes.White, new Rect(Bounds.Size), 8);

        Pen pen = new(Brushes.Black, InkThickness, lineCap: PenLineCap.Round, lineJoin: PenLineJoin.Round);
        foreach (List<Point> stroke in _strokes)
        {
            if (stroke.Count == 0)
            {
                continue;
            }

            // A single-point stroke is drawn as a dot with a diameter equal to InkThickness,
            // because a one-point line would show nothing.
            if (stroke.Count == 1)
            {
                context.DrawEllipse(Brushes.Black, null, stroke[0], InkThickness / 2, InkThickness / 2);
                continue;
            }

            // Open, unfilled figures make each stroke a polyline rather than a closed shape. Round
            // caps and joins smooth the corners.
            StreamGeometry geometry = new();
            using (StreamGeometryContext gc = geometry.Open())
            {
                gc.BeginFigure(stroke[0], false);
                for (int i = 1; i < stroke.Count; i++)
                {
                    gc.LineTo(stroke[i]);
                }

                gc.EndFigure(false);
            }

            context.DrawGeometry(null, pen, geometry);
        }
    }
}
