using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Pricing data frozen at snapshot time (see <see cref="InvoicePricingCapture"/>).
/// </summary>
public sealed class FrozenInvoicePricing : IInvoicePricing
{
    private readonly HashSet<Guid> _unpriced;
    /// <summary>
    /// A rate listing the same entry twice, or two rates sharing an entry, leave the last one
    /// processed in force.
    /// </summary>
    private readonly Dictionary<Guid, ActivityReportSnapshotRate> _byEntry = [];
    private readonly Dictionary<Guid, ActivityReportSnapshotRate> _byRateItem = [];

    /// <summary>
    /// Initialises the frozen pricing index.
    /// </summary>
    /// <param name="rates">The frozen rate versions, per entry and rate item.</param>
    /// <param name="unpricedEntryIds">
    /// The entries without applicable rate that remained in the frozen invoice
    /// (stable positions and zero-price lines).
    /// </param>
    public FrozenInvoicePricing(IReadOnlyList<ActivityReportSnapshotRate> rates,
        IEnumerable<Guid>? unpricedEntryIds = null)
    {
        ArgumentNullException.ThrowIfNull(rates);
        _unpriced = unpricedEntryIds?.ToHashSet() ?? [];
        foreach (var rate in rates)
        {
            // Later rates overwrite earlier ones with the same rate item id, so only the last
            // version per item is reachable by item.
            _byRateItem[rate.RateItemId] = rate;
            foreach (var entryId in rate.EntryIds ?? [])
                _byEntry[entryId] = rate;
        }
    }

    /// <inheritdoc />
    public bool Frozen => true;

    /// <inheritdoc />
    /// <remarks>
    /// Resolution takes the frozen rate version of the entry first. A missing
    /// per-entry match intentionally does NOT fall back to the request type:
    /// the snapshot freezes one version per rate item, and a fallback could
    /// match a version the invoice did not use at creation. Otherwise only the
    /// frozen version of the entry's own rate item applies; without either
    /// match the entry was not priced at creation and is not re-priced.
    /// </remarks>
    public InvoiceRateMatch? Resolve(ActivityReportEntry entry, Guid? effectiveMeasureId)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // Checked before the per-entry map so an entry frozen as unpriced stays zero-price even if
        // some rate also lists it.
        if (_unpriced.Contains(entry.Id)) return null; // created as zero-price line — don't re-price
        if (_byEntry.TryGetValue(entry.Id, out var rate))
            return new InvoiceRateMatch(rate, Pinned: entry.RateItemId == rate.RateItemId);
        if (entry.RateItemId is { } rateItemId && _byRateItem.TryGetValue(rateItemId, out var attached))
            return new InvoiceRateMatch(attached, Pinned: true);
        // No request-type fallback here, unlike the live pricing.
        return null;
    }
}
