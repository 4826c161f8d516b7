namespace GalneRen.Core.Services.Travel;

/// <summary>
/// A point kept in a trip, together with whether it was accepted as an anchor.
/// </summary>
public sealed record RecordedPoint(TrackPoint Point, bool IsAnchor);
