namespace GalneRen.Scheduling;

/// <summary>
/// How a recurring occurrence rule repeats (wire: DAILY, WEEKLY, MONTHLY, ADR 0034).
/// A closed enum so the computation stays total over its input — no arbitrary string
/// reaches it.
/// </summary>
public enum RecurrenceFrequency
{
    /// <summary>Repeats every <see cref="RecurrenceRule.Interval"/> days.</summary>
    Daily,

    /// <summary>Repeats on the rule's weekdays, every <see cref="RecurrenceRule.Interval"/> weeks.</summary>
    Weekly,

    /// <summary>Repeats on the start's day of month, every <see cref="RecurrenceRule.Interval"/> months.</summary>
    Monthly,
}
