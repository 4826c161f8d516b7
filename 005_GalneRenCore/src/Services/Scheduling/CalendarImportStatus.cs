namespace GalneRen.Core.Services.Scheduling;

/// <summary>The outcome of importing a calendar source.</summary>
public enum CalendarImportStatus
{
    /// <summary>
    /// Imported = 0 is the only success; every other member is a failure reason.
    /// </summary>
    Imported,
    NotACalendar,
    Damaged,
    TooLarge,
    Unsupported,
    Gone,
}
