namespace GalneRen.Core.Abstractions;

/// <summary>Ein Termin aus einem externen Kalender.</summary>
public sealed record ExternalCalendarEvent(string Id, string Title, string? Location, DateTimeOffset Start, DateTimeOffset End);
