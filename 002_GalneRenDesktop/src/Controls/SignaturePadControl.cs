/*
 * Captures freehand signatures as a list of strokes, each stroke being a list of points in control
 * coordinates. Pressing the left button starts a stroke and captures the pointer, moves extend it,
 * and release or capture loss ends it. ContentChanged fires when a stroke ends, when a stroke is
 * added in code and on Clear. Render paints a white pad with a dashed baseline and the ink, and
 * RenderPng hands the same strokes to SignatureImageRenderer for export.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;

namespace GalneRen.Desktop.Controls;

public sealed class SignaturePadControl : Control
{
    public static readonly StyledProperty<IBrush?> InkBrushProperty =
        AvaloniaProperty.Register<SignaturePadControl, IBrush?>(nameof(InkBrush), Brushes.Black);
    public static readonly StyledProperty<double> InkThicknessProperty =
        AvaloniaProperty.Register<SignaturePadControl, double>(nameof(InkThickness), 2.5);
    /// <summary>
    /// _current refers to the list already stored in _strokes, so points appended during a drag
    /// show up in the stored stroke straight away.
    /// </summary>
    private readonly List<List<Point>> _strokes = [];
    private List<Point>? _current;
    static SignaturePadControl()
    {
        AffectsRender<SignaturePadControl>(InkBrushProperty, InkThicknessProperty);
    }
    /// <summary>
    /// Clipping keeps ink drawn while the pointer is dragged outside the control from painting
    /// beyond the pad.
    /// </summary>
    public SignaturePadControl() => ClipToBounds = true;
    protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnAttachedToVisualTree(e);
        // ??= keeps any cursor set from outside and only supplies the crosshair as a default.
        Cursor ??= new Cursor(StandardCursorType.Cross);
    }
    public IBrush? InkBrush { get => GetValue(InkBrushProperty); set => SetValue(InkBrushProperty, value); }
    public double InkThickness { get => GetValue(InkThicknessProperty); set => SetValue(InkThicknessProperty, value); }
    public event EventHandler? ContentChanged;
    /// <summary>
    /// Only strokes with at least two points count. A press followed by a release always stores two
    /// points, so even a tap counts. A one-point stroke can only come from AddStroke or from
    /// capture being lost before release.
    /// </summary>
    public bool HasContent => _strokes.Any(s => s.Count > 1);
    public IReadOnlyList<IReadOnlyList<Point>> Strokes => _strokes;
    public void AddStroke(IEnumerable<Point> points)
    {
        var stroke = points.ToList();
        // An empty sequence is ignored and raises no ContentChanged.
        if (stroke.Count == 0) { return; }
        _strokes.Add(stroke);
        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }
    public void Clear()
    {
        _strokes.Clear();
        _current = null;
        InvalidateVisual();
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }
    /// <summary>
    /// Falls back to a 600 by 200 canvas when the control has not been laid out, so the export
    /// still has a size.
    /// </summary>
    public byte[] RenderPng(double scale = 2) => SignatureImageRenderer.RenderPng(_strokes, Bounds.Width > 0 ? Bounds.Width : 600, Bounds.Height > 0 ? Bounds.Height : 200,
        InkThickness, scale);
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed) { return; }
        // The stroke is stored as soon as the press happens. A drag that is later interrupted
        // therefore keeps whatever points it had collected.
        _current = [e.GetPosition(this)];
        _strokes.Add(_current);
        // Capturing the pointer keeps move and release events coming here while the pointer is
        // outside the control, so the stroke is closed properly.
        e.Pointer.Capture(this);
        e.Handled = true;
    }
    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        if (_current is null) { return; }
        _current.Add(e.GetPosition(this));
        InvalidateVisual();
        e.Handled = true;
    }
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        if (_current is null) { return; }
        // The release position is appended as the stroke's final point before the stroke is
        // closed.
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
        if (_current is null) { return; }
        // The partial stroke stays in _strokes. Only the active reference is dropped, and the
        // change is announced.
        _current = null; ContentChanged?.Invoke(this, EventArgs.Empty);
    }
    public override void Render(DrawingContext context)
    {
        base.Render(context);
        context.FillRectangle(Brushes.White, new Rect(Bounds.Size), 8);
        // The baseline sits at 72% of the height, for example y 144 on a 200-high pad, with an
        // 18-unit margin on each side.
        var baseline = Bounds.Height * .72;
        var baselinePen = new Pen(new SolidColorBrush(Color.FromArgb(80, 96, 96, 96)), 1, new DashStyle([4, 4], 0));
        context.DrawLine(baselinePen, new Point(18, baseline), new Point(Bounds.Width - 18, baseline));
        var pen = new Pen(InkBrush ?? Brushes.Black, InkThickness, null, PenLineCap.Round, PenLineJoin.Round);
        foreach (var stroke in _strokes)
        {
            // A single point would make no visible zero-length line, so it is drawn as a dot whose
            // diameter equals the ink thickness.
            if (stroke.Count == 1) { context.DrawEllipse(InkBrush ?? Brushes.Black, null, stroke[0], InkThickness / 2, InkThickness / 2); continue; }
            var geometry = new StreamGeometry();
            using (var g = geometry.Open())
            {
                g.BeginFigure(stroke[0], false);
                for (var i = 1; i < stroke.Count; i++) { g.LineTo(stroke[i]); }
                g.EndFigure(false);
            }
            context.DrawGeometry(null, pen, geometry);
        }
    }
}
