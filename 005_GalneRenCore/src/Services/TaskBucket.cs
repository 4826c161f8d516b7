namespace GalneRen.Core.Services;

/// <summary>
/// Where a work task belongs in the today list (§11.3, ADR-0122).
/// </summary>
public enum TaskBucket
{
    /// <summary>Due today, inside the requested window.</summary>
    Today,

    /// <summary>Open, due after the window.</summary>
    Upcoming,

    /// <summary>Open, due before today.</summary>
    Overdue,

    /// <summary>Open, without a due date.</summary>
    NoDate,

    /// <summary>Completed.</summary>
    Done,
}
