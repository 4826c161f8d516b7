namespace GalneRen.Core.Services.Travel;

/// <summary>A point of a route sketch in drawing units.</summary>
public readonly record struct SketchPoint(double X, double Y);

/// <summary>
/// A track laid out for drawing in a box: the line and its start and end. Empty when there is
/// nothing to draw.
/// </summary>
public sealed record RouteSketch(IReadOnlyList<SketchPoint> Points)
{
    public static RouteSketch Empty { get; } = new(Array.Empty<SketchPoint>());

    public bool IsEmpty => Points.Count == 0;

    public SketchPoint? Start => Points.Count > 0 ? Points[0] : null;

    public SketchPoint? End => Points.Count > 0 ? Points[^1] : null;
}

/// <summary>
/// Fits a GPS track into a drawing box (north up, same scale on both axes, a margin on every
/// side), using the local equirectangular projection of <see cref="TrackSimplifier"/>.
/// </summary>
public static class RouteSketchLayout
{
    /// <summary>Space kept free around the line, in drawing units.</summary>
    public const double Margin = 12.0;

    public static RouteSketch Compute(IReadOnlyList<TrackPoint> points, double width, double height)
    {
        ArgumentNullException.ThrowIfNull(points);
        var valid = points.Where(p => p.HasValidCoordinates).ToList();
        if (valid.Count == 0 || !(width > 0) || !(height > 0)) return RouteSketch.Empty;

        var cosine = Math.Cos(GeoMath.ToRadians(valid.Average(p => p.Latitude)));
        var xs = valid.Select(p => p.Longitude * cosine).ToList();
        var ys = valid.Select(p => p.Latitude).ToList();
        double minX = xs.Min(), maxX = xs.Max(), minY = ys.Min(), maxY = ys.Max();
        var innerW = Math.Max(0, width - 2 * Margin);
        var innerH = Math.Max(0, height - 2 * Margin);
        var spanX = maxX - minX;
        var spanY = maxY - minY;
        // One scale for both axes keeps the shape; a single spot is drawn in the middle.
        var scale = spanX <= 0 && spanY <= 0
            ? 0
            : Math.Min(spanX > 0 ? innerW / spanX : double.MaxValue, spanY > 0 ? innerH / spanY : double.MaxValue);
        var offsetX = Margin + (innerW - spanX * scale) / 2;
        var offsetY = Margin + (innerH - spanY * scale) / 2;
        var result = new List<SketchPoint>(valid.Count);
        for (var i = 0; i < valid.Count; i++)
            result.Add(new SketchPoint(offsetX + (xs[i] - minX) * scale, offsetY + (maxY - ys[i]) * scale));
        return new RouteSketch(result);
    }
}
