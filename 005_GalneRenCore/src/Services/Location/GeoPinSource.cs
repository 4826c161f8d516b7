namespace GalneRen.Core.Services.Location;

/// <summary>
/// How an <see cref="AddressGeoPin"/> was produced (§32.11) — geocoded from the address on device
/// and reviewed (<see cref="Geocoded"/>), or placed explicitly on a map after geocoding found nothing
/// usable (§32.11's "manually set on the map" fallback).
/// </summary>
public enum GeoPinSource
{
    /// <summary>Geocoded from address data on device via CLGeocoder and confirmed by the user.</summary>
    Geocoded = 0,

    /// <summary>Placed manually via map pin because automatic geocoding could not resolve the address.</summary>
    Manual,
}
