namespace GalneRen.Core.Services.Scheduling;

/// <summary>
/// The outcome of reading a calendar: its status, how many entries were kept, the stored
/// calendar and the last day it covers.
/// </summary>
public sealed record CalendarImportSummary(
    CalendarImportStatus Status, int EventCount, Guid? CalendarId, DateOnly? CoveredUntil)
{
    /// <summary>Imported is the only success.</summary>
    public bool Success => Status == CalendarImportStatus.Imported;
}
