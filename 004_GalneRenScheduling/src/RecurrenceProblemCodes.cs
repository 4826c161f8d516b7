namespace GalneRen.Scheduling;

/// <summary>
/// Stable vocabulary of recurrence rule problems (<see href="../../../../../docs/adr/0034-recurring-occurrence-rule.md">ADR 0034</see>).
/// They travel on the agenda wire as problem codes, so each names the rule problem.
/// Keep in lockstep with the FE RecurrenceProblem mapping (frontend/src/shared/api/recurrence.ts)
/// and the HTTP edge (run/backend-agenda).
/// </summary>
public static class RecurrenceProblemCodes
{
    /// <summary>Interval missing or out of bounds.</summary>
    public const string IntervalInvalid = "recurrence.interval_invalid";

    /// <summary>Weekdays rule without a valid weekday bit set.</summary>
    public const string WeekdaysInvalid = "recurrence.weekdays_invalid";

    /// <summary>End absent: a recurring occurrence needs <c>occurrence_count</c> or <c>until</c>.</summary>
    public const string EndMissing = "recurrence.end_missing";

    /// <summary>Both ends present: exactly one of <c>occurrence_count</c> and <c>until</c> must be set.</summary>
    public const string EndAmbiguous = "recurrence.end_ambiguous";

    /// <summary>End date precedes the start.</summary>
    public const string EndBeforeStart = "recurrence.end_before_start";

    /// <summary>Occurrence count out of bounds.</summary>
    public const string CountInvalid = "recurrence.count_invalid";

    /// <summary>The series would run past the bounded forward horizon.</summary>
    public const string HorizonExceeded = "recurrence.horizon_exceeded";

    /// <summary>The materialised busy series exceeds the per-rule clone cap (ADR 0034).</summary>
    public const string TooManyOccurrences = "recurrence.too_many_occurrences";
}
