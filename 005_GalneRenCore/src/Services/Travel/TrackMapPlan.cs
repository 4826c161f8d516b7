namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Plan für das Kartenbild einer Fahrt: die auf eine Höchstzahl von Punkten reduzierte
/// Aufzeichnung samt Mittelpunkt und Ausschnitt in Grad. Der Ausschnitt wird um einen
/// Randfaktor vergrößert und nie kleiner als eine Mindestspanne in Metern.
/// </summary>
public sealed class TrackMapPlan
{
    /// <summary>
    /// Upper bound on points handed to the map; Build raises anything below 2 to 2 so start and end
    /// both survive.
    /// </summary>
    public const int DefaultMaxPoints = 600;

    /// <summary>
    /// Factor on the raw extent; 1.4 leaves a 20 % margin on each side. Non-finite values or values
    /// below 1.0 fall back to this default.
    /// </summary>
    public const double DefaultPaddingFactor = 1.4;

    /// <summary>
    /// Kleinste Kante des Ausschnitts in Metern.
    /// </summary>
    public const double MinimumSpanMeters = 500.0;

    /// <summary>
    /// Degrees of latitude are treated as fixed length, so 500 m gives about 0.00449° of latitude.
    /// </summary>
    private const double MetersPerDegreeLatitude = 111320.0;

    /// <summary>
    /// Tried in ascending order; the first tolerance that gets the point count under the cap wins.
    /// 0.0 returns the input unchanged.
    /// </summary>
    private static readonly double[] Tolerances =
        [0.0, 2.0, 5.0, 10.0, 20.0, 40.0, 80.0, 160.0, 320.0, 640.0, 1280.0];

    private TrackMapPlan(
        IReadOnlyList<TrackPoint> points,
        double centerLatitude,
        double centerLongitude,
        double latitudeDegrees,
        double longitudeDegrees)
    {
        Points = points;
        CenterLatitude = centerLatitude;
        CenterLongitude = centerLongitude;
        LatitudeDegrees = latitudeDegrees;
        LongitudeDegrees = longitudeDegrees;
    }

    public static TrackMapPlan Empty { get; } =
        new(Array.Empty<TrackPoint>(), 0.0, 0.0, 0.0, 0.0);

    public IReadOnlyList<TrackPoint> Points { get; }

    public double CenterLatitude { get; }

    public double CenterLongitude { get; }

    public double LatitudeDegrees { get; }

    public double LongitudeDegrees { get; }

    public bool IsEmpty => Points.Count == 0;

    public bool HasLine => Points.Count > 1;

    public TrackPoint? Start => Points.Count > 0 ? Points[0] : null;

    public TrackPoint? End => Points.Count > 1 ? Points[^1] : null;

    public static TrackMapPlan Build(
        IReadOnlyList<TrackPoint> points,
        int maxPoints = DefaultMaxPoints,
        double paddingFactor = DefaultPaddingFactor)
    {
        ArgumentNullException.ThrowIfNull(points);
        var valid = points.Where(IsValid).ToList();
        if (valid.Count == 0) return Empty;

        // The extent below is taken from all valid points, not the reduced ones, so thinning never
        // shrinks the map section.
        var reduced = Reduce(valid, Math.Max(2, maxPoints));

        var minLatitude = valid.Min(static p => p.Latitude);
        var maxLatitude = valid.Max(static p => p.Latitude);
        var minLongitude = valid.Min(static p => p.Longitude);
        var maxLongitude = valid.Max(static p => p.Longitude);
        var centerLatitude = (minLatitude + maxLatitude) / 2.0;
        var centerLongitude = (minLongitude + maxLongitude) / 2.0;

        // Die Mindestspanne in Längengrad wächst mit der Breite, weil die Meridiane
        // zu den Polen hin zusammenlaufen.
        var cosine = Math.Max(0.01, Math.Cos(GeoMath.ToRadians(centerLatitude)));
        // A factor below 1.0 would crop the track, so only finite values of at least 1.0 are
        // taken.
        var padding = double.IsFinite(paddingFactor) && paddingFactor >= 1.0
            ? paddingFactor
            : DefaultPaddingFactor;
        var minimumLatitudeSpan = MinimumSpanMeters / MetersPerDegreeLatitude;
        var minimumLongitudeSpan = MinimumSpanMeters / (MetersPerDegreeLatitude * cosine);
        // Example: a track 0.002° high gives 0.0028° padded, which is raised to the minimum of
        // about 0.00449°. The span is capped at 170°.
        var latitudeSpan = Math.Clamp(
            Math.Max((maxLatitude - minLatitude) * padding, minimumLatitudeSpan),
            minimumLatitudeSpan,
            170.0);
        var longitudeSpan = Math.Clamp(
            Math.Max((maxLongitude - minLongitude) * padding, minimumLongitudeSpan),
            minimumLongitudeSpan,
            360.0);

        // Zero-span tracks, such as a single point, still get a visible 500 m section.
        return new TrackMapPlan(reduced, centerLatitude, centerLongitude, latitudeSpan, longitudeSpan);
    }

    private static bool IsValid(TrackPoint p) =>
        double.IsFinite(p.Latitude) && double.IsFinite(p.Longitude) &&
        p.Latitude >= -90.0 && p.Latitude <= 90.0 &&
        p.Longitude >= -180.0 && p.Longitude <= 180.0;

    /// <summary>
    /// Reduziert die Punkte mit wachsender Toleranz, bis höchstens <paramref name="maxPoints"/>
    /// übrig sind. Reicht auch die größte Toleranz nicht, werden gleichmäßig verteilte Punkte
    /// gewählt; der letzte Punkt bleibt immer erhalten.
    /// </summary>
    private static IReadOnlyList<TrackPoint> Reduce(List<TrackPoint> points, int maxPoints)
    {
        if (points.Count <= maxPoints) return points;

        foreach (var tolerance in Tolerances)
        {
            var simplified = TrackSimplifier.Simplify(points, tolerance);
            if (simplified.Count <= maxPoints) return simplified;
        }

        var coarsest = TrackSimplifier.Simplify(points, Tolerances[^1]);
        // Evenly spaced indices across the coarsest result, e.g. 1001 points with maxPoints 600
        // gives a step of about 1.67.
        var step = (double)(coarsest.Count - 1) / (maxPoints - 1);
        var sampled = new List<TrackPoint>(maxPoints);
        for (var i = 0; i < maxPoints; i++)
        {
            sampled.Add(coarsest[(int)Math.Round(i * step)]);
        }

        // Rounding must land on the last index, but this assignment guarantees the end point
        // regardless.
        sampled[^1] = coarsest[^1];
        return sampled;
    }
}
