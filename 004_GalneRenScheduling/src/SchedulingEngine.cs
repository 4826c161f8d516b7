/*
 * Turns recurrence rules into lists of dates, checks them against fixed limits on count, horizon
 * and interval, and derives a repeatable Guid for each occurrence from its series id and date.
 * Validate checks the fields and then runs the expansion once with a cap one above the maximum, to
 * catch rules that yield too many dates. Expand throws on any validation error and then expands
 * with the real cap. The two other records hold participants' busy intervals and the parameters of
 * a slot search.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Scheduling;
public sealed record RecurrenceRule(
    RecurrenceFrequency Frequency,
    int Interval,
    int WeekdaysMask,
    DateOnly StartDate,
    DateOnly? EndDate,
    int? OccurrenceCount);

public static class RecurrencePlanner
{
    public const int MaxOccurrences = 180;
    public const int MaxHorizonDays = 1096;
    public const int MaxInterval = 12;
    /// <summary>
    /// Bits 0 to 6, one for each DayOfWeek value as set by WeekdayBit.
    /// </summary>
    public const int AllWeekdaysMask = 127;

    /// <summary>
    /// Sunday is bit 1, Monday 2, and so on up to Saturday at 64.
    /// </summary>
    public static int WeekdayBit(DayOfWeek day) => 1 << (int)day;

    public static bool MaskContains(int mask, DayOfWeek day) => (mask & WeekdayBit(day)) != 0;

    /// <summary>
    /// Returns null for a valid rule, else the error key of the first check that fails.
    /// </summary>
    public static string? Validate(RecurrenceRule rule)
    {
        ArgumentNullException.ThrowIfNull(rule);
        if (rule.Frequency == RecurrenceFrequency.Weekly)
        {
            if (rule.Interval is < 1 or > MaxInterval) return "recurrence.interval_invalid";
            if (rule.WeekdaysMask is <= 0 or > AllWeekdaysMask) return "recurrence.weekdays_invalid";
        }
        else
        {
            // Only weekly rules may use an interval above 1 or a weekday mask.
            if (rule.Interval != 1) return "recurrence.interval_invalid";
            if (rule.WeekdaysMask != 0) return "recurrence.weekdays_invalid";
        }
        if (rule.EndDate is null && rule.OccurrenceCount is null) return "recurrence.end_missing";
        if (rule.EndDate is not null && rule.OccurrenceCount is not null) return "recurrence.end_ambiguous";
        if (rule.EndDate is { } end)
        {
            if (end < rule.StartDate) return "recurrence.end_before_start";
            // For example, an end date 1097 days after the start is rejected, and one 1096 days
            // after is allowed.
            if (end.DayNumber - rule.StartDate.DayNumber > MaxHorizonDays) return "recurrence.horizon_exceeded";
        }
        if (rule.OccurrenceCount is { } count && count is < 1 or > MaxOccurrences) return "recurrence.count_invalid";
        // A rule bounded only by EndDate can still yield too many dates, such as a daily rule over
        // 1096 days. Expanding with a cap of 181 shows this as a count of 181.
        if (ExpandCore(rule, MaxOccurrences + 1).Count > MaxOccurrences) return "recurrence.too_many_occurrences";
        return null;
    }

    public static IReadOnlyList<DateOnly> Expand(RecurrenceRule rule)
    {
        var error = Validate(rule);
        if (error != null) throw new ArgumentException($"Invalid recurrence rule: {error}", nameof(rule));
        return ExpandCore(rule, MaxOccurrences);
    }

    private static List<DateOnly> ExpandCore(RecurrenceRule rule, int cap)
    {
        var occurrences = new List<DateOnly>();
        var start = rule.StartDate;
        var horizon = start.AddDays(MaxHorizonDays);
        // The later of EndDate and the horizon is replaced by the horizon, so expansion never runs
        // past MaxHorizonDays.
        var end = rule.EndDate is { } e && e < horizon ? e : horizon;
        var limit = rule.OccurrenceCount is { } count ? Math.Min(count, cap) : cap;

        switch (rule.Frequency)
        {
            case RecurrenceFrequency.Daily:
                for (var day = start; day <= end && occurrences.Count < limit; day = day.AddDays(1))
                    occurrences.Add(day);
                break;
            case RecurrenceFrequency.Weekly:
                var startWeek = MondayOf(start);
                for (var day = start; day <= end && occurrences.Count < limit; day = day.AddDays(1))
                {
                    if (!MaskContains(rule.WeekdaysMask, day.DayOfWeek)) continue;
                    // Weeks are counted from the Monday-based week of the start date. With a
                    // Wednesday start and interval 2, days in the following week give 1 and are
                    // skipped.
                    var weeksAway = (MondayOf(day).DayNumber - startWeek.DayNumber) / 7;
                    if (weeksAway % rule.Interval == 0) occurrences.Add(day);
                }
                break;
            case RecurrenceFrequency.Monthly:
                var dayOfMonth = start.Day;
                var cursor = new DateOnly(start.Year, start.Month, 1);
                while (occurrences.Count < limit)
                {
                    // Months too short for the day are skipped, not clamped, so a start on the
                    // 31st gives no date in February or April.
                    if (dayOfMonth <= DateTime.DaysInMonth(cursor.Year, cursor.Month))
                    {
                        var candidate = new DateOnly(cursor.Year, cursor.Month, dayOfMonth);
                        if (candidate > end) break;
                        if (candidate >= start) occurrences.Add(candidate);
                    }
                    else if (new DateOnly(cursor.Year, cursor.Month, 1) > end) break;
                    cursor = cursor.AddMonths(1);
                }
                break;
        }

        return occurrences;
    }

    public static DateOnly MondayOf(DateOnly date)
    {
        // Maps Sunday (0) to 6 and Monday (1) to 0, so the result is the Monday on or before the
        // date.
        var offset = ((int)date.DayOfWeek + 6) % 7;
        return date.AddDays(-offset);
    }

    public static Guid OccurrenceId(Guid seriesId, DateOnly occurrenceDate)
    {
        var key = $"appointment-series:{seriesId:D}:{occurrenceDate:yyyy-MM-dd}";
        // The 16-byte MD5 hash fills the Guid directly, so the same series and date always give
        // the same id.
        return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(key)));
    }
}
public sealed record BusyWindow(Guid ParticipantId, DateTime Start, DateTime End)
{
    /// <summary>
    /// The intervals are half-open, so a window ending at 10:00 does not overlap one that starts at
    /// 10:00.
    /// </summary>
    public bool Overlaps(DateTime start, DateTime end) => Start < end && start < End;
}

public sealed record SchedulingRequest(
    DateOnly From,
    DateOnly Until,
    TimeOnly DayStart,
    TimeOnly DayEnd,
    int DurationMinutes,
    IReadOnlyList<Guid> Participants,
    int StepMinutes = 30,
    int BufferMinutes = 0,
    // null = working days (Mon–Fri).
    IReadOnlySet<DayOfWeek>? Weekdays = null)
{
    public static readonly IReadOnlySet<DayOfWeek> WorkingDays = new HashSet<DayOfWeek>
    {
        DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday
    };
    public IReadOnlySet<DayOfWeek> Days => Weekdays ?? WorkingDays;
}
