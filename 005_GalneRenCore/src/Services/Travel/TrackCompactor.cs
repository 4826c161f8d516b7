namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Encodes a track within a size limit: the track is simplified with growing tolerance until its
/// text fits; start and end always stay.
/// </summary>
public static class TrackCompactor
{
    private static readonly double[] Tolerances = [0.0, 2.0, 5.0, 10.0, 20.0, 40.0, 80.0, 160.0, 320.0, 640.0, 1280.0];

    /// <summary>The encoded track, at most <paramref name="maxChars"/> long; null when nothing fits.</summary>
    public static string? Compact(IReadOnlyList<TrackPoint> points, int maxChars)
    {
        ArgumentNullException.ThrowIfNull(points);
        foreach (var tolerance in Tolerances)
        {
            var text = TrackCodec.Encode(TrackSimplifier.Simplify(points, tolerance));
            if (text.Length <= maxChars) return text;
        }

        // Even the coarsest line is too long: keep start and end only.
        var ends = TrackCodec.Encode(points.Count > 1 ? [points[0], points[^1]] : points);
        return ends.Length <= maxChars ? ends : null;
    }
}
