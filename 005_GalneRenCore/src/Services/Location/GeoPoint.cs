/*
 * Holds a latitude and longitude pair with a range check.
 */
namespace GalneRen.Core.Services.Location;

/// <summary>A WGS 84 coordinate. Immutable value type.</summary>
public readonly record struct GeoPoint(double Latitude, double Longitude)
{
    /// <summary>
    /// NaN or infinity fails, and so does exactly (0,0), even though it is in range.
    /// </summary>
    public bool IsValid =>
        double.IsFinite(Latitude) && double.IsFinite(Longitude) &&
        Latitude is >= -90 and <= 90 && Longitude is >= -180 and <= 180 &&
        !(Latitude == 0 && Longitude == 0);
}
