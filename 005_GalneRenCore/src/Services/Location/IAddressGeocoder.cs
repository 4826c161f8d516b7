namespace GalneRen.Core.Services.Location;

/// <summary>Resolves an address query to a point, or null when nothing was found.</summary>
public interface IAddressGeocoder
{
    /// <summary>
    /// Returns null when nothing was found, which is different from a failed call.
    /// </summary>
    Task<GeoPoint?> GeocodeAsync(string query, CancellationToken ct = default);
}
