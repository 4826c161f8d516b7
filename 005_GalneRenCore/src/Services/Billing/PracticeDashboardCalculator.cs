using GalneRen.Core.Services.Reporting;

namespace GalneRen.Core.Services.Billing;

/// <summary>A case's recorded minutes within the month shown.</summary>
public sealed record PracticeCaseHours(Guid CaseId, string CaseAlias, int Minutes);

/// <summary>
/// The figures shown above the PRACTICE lists, as one whole.
/// </summary>
public sealed record PracticeMonthFigures(
    int TotalMinutes,
    int DirectMinutes,
    int TravelMinutes,
    int DocumentationMinutes,
    int PhoneMinutes,
    double Kilometers,
    int Contacts,
    IReadOnlyList<InvoiceDraftCurrencyTotal> Revenue,
    int UnpricedMinutes)
{
    /// <summary>
    /// The share of the month that went into writing rather than into being with a
    /// child, as 0..1, or zero with nothing recorded - the page multiplies by a hundred.
    /// </summary>
    public double DocumentationShare => TotalMinutes > 0 ? DocumentationMinutes / (double)TotalMinutes : 0;

    /// <summary>
    /// Gross revenue in one currency, or empty when no invoice was in that currency - a
    /// dash, not zero, which would say something was earned that volume was not.
    /// </summary>
    public decimal? RevenueIn(string currency)
        => Revenue.FirstOrDefault(r => string.Equals(r.Currency, currency, StringComparison.OrdinalIgnoreCase))?.Amount;
}

/// <summary>
/// The figures behind the landing-page dashboard, and nothing else.
/// </summary>
public static class PracticeDashboardCalculator
{
    /// <summary>
    /// Totals for the activity and drafts handed in: hours drawn from the entries and
    /// trips, revenue and unpriced minutes from the drafts.
    /// </summary>
    public static PracticeMonthFigures Figures(
        IEnumerable<Domain.WorkTimeEntry> entries,
        IEnumerable<Domain.Trip> trips,
        IEnumerable<InvoiceDraft> drafts)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(trips);
        ArgumentNullException.ThrowIfNull(drafts);

        // Hours, kilometres and contacts come only from the aggregator; drafts affect only revenue
        // and unpriced minutes.
        var summary = WorkTimeAggregator.Summarize(entries, trips);

        // Grouped by currency, never added across them. Uncased, and keyed that way,
        // so one currency is one total.
        var amounts = new Dictionary<string, decimal>(StringComparer.OrdinalIgnoreCase);
        var unpriced = 0;
        foreach (var draft in drafts)
        {
            // Unpriced minutes are counted before the AmountsIncluded check, so a draft without
            // amounts still reports what it could not price.
            unpriced += draft.UnresolvedMinutes;
            if (!draft.AmountsIncluded)
            {
                continue;
            }
            // A draft with several currencies contributes to each of them; only a
            // single-currency draft falls back on its Currency and TotalAmount columns.
            var contributions = draft.Totals.Count > 0
                ? draft.Totals
                : (draft.TotalAmount is { } total && !string.IsNullOrWhiteSpace(draft.Currency)
                    ? [new InvoiceDraftCurrencyTotal(draft.Currency!, total)]
                    : []);
            // A draft's Totals are trusted as they are; a draft that has both Totals and
            // TotalAmount contributes only through Totals, so nothing is counted twice.
            foreach (var contribution in contributions)
            {
                // GetValueOrDefault starts a new currency at zero, so the first draft in a
                // currency sets its total.
                amounts[contribution.Currency] = amounts.GetValueOrDefault(contribution.Currency) + contribution.Amount;
            }
        }

        // Currencies are listed in ordinal key order and upper-cased, so "eur" and "EUR" drafts
        // end up as one EUR total.
        return new PracticeMonthFigures(
            summary.TotalMinutes,
            summary.DirectContactMinutes,
            summary.TravelMinutes,
            summary.DocumentationMinutes,
            summary.PhoneMinutes,
            summary.Kilometers,
            summary.ContactCount,
            amounts
                .OrderBy(r => r.Key, StringComparer.Ordinal)
                .Select(r => new InvoiceDraftCurrencyTotal(r.Key.ToUpperInvariant(), r.Value))
                .ToList(),
            // The minutes the drafts could not put a price on.
            unpriced);
    }

    /// <summary>
    /// The customers with the most recorded time in the month shown (five unless asked
    /// otherwise), busiest first. A case that is not found is listed without a name.
    /// </summary>
    public static IReadOnlyList<PracticeCaseHours> TopCases(
        IEnumerable<Domain.WorkTimeEntry> entries,
        IReadOnlyDictionary<Guid, Domain.Case> cases,
        int take = 5)
    {
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(cases);

        // Entries without a case, or with an empty Guid, are left out, and so is a case whose
        // minutes sum to zero or less, e.g. 30 and -30.
        return entries
            .Where(e => e.CaseId is { } id && id != Guid.Empty)
            .GroupBy(e => e.CaseId!.Value)
            .Select(g => new PracticeCaseHours(
                g.Key,
                cases.TryGetValue(g.Key, out var customer) ? customer.Alias : string.Empty,
                g.Sum(e => e.Minutes)))
            .Where(c => c.Minutes > 0)
            .OrderByDescending(c => c.Minutes)
            .ThenBy(c => c.CaseAlias, StringComparer.CurrentCultureIgnoreCase)
            .Take(take)
            .ToList();
    }

    /// <summary>
    /// The change against the comparison point, as a fraction (0.25 is an increase of a
    /// quarter), or null when there was nothing to compare against - a zero baseline
    /// gives a meaningless ratio and reads as no change in either direction.
    /// </summary>
    public static double? ChangeRatio(double current, double previous)
        => previous > 0 ? (current - previous) / previous : null;
}
