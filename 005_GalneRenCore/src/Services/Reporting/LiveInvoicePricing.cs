using System.Collections.Frozen;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Live pricing: re-resolves the rate item by id and falls back to the
/// <b>shared rate selection used by the budget view</b>
/// (<see cref="RateResolver"/>).
/// </summary>
/// <remarks>
/// <para>
/// <b>The fallback MUST be the shared selection</b>: the budget view selects
/// the rate via <see cref="RateResolver.Resolve"/> — the agreement of the
/// case measure and the rate keyed to the request type. A host that fell back
/// to the request type alone (or a different rate line) would cost entries at
/// a different rate than the budget view shows, and the invoice sum would no
/// longer reconcile with the budget.
/// </para>
/// <para>
/// Rates are resolved against the current catalog on every call, hence this
/// resolver reports <see cref="IInvoicePricing.Frozen"/> <c>false</c>.
/// </para>
/// </remarks>
public sealed class LiveInvoicePricing : IInvoicePricing
{
    private readonly IReadOnlyList<ServiceRateItem> _items;
    private readonly Dictionary<Guid, ServiceRateItem> _itemsById;
    private readonly Dictionary<Guid, RateAgreement> _agreementsById;
    private readonly IReadOnlyDictionary<Guid, Guid?>? _rateItemMeasures;
    /// <summary>
    /// Per-instance cache keyed by rate item id, so repeated entries on the same item share one
    /// rate object and its measure is computed once.
    /// </summary>
    private readonly Dictionary<Guid, ActivityReportSnapshotRate> _rates = [];

    /// <param name="rateItems">All rate items of the generation-time catalog.</param>
    /// <param name="agreements">All rate agreements (the measure of a rate item stems from its agreement).</param>
    /// <param name="rateItemMeasures">
    /// Optional fallback if an agreement should be missing: the case measure of
    /// each rate item.
    /// </param>
    public LiveInvoicePricing(
        IReadOnlyList<ServiceRateItem> rateItems,
        IReadOnlyList<RateAgreement>? agreements = null,
        IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null)
    {
        ArgumentNullException.ThrowIfNull(rateItems);
        _items = rateItems;
        // ToDictionary throws on a duplicate id, so the catalog must hold each rate item once.
        _itemsById = rateItems.ToDictionary(i => i.Id);
        // A null agreements list becomes empty; every item then counts as active by agreement and
        // its measure comes only from the fallback map.
        _agreementsById = (agreements ?? []).ToDictionary(a => a.Id);
        _rateItemMeasures = rateItemMeasures;
    }

    /// <inheritdoc />
    public bool Frozen => false;

    /// <inheritdoc />
    public InvoiceRateMatch? Resolve(ActivityReportEntry entry, Guid? effectiveMeasureId)
    {
        // A Pinned of true means the entry's own rate item was found; the selection fallback
        // below always reports false.
        ArgumentNullException.ThrowIfNull(entry);

        // 1) The entry's rate item is still in the catalog: take it directly.
        if (entry.RateItemId is { } rateItemId && _itemsById.TryGetValue(rateItemId, out var byId))
            return new InvoiceRateMatch(RateOf(byId), Pinned: true);

        // 2) Same shared selection as the budget view: active items whose
        //    measure (if known) matches the case measure, request type, validity.
        var chosen = RateResolver.Resolve(
            _items.Where(ItemActive).Where(i => !effectiveMeasureId.HasValue
                || MeasureOf(i) is not { } measure || measure == effectiveMeasureId).ToList(),
            entry.ActivityTypeId, entry.Date);
        // Null when no active item fits the request type and date, so the entry stays unpriced.
        return chosen is null ? null : new InvoiceRateMatch(RateOf(chosen), Pinned: false);
    }

    /// <summary>
    /// The measure of a rate item: from its agreement, with the explicit
    /// fallback map.
    /// </summary>
    private Guid? MeasureOf(ServiceRateItem item) =>
        _agreementsById.TryGetValue(item.RateAgreementId, out var agreement)
            ? agreement.CaseMeasureId
            : _rateItemMeasures is not null && _rateItemMeasures.TryGetValue(item.Id, out var measure)
                ? measure
                : null;

    /// <summary>
    /// An item whose agreement is unknown is judged by its own flag alone; a known inactive
    /// agreement deactivates all its items.
    /// </summary>
    private bool ItemActive(ServiceRateItem item) =>
        item.IsActive && (!_agreementsById.TryGetValue(item.RateAgreementId, out var agreement)
                          || agreement.IsActive);

    private ActivityReportSnapshotRate RateOf(ServiceRateItem item)
    {
        if (!_rates.TryGetValue(item.Id, out var rate))
        {
            // Activity is recorded as of the first lookup; since the cache keeps that result,
            // later calls on this instance reuse it.
            rate = ActivityReportSnapshotRate.FromItem(item, MeasureOf(item), ItemActive(item), null);
            _rates[item.Id] = rate;
        }
        return rate;
    }
}
