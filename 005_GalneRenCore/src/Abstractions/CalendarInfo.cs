namespace GalneRen.Core.Abstractions;

/// <summary>Ein Kalender des Systemkalenders.</summary>
public sealed record CalendarInfo(string Id, string Name);
