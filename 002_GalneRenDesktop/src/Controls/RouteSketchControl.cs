/*
 * Renders a list of track points as a schematic line inside a dashed rounded frame. ComputeSketch
 * passes the points and the current bounds to RouteSketchLayout, which returns the scaled points
 * plus start and end markers. Render draws the frame, then the polyline, then the two end dots, so
 * the dots sit on top of the line. Changing Points or resizing the control triggers a repaint.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using GalneRen.Core.Services.Travel;

namespace GalneRen.Desktop.Controls;

/// <summary>Draws the abstract schematic line of a route: a polyline
/// between start and end, no map. Kept quiet and tasteful rather than flashy.</summary>
public sealed class RouteSketchControl : Control
{
    public static readonly StyledProperty<IReadOnlyList<TrackPoint>?> PointsProperty =
        AvaloniaProperty.Register<RouteSketchControl, IReadOnlyList<TrackPoint>?>(nameof(Points));
    private static readonly IBrush StartBrush = new SolidColorBrush(Color.Parse("#2E9E5B"));
    private static readonly IBrush EndBrush = new SolidColorBrush(Color.Parse("#D9534F"));
    static RouteSketchControl() { AffectsRender<RouteSketchControl>(PointsProperty); }
    public RouteSketchControl() => SizeChanged += (_, _) => InvalidateVisual();
    public IReadOnlyList<TrackPoint>? Points { get => GetValue(PointsProperty); set => SetValue(PointsProperty, value); }

    /// <summary>
    /// A null or empty point list gives RouteSketch.Empty without calling the layout.
    /// </summary>
    public RouteSketch ComputeSketch()
        => Points is { Count: > 0 } points
            ? RouteSketchLayout.Compute(points, Bounds.Width, Bounds.Height)
            : RouteSketch.Empty;

    public override void Render(DrawingContext context)
    {
        base.Render(context);
        var dark = ActualThemeVariant == Avalonia.Styling.ThemeVariant.Dark;
        var hairline = Brush("Hairline", dark ? "#303338" : "#E2E4E8");
        var brand = Brush("Brand", "#0E6E77");

        // A quiet diagram frame around the region the sketch occupies.
        var frame = new Rect(.5, .5, Math.Max(0, Bounds.Width - 1), Math.Max(0, Bounds.Height - 1));
        context.DrawRectangle(null, new Pen(hairline, 1, new DashStyle([3, 4], 0)), frame, 10, 10);

        var sketch = ComputeSketch();
        // The frame is drawn before this check, so a control with no route still shows its empty
        // frame.
        if (sketch.IsEmpty) { return; }

        // A sketch with a single point skips the line and only gets its start and end dots.
        if (sketch.Points.Count > 1)
        {
            var path = new StreamGeometry();
            using (var ctx = path.Open())
            {
                ctx.BeginFigure(new Point(sketch.Points[0].X, sketch.Points[0].Y), false);
                for (var i = 1; i < sketch.Points.Count; i++)
                {
                    ctx.LineTo(new Point(sketch.Points[i].X, sketch.Points[i].Y));
                }
                ctx.EndFigure(false);
            }
            context.DrawGeometry(null, new Pen(brand, 3, null, PenLineCap.Round, PenLineJoin.Round), path);
        }

        // A non-empty sketch is expected to always carry both Start and End.
        Dot(context, sketch.Start!.Value, StartBrush);
        Dot(context, sketch.End!.Value, EndBrush);
    }

    private static void Dot(DrawingContext context, SketchPoint p, IBrush brush)
    {
        // The white disc of radius 6.5 under the coloured disc of radius 4.5 leaves a 2-unit white
        // ring, which separates the dot from the line beneath it.
        context.DrawEllipse(Brushes.White, null, new Point(p.X, p.Y), 6.5, 6.5);
        context.DrawEllipse(brush, null, new Point(p.X, p.Y), 4.5, 4.5);
    }

    private IBrush Brush(string key, string fallback) =>
        this.TryFindResource(key, ActualThemeVariant, out var value) && value is IBrush brush
            ? brush
            : new SolidColorBrush(Color.Parse(fallback));
}
