namespace GalneRen.Core.Services.Travel;

/// <summary>Kugelgeometrie auf dem mittleren Erdradius (WGS84, 6 371 008,8 m).</summary>
public static class GeoMath
{
    /// <summary>Mittlerer Erdradius in Metern.</summary>
    public const double EarthRadiusMeters = 6371008.8;

    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>Großkreisentfernung zweier Punkte in Metern (Haversine).</summary>
    public static double HaversineMeters(TrackPoint a, TrackPoint b)
    {
        var dLat = ToRadians(b.Latitude - a.Latitude);
        var dLon = ToRadians(b.Longitude - a.Longitude);
        var h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(ToRadians(a.Latitude)) * Math.Cos(ToRadians(b.Latitude))
                * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        return 2 * EarthRadiusMeters * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
    }
}
