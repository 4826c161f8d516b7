namespace GalneRen.Core.Abstractions;

/// <summary>Ein Termin, wie er in den Systemkalender geschrieben wird.</summary>
public sealed record CalendarEventData(string Title, string? Location, DateTimeOffset Start, DateTimeOffset End);
