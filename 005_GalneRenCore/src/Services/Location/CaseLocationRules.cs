/*
 * Holds the timing, radius and accuracy limits used for location matching, together with the
 * distance and fix checks that apply them. The matcher calls DistanceMeters, IsActive and the
 * radius and retry constants defined here.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Location;

public static class CaseLocationRules
{
    public static readonly TimeSpan LocationTimeout = TimeSpan.FromSeconds(6);

    public static readonly TimeSpan MaxFixAge = TimeSpan.FromMinutes(2);

    public static readonly TimeSpan ReopenCooldown = TimeSpan.FromMinutes(30);

    public static readonly TimeSpan MinEvaluationInterval = TimeSpan.FromSeconds(20);

    public const double MatchRadiusMeters = 150;

    public const double MaxAccuracyMeters = 100;

    public const double EarthRadiusMeters = 6_371_008.8;

    public const int MaxGeocodingRequestsPerRun = 10;

    public static readonly TimeSpan GeocodingRetryAfter = TimeSpan.FromDays(7);

    public static double DistanceMeters(GeoPoint a, GeoPoint b)
    {
        var lat1 = ToRadians(a.Latitude);
        var lat2 = ToRadians(b.Latitude);
        var dLat = lat2 - lat1;
        var dLon = ToRadians(b.Longitude - a.Longitude);
        var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        // Haversine great-circle angle; clamping 1 - h at zero avoids a NaN square root when
        // rounding pushes h just above 1.
        var c = 2 * Math.Atan2(Math.Sqrt(h), Math.Sqrt(Math.Max(0, 1 - h)));
        return EarthRadiusMeters * c;
    }

    public static bool IsUsable(GeoFix fix, DateTimeOffset now)
    {
        if (fix is null || !fix.Point.IsValid) return false;
        // Accuracy must be finite and within (0, 100] metres; a fix without accuracy is rejected.
        if (fix.AccuracyMeters is not { } accuracy || !double.IsFinite(accuracy) || accuracy <= 0 || accuracy > MaxAccuracyMeters)
            return false;
        var age = now - fix.Timestamp;
        // Accepts timestamps up to two minutes old or two minutes in the future, which tolerates
        // small clock differences.
        return age <= MaxFixAge && age >= -MaxFixAge;
    }

    public static bool IsActive(CaseStatus status) => status is CaseStatus.Active;

    private static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
}
