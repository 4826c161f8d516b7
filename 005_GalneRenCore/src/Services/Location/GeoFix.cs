namespace GalneRen.Core.Services.Location;

/// <summary>
/// A point plus the confidence in it.
/// </summary>
public sealed record GeoFix(GeoPoint Point, double? AccuracyMeters, DateTimeOffset Timestamp);
