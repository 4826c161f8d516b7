namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Vereinfacht eine GPS-Aufzeichnung für die Anzeige, ohne die übergebene
/// Aufzeichnung zu verändern.
///
/// Verfahren: Douglas-Peucker über WGS84 mit lokaler equirektangulärer Projektion
/// am Breitengrad des Startpunkts.
/// </summary>
public static class TrackSimplifier
{
    /// <summary>
    /// Vereinfacht die Aufzeichnung mit der gegebenen Toleranz (Meter zwischen
    /// Original- und vereinfachter Linie). Erster und letzter Punkt bleiben immer.
    /// </summary>
    public static IReadOnlyList<TrackPoint> Simplify(
        IReadOnlyList<TrackPoint> points,
        double toleranceMeters)
    {
        ArgumentNullException.ThrowIfNull(points);
        if (points.Count <= 2 || toleranceMeters <= 0.0)
        {
            // Returns a copy so the caller never shares a list with the input.
            return points.ToList();
        }

        var origin = points[0];
        // The projection is only accurate near the start point; very long north–south tracks
        // distort x distances.
        var cosine = Math.Cos(GeoMath.ToRadians(origin.Latitude));
        var x = new double[points.Count];
        var y = new double[points.Count];
        for (var i = 0; i < points.Count; i++)
        {
            // 6371008.8 m is the mean Earth radius, so x and y are metres from the start point.
            x[i] = GeoMath.ToRadians(points[i].Longitude - origin.Longitude) * cosine * 6371008.8;
            y[i] = GeoMath.ToRadians(points[i].Latitude - origin.Latitude) * 6371008.8;
        }

        var keep = new bool[points.Count];
        keep[0] = true;
        keep[^1] = true;

        // Rekursion als expliziter Stapel, damit lange Aufzeichnungen keinen tiefen
        // Aufrufstapel brauchen.
        var stack = new Stack<(int Start, int End)>();
        stack.Push((0, points.Count - 1));

        while (stack.Count > 0)
        {
            var (start, end) = stack.Pop();
            // A segment without interior points has nothing left to test.
            if (end - start < 2)
            {
                continue;
            }

            var farthest = -1.0;
            var farthestIndex = -1;
            for (var i = start + 1; i < end; i++)
            {
                var distance = SegmentDistance(x[i], y[i], x[start], y[start], x[end], y[end]);
                // Strict comparison keeps the first of equally distant points, so the result is
                // deterministic.
                if (distance > farthest)
                {
                    farthest = distance;
                    farthestIndex = i;
                }
            }

            // Points exactly at the tolerance are dropped. Both halves are pushed, and their order
            // does not matter because keep is read in index order afterwards.
            if (farthestIndex >= 0 && farthest > toleranceMeters)
            {
                keep[farthestIndex] = true;
                stack.Push((start, farthestIndex));
                stack.Push((farthestIndex, end));
            }
        }

        var result = new List<TrackPoint>();
        for (var i = 0; i < points.Count; i++)
        {
            if (keep[i])
            {
                result.Add(points[i]);
            }
        }

        return result;
    }

    /// <summary>
    /// Abstand des Punkts (px, py) von der Strecke zwischen (ax, ay) und (bx, by).
    /// </summary>
    private static double SegmentDistance(double px, double py, double ax, double ay, double bx, double by)
    {
        var dx = bx - ax;
        var dy = by - ay;
        var lengthSquared = dx * dx + dy * dy;
        // Start and end coincide, as in a closed loop, so the distance falls back to plain point
        // distance.
        if (lengthSquared <= double.Epsilon)
        {
            return Math.Sqrt((px - ax) * (px - ax) + (py - ay) * (py - ay));
        }

        // t is clamped to the segment, so points beyond the ends are measured to the nearest end
        // point, not to the infinite line.
        var t = Math.Clamp(((px - ax) * dx + (py - ay) * dy) / lengthSquared, 0.0, 1.0);
        var nearestX = ax + t * dx;
        var nearestY = ay + t * dy;
        return Math.Sqrt((px - nearestX) * (px - nearestX) + (py - nearestY) * (py - nearestY));
    }
}
