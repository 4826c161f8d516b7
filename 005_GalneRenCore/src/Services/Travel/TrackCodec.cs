/*
 * Converts GPS track points to and from a line-based text form. Encode writes each point's
 * coordinates, its timestamp as unix milliseconds and, only when present, its accuracy. Decode and
 * IsValid both go through TryDecode, which is all-or-nothing: one bad line discards every point.
 * Decode turns that failure into an empty list, while IsValid also rejects a track with no points.
 */
using System.Globalization;
using System.Text;

namespace GalneRen.Core.Services.Travel;

/// <summary>
/// Text form of a GPS track as stored on a trip: one point per line,
/// "latitude;longitude;unix-milliseconds[;accuracy]", invariant culture.
/// </summary>
public static class TrackCodec
{
    public static string Encode(IEnumerable<TrackPoint> points)
    {
        ArgumentNullException.ThrowIfNull(points);
        var text = new StringBuilder();
        foreach (var p in points)
        {
            // The separator goes before every point except the first, so there is no trailing
            // newline and an empty sequence gives an empty string.
            if (text.Length > 0) text.Append('\n');
            // "0.######" rounds to six decimals and drops trailing zeros, so 52.5 is written as
            // "52.5" and finer digits do not survive a round trip.
            text.Append(p.Latitude.ToString("0.######", CultureInfo.InvariantCulture)).Append(';')
                .Append(p.Longitude.ToString("0.######", CultureInfo.InvariantCulture)).Append(';')
                .Append(p.Timestamp.ToUnixTimeMilliseconds().ToString(CultureInfo.InvariantCulture));
            if (p.AccuracyMeters is { } accuracy)
                text.Append(';').Append(accuracy.ToString("0.#", CultureInfo.InvariantCulture));
        }

        return text.ToString();
    }

    /// <summary>The points of a stored track; an empty or damaged track gives no points.</summary>
    public static IReadOnlyList<TrackPoint> Decode(string? track) =>
        TryDecode(track, out var points) ? points : [];

    /// <summary>True when every line of the track is a point with valid coordinates.</summary>
    public static bool IsValid(string? track) => TryDecode(track, out var points) && points.Count > 0;

    private static bool TryDecode(string? track, out List<TrackPoint> points)
    {
        points = [];
        if (string.IsNullOrWhiteSpace(track)) return false;
        // Empty lines are dropped and entries trimmed, so a stray "\r" from CRLF endings does not
        // break parsing.
        foreach (var line in track.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var parts = line.Split(';');
            // A line must have three or four fields, and milliseconds outside the checked bounds
            // reject the track before they reach the conversion below.
            if (parts.Length is < 3 or > 4
                || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)
                || !long.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var ms)
                || ms < -62135596800000 || ms > 253402300799999)
            {
                // Reset so a failed decode returns no points rather than the ones parsed before
                // the bad line.
                points = [];
                return false;
            }

            double? accuracy = null;
            if (parts.Length == 4)
            {
                if (!double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out var acc))
                {
                    points = [];
                    return false;
                }
                accuracy = acc;
            }

            var point = new TrackPoint(lat, lon, DateTimeOffset.FromUnixTimeMilliseconds(ms), accuracy);
            if (!point.HasValidCoordinates)
            {
                points = [];
                return false;
            }
            points.Add(point);
        }

        return true;
    }
}
