/*
 * Builds a sorted list of deadline alerts for every active or paused case from three sources: the
 * approval period end, help-plan reviews and minute-quota usage. Evaluate groups reviews by case
 * once, then calls AddApproval, AddReviews and AddQuota for each case, and each of them appends to
 * one shared list. Thresholds come from DeadlineRadarOptions, with defaults when none are passed.
 * AddQuota hands period filtering and totals to WorkTimeAggregator, and when usage is still
 * moderate it asks Forecast for a linear exhaustion date.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Optionen der Termin-Radar-Auswertung (Schwellwerte).
/// </summary>
public sealed record DeadlineRadarOptions
{
    /// <summary>Genehmigungsende: ab N Tagen vorher anzeigen.</summary>
    public int ApprovalLeadDays { get; init; } = 42;

    /// <summary>Genehmigungsende kritisch ab N Tagen vorher.</summary>
    public int ApprovalCriticalDays { get; init; } = 14;

    /// <summary>Genehmigungsende nach Ablauf noch N Tage anzeigen.</summary>
    public int ApprovalEndedGraceDays { get; init; } = 30;

    /// <summary>Nächste HPK-/Abstimmungstermine: ab N Tagen vorher anzeigen.</summary>
    public int ReviewLeadDays { get; init; } = 21;

    /// <summary>Termin dringlich ab N Tagen vorher.</summary>
    public int ReviewCriticalDays { get; init; } = 7;

    /// <summary>Kontingent: Warnung ab diesem Verbrauchsanteil (0..1).</summary>
    public double QuotaWarnFraction { get; init; } = 0.8;

    /// <summary>Kontingent: Hochrechnung erst ab diesem Verbrauchsanteil (0..1).</summary>
    public double ForecastMinUsedFraction { get; init; } = 0.3;

    /// <summary>Kontingent: Hochrechnung erst, wenn der Zeitraum so lange läuft (Tage).</summary>
    public int ForecastMinElapsedDays { get; init; } = 14;
}

/// <summary>
/// Berechnet Termin-Warnungen je Fall aus Genehmigung, Abstimmungsterminen und
/// Kontingent.
/// </summary>
public static class DeadlineRadar
{
    /// <summary>
    /// Wertet alle Fälle aus. <paramref name="workByCase"/> liefert je Fall die
    /// Arbeitszeit-Einträge; Fälle ohne Eintrag gelten als ohne Arbeitszeit.
    /// </summary>
    public static IReadOnlyList<DeadlineAlert> Evaluate(
        IEnumerable<Case> cases,
        IEnumerable<HelpPlanReview> reviews,
        IReadOnlyDictionary<Guid, IReadOnlyList<WorkTimeEntry>> workByCase,
        DateOnly today,
        DeadlineRadarOptions? options = null)
    {
        ArgumentNullException.ThrowIfNull(cases);
        ArgumentNullException.ThrowIfNull(reviews);
        ArgumentNullException.ThrowIfNull(workByCase);
        // A null options argument falls back to the defaults, for example a 42-day approval lead
        // and a 0.8 quota warning fraction.
        options ??= new DeadlineRadarOptions();

        // Grouping once avoids scanning all reviews for each case. A case with no reviews has no
        // key here, so AddReviews is skipped for it.
        var reviewsByCase = reviews
            .GroupBy(r => r.CaseId)
            .ToDictionary(g => g.Key, g => g.ToList());

        var alerts = new List<DeadlineAlert>();
        foreach (var kase in cases)
        {
            // Only active or paused cases are evaluated; all other statuses produce no alerts.
            if (kase.Status is not (CaseStatus.Active or CaseStatus.Paused))
                continue;

            AddApproval(alerts, kase, today, options);
            if (reviewsByCase.TryGetValue(kase.Id, out var caseReviews))
                AddReviews(alerts, kase, caseReviews, today, options);
            // TryGetValue leaves entries null for a missing case. The next line swaps in an empty
            // list, so the quota check still runs with zero work.
            workByCase.TryGetValue(kase.Id, out var entries);
            AddQuota(alerts, kase, entries ?? [], today, options);
        }

        // Alerts are ordered by descending Severity value. Within the same severity, alerts with
        // no DaysLeft sort last because they count as int.MaxValue. Ties are then broken by alias,
        // ignoring case.
        return alerts
            .OrderByDescending(a => a.Severity)
            .ThenBy(a => a.DaysLeft ?? int.MaxValue)
            .ThenBy(a => a.CaseAlias, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>Warnungen für einen einzelnen Fall (Dashboard-Karte).</summary>
    public static IReadOnlyList<DeadlineAlert> ForCase(IReadOnlyList<DeadlineAlert> alerts, Guid caseId)
        => alerts.Where(a => a.CaseId == caseId).ToList();

    private static void AddApproval(List<DeadlineAlert> alerts, Case kase, DateOnly today, DeadlineRadarOptions options)
    {
        if (kase.ApprovalPeriodEnd is not { } end)
            return;
        // DayNumber subtraction gives whole calendar days, so an end of 10 March and today of 1
        // March gives 9. The end day itself gives 0 and still counts as ending, not ended.
        var daysLeft = end.DayNumber - today.DayNumber;

        // With the default grace of 30, an approval that ended 5 days ago (−5) raises a Critical
        // ApprovalEnded alert. At 31 days past the end it raises nothing.
        if (daysLeft < 0)
        {
            // Abgelaufen: nur innerhalb der Nachlauffrist anzeigen.
            if (-daysLeft <= options.ApprovalEndedGraceDays)
                alerts.Add(new DeadlineAlert(kase.Id, kase.Alias, DeadlineKind.ApprovalEnded, DeadlineSeverity.Critical, end, daysLeft));
            return;
        }

        if (daysLeft > options.ApprovalLeadDays)
            return;
        // With the defaults, 43 or more days raise nothing, 15 to 42 days raise Warning, and 0 to
        // 14 days raise Critical.
        var severity = daysLeft <= options.ApprovalCriticalDays ? DeadlineSeverity.Critical : DeadlineSeverity.Warning;
        alerts.Add(new DeadlineAlert(kase.Id, kase.Alias, DeadlineKind.ApprovalEnding, severity, end, daysLeft));
    }

    private static void AddReviews(
        List<DeadlineAlert> alerts,
        Case kase,
        List<HelpPlanReview> reviews,
        DateOnly today,
        DeadlineRadarOptions options)
    {
        // Offene (geplante) Abstimmungstermine mit Datum, heutige eingeschlossen.
        var open = reviews
            .Where(r => r.Status == HelpPlanReviewStatus.Planned && r.Date >= today)
            .OrderBy(r => r.Date)
            .FirstOrDefault();

        // Only the earliest planned review dated today or later is considered. While it exists,
        // the held-review fallback below is never reached.
        if (open is { } review)
        {
            var daysLeft = review.Date.DayNumber - today.DayNumber;
            if (daysLeft > options.ReviewLeadDays)
                return;
            // Upcoming reviews are at most Warning. With the defaults, 0 to 7 days give Warning, 8
            // to 21 days give Info, and anything later gives no alert.
            var severity = daysLeft <= options.ReviewCriticalDays ? DeadlineSeverity.Warning : DeadlineSeverity.Info;
            alerts.Add(new DeadlineAlert(kase.Id, kase.Alias, DeadlineKind.ReviewUpcoming, severity, review.Date, daysLeft, ReviewId: review.Id));
            return;
        }

        // Kein offener Termin: ein eingetragenes "Nächste/r"-Fälligkeitsdatum der
        // letzten erledigten Abstimmung (NextReviewDate) ist verbindlich.
        var done = reviews
            .Where(r => r.Status == HelpPlanReviewStatus.Held)
            .OrderByDescending(r => r.Date)
            .FirstOrDefault();
        // Only the most recently dated held review is used. If it has no NextReviewDate, no alert
        // is raised, even when older held reviews carry one.
        if (done?.NextReviewDate is not { } due)
            return;
        var days = due.DayNumber - today.DayNumber;
        if (days > options.ReviewLeadDays)
            return;
        // An overdue due date is Critical and has no lower bound, so it stays in the list until a
        // newer review is planned or held.
        var sev = days < 0
            ? DeadlineSeverity.Critical
            : days <= options.ReviewCriticalDays ? DeadlineSeverity.Warning : DeadlineSeverity.Info;
        alerts.Add(new DeadlineAlert(kase.Id, kase.Alias, DeadlineKind.ReviewDue, sev, due, days, ReviewId: done.Id));
    }

    private static void AddQuota(
        List<DeadlineAlert> alerts,
        Case kase,
        IReadOnlyList<WorkTimeEntry> work,
        DateOnly today,
        DeadlineRadarOptions options)
    {
        // The not-greater-than-zero pattern turns away null, zero and negative approved minutes.
        if (kase.ApprovedMinutes is not > 0)
            return;

        IEnumerable<WorkTimeEntry> entries = work;
        DateOnly? periodStart;
        DateOnly? periodEnd;

        // For a Total quota the window is the approval period. A missing bound leaves that side
        // unfiltered, but it also stops Forecast later.
        if (kase.QuotaPeriod == QuotaPeriod.Total)
        {
            periodStart = kase.ApprovalPeriodStart;
            periodEnd = kase.ApprovalPeriodEnd;
            if (periodStart is { } s)
                entries = entries.Where(e => e.Date >= s);
            if (periodEnd is { } until)
                entries = entries.Where(e => e.Date <= until);
        }
        else
        {
            // Other period types use the period containing today. A null window leaves both bounds
            // null, which also rules out a forecast.
            entries = WorkTimeAggregator.InPeriod(work, kase.QuotaPeriod, today);
            var window = WorkTimeAggregator.PeriodWindow(kase.QuotaPeriod, today);
            (periodStart, periodEnd) = window is { } w ? (w.Start, w.End) : ((DateOnly?)null, (DateOnly?)null);
        }

        var usage = WorkTimeAggregator.Contingent(kase, WorkTimeAggregator.Summarize(entries));
        // A null result from Contingent means no quota alerts at all for this case.
        if (usage is null)
            return;

        // The fraction uses the usage's approved minutes, so 480 used of 600 gives 0.8, which
        // reaches the default QuotaWarnFraction and raises QuotaHigh.
        double fraction = (double)usage.UsedMinutes / usage.ApprovedMinutes;

        // The checks go from most to least severe and each returns early, so a case gets at most
        // one quota alert.
        if (usage.IsOverBudget)
        {
            alerts.Add(new DeadlineAlert(
                kase.Id, kase.Alias, DeadlineKind.QuotaExceeded, DeadlineSeverity.Critical, periodEnd,
                UsedMinutes: usage.UsedMinutes, ApprovedMinutes: usage.ApprovedMinutes));
            return;
        }

        if (fraction >= options.QuotaWarnFraction)
        {
            alerts.Add(new DeadlineAlert(
                kase.Id, kase.Alias, DeadlineKind.QuotaHigh, DeadlineSeverity.Warning, periodEnd,
                UsedMinutes: usage.UsedMinutes, ApprovedMinutes: usage.ApprovedMinutes));
            return;
        }

        var forecast = Forecast(usage, periodStart, periodEnd, today, fraction, options);
        if (forecast is { } end)
        {
            // DaysLeft holds the days until the projected exhaustion, while Date stays the period
            // end.
            alerts.Add(new DeadlineAlert(
                kase.Id, kase.Alias, DeadlineKind.QuotaForecast, DeadlineSeverity.Info, periodEnd,
                end.DayNumber - today.DayNumber, UsedMinutes: usage.UsedMinutes,
                ApprovedMinutes: usage.ApprovedMinutes, ProjectedExhaustion: end));
        }
    }

    /// <summary>
    /// Schätzt vorsichtig, wann das Kontingent aufgebraucht ist — linear aus dem
    /// bisherigen Tagesdurchschnitt im bewerteten Zeitraum. Keine Schätzung unterhalb
    /// eines Mindestverbrauchs oder einer Mindestlaufzeit, und nur wenn der
    /// Aufbrauchstag vor Periodenende liegt.
    /// </summary>
    public static DateOnly? Forecast(
        ContingentUsage usage,
        DateOnly? start,
        DateOnly? end,
        DateOnly today,
        double fraction,
        DeadlineRadarOptions options)
    {
        // A forecast needs a non-empty window that contains today and not its last day.
        if (start is not { } s || end is not { } e || e <= s || today < s || today >= e)
            return null;
        if (fraction < options.ForecastMinUsedFraction)
            return null;
        // The count includes both ends, so today equal to the start counts as 1 elapsed day.
        var elapsedDays = today.DayNumber - s.DayNumber + 1;
        if (elapsedDays < options.ForecastMinElapsedDays || usage.UsedMinutes <= 0)
            return null;

        // For example, a start of 1 Jan and today of 20 Jan give 20 days. With 400 minutes used
        // that is 20 per day, so 560 remaining minutes need 28 days, giving 17 Feb.
        double perDay = (double)usage.UsedMinutes / elapsedDays;
        var remaining = usage.RemainingMinutes;
        int daysToExhaustion = (int)Math.Ceiling(remaining / perDay);
        var exhaustion = today.AddDays(daysToExhaustion);
        // A date on or after the period end is dropped, since the quota would last the whole
        // period.
        return exhaustion < e ? exhaustion : null;
    }
}
