using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>Summen der Arbeitszeit eines Zeitraums, nach Art getrennt.</summary>
public sealed record WorkTimeSummary(
    int TotalMinutes,
    int DirectContactMinutes,
    int TravelMinutes,
    int DocumentationMinutes,
    int PhoneMinutes,
    double Kilometers,
    int ContactCount);

/// <summary>
/// Sums work time by kind and measures it against a case's approved quota (Kontingent).
/// </summary>
public static class WorkTimeAggregator
{
    /// <summary>
    /// Minutes per kind; kilometres from the trips; each direct-contact entry counts as one contact.
    /// </summary>
    public static WorkTimeSummary Summarize(IEnumerable<WorkTimeEntry> entries, IEnumerable<Trip>? trips = null)
    {
        ArgumentNullException.ThrowIfNull(entries);
        var list = entries as IReadOnlyCollection<WorkTimeEntry> ?? entries.ToList();
        int Sum(WorkTimeKind kind) => list.Where(e => e.Kind == kind).Sum(e => e.Minutes);
        return new WorkTimeSummary(
            list.Sum(e => e.Minutes),
            Sum(WorkTimeKind.DirectContact),
            Sum(WorkTimeKind.Travel),
            Sum(WorkTimeKind.Documentation),
            Sum(WorkTimeKind.Phone),
            trips?.Sum(t => t.Kilometers) ?? 0,
            list.Count(e => e.Kind == WorkTimeKind.DirectContact));
    }

    /// <summary>
    /// The calendar window of the quota period that contains <paramref name="today"/> (week from
    /// Monday); null for <see cref="QuotaPeriod.Total"/>, which has no window of its own.
    /// </summary>
    public static (DateOnly Start, DateOnly End)? PeriodWindow(QuotaPeriod period, DateOnly today)
    {
        switch (period)
        {
            case QuotaPeriod.Daily:
                return (today, today);
            case QuotaPeriod.Weekly:
                var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
                return (monday, monday.AddDays(6));
            case QuotaPeriod.Monthly:
                var first = new DateOnly(today.Year, today.Month, 1);
                return (first, first.AddMonths(1).AddDays(-1));
            case QuotaPeriod.Yearly:
                return (new DateOnly(today.Year, 1, 1), new DateOnly(today.Year, 12, 31));
            default:
                return null;
        }
    }

    /// <summary>The entries inside the current quota window; all entries when there is none.</summary>
    public static IEnumerable<WorkTimeEntry> InPeriod(IEnumerable<WorkTimeEntry> entries, QuotaPeriod period, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(entries);
        return PeriodWindow(period, today) is { } window
            ? entries.Where(e => e.Date >= window.Start && e.Date <= window.End)
            : entries;
    }

    /// <summary>
    /// The used share of the case's approved minutes; null when the case has no positive quota.
    /// </summary>
    public static ContingentUsage? Contingent(Case kase, WorkTimeSummary summary)
    {
        ArgumentNullException.ThrowIfNull(kase);
        ArgumentNullException.ThrowIfNull(summary);
        return kase.ApprovedMinutes is { } approved && approved > 0
            ? new ContingentUsage(summary.TotalMinutes, approved)
            : null;
    }
}
