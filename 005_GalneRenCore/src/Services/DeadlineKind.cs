namespace GalneRen.Core.Services;

/// <summary>What kind of deadline or quota item presses.</summary>
public enum DeadlineKind
{
    /// <summary>
    /// Values follow declaration order; inserting a kind shifts every later value.
    /// </summary>
    ApprovalEnding,

    ApprovalEnded,

    ReviewUpcoming,

    ReviewDue,

    QuotaHigh,

    QuotaExceeded,

    QuotaForecast,
}
