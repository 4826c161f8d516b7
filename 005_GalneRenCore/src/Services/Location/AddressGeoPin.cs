using System.Text.Json.Serialization;

namespace GalneRen.Core.Services.Location;

/// <summary>
/// Coordinates for one household address: geocoded on the device or set by hand. The address is
/// kept only as its fingerprint (<see cref="AddressFingerprint"/>), so a changed address no longer
/// matches. A pin without a point records a failed lookup and when it happened.
/// </summary>
public sealed record AddressGeoPin(
    Guid HouseholdId,
    string AddressHash,
    GeoPinSource Source,
    GeoPoint? Point,
    DateTimeOffset CapturedAt)
{
    [JsonIgnore]
    public bool IsResolved => Point is not null;

    public static AddressGeoPin Resolved(Guid householdId, string addressHash, GeoPinSource source, GeoPoint point, DateTimeOffset capturedAt) =>
        new(householdId, addressHash, source, point, capturedAt);

    /// <summary>A geocoding attempt that found nothing; it holds off the next try for a while.</summary>
    public static AddressGeoPin Unresolved(Guid householdId, string addressHash, DateTimeOffset capturedAt) =>
        new(householdId, addressHash, GeoPinSource.Geocoded, null, capturedAt);
}
