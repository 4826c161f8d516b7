/*
 * Works out what each trip in a case can be billed for distance. ChargeCaseTripsAsync loads the
 * trips, work time and rate items from the store, fetching items through the case's agreements
 * when none are given, and passes them to ChargeTrips. For each trip, ChargeTrips picks an anchor
 * work-time entry and takes a kilometer rate item from that entry or from ApplicableKilometerItem.
 * When no item is found, it falls back to a per-owner allowance. KilometerUnits turns a trip's
 * kilometers into billable units for a chosen item.
 */
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

public static class BillingTravel
{
    /// <summary>
    /// Compared ordinally, so case matters, against both TechnicalCode and Code.
    /// </summary>
    public const string TravelActivityCode = "travel-time";

    public static IReadOnlySet<Guid> TravelActivityTypeIds(IEnumerable<ActivityType> types)
    {
        ArgumentNullException.ThrowIfNull(types);
        return types.Where(t => string.Equals(t.TechnicalCode, TravelActivityCode, StringComparison.Ordinal)
            || string.Equals(t.Code, TravelActivityCode, StringComparison.Ordinal)).Select(t => t.Id).ToHashSet();
    }

    public static decimal KilometersOf(Trip trip)
    {
        ArgumentNullException.ThrowIfNull(trip);
        // NaN, infinity, zero and negative distances become 0, which ChargeTrips skips; for
        // example 12.25 rounds away from zero to 12.3.
        return double.IsFinite(trip.Kilometers) && trip.Kilometers > 0
            ? Math.Round((decimal)trip.Kilometers, 1, MidpointRounding.AwayFromZero)
            : 0;
    }

    public static IReadOnlyList<TripCharge> ChargeTrips(
        IEnumerable<Trip> trips,
        IEnumerable<WorkTimeEntry> entries,
        IEnumerable<ServiceRateItem> rateItems,
        IEnumerable<RateAgreement> agreements,
        IReadOnlySet<Guid> travelActivityTypeIds,
        Func<Guid?, decimal?> allowanceFor,
        Guid? localUserId = null)
    {
        ArgumentNullException.ThrowIfNull(trips);
        ArgumentNullException.ThrowIfNull(entries);
        ArgumentNullException.ThrowIfNull(rateItems);
        ArgumentNullException.ThrowIfNull(allowanceFor);

        var items = rateItems.ToList();
        // Duplicate ids keep their first occurrence, both here and for agreements.
        var itemsById = items.GroupBy(i => i.Id).ToDictionary(g => g.Key, g => g.First());
        // Agreements may be null, unlike the other sequences, and then count as empty.
        var agreementList = agreements?.ToList() ?? [];
        var agreementsById = agreementList.GroupBy(a => a.Id).ToDictionary(g => g.Key, g => g.First());
        var entriesByTrip = entries
            .Where(e => e.TripId.HasValue)
            .GroupBy(e => e.TripId!.Value)
            .ToDictionary(g => g.Key, g => g.ToList());
        // An empty set is handled like no set.
        var travelTypes = travelActivityTypeIds is { Count: > 0 } ? travelActivityTypeIds : null;
        // Taking the smallest id makes the default activity type stable when several travel types
        // exist.
        Guid? travelActivityTypeId = travelTypes?.OrderBy(id => id).First();
        var charges = new List<TripCharge>();

        // Trips are made unique by id and processed by date, then id, so the output order is
        // stable.
        foreach (var trip in trips.GroupBy(t => t.Id).Select(g => g.First()).OrderBy(t => t.Date).ThenBy(t => t.Id))
        {
            var kilometers = KilometersOf(trip);
            // Trips with no case, an empty case id or no positive distance produce no charge.
            if (trip.CaseId is not { } caseId || caseId == Guid.Empty || kilometers <= 0) continue;
            var owner = trip.OwnerUserId ?? localUserId;
            // The anchor is a trip-linked entry for the same case and effective owner that is not
            // excluded. Travel-activity entries come first, then the earliest date, start time (a
            // missing time sorts as midnight) and id.
            var anchor = (entriesByTrip.TryGetValue(trip.Id, out var tripEntries) ? tripEntries : [])
                .Where(e => e.CaseId == caseId && (e.OwnerUserId ?? localUserId) == owner && !EntryBilling.IsExcluded(e))
                .OrderByDescending(e => e.ActivityTypeId is { } activityTypeId
                    && travelActivityTypeIds is not null && travelActivityTypeIds.Contains(activityTypeId))
                .ThenBy(e => e.Date).ThenBy(e => e.StartTime ?? TimeOnly.MinValue)
                .ThenBy(e => e.Id).FirstOrDefault();
            // The anchor's own rate item wins only if it bills per kilometer.
            var entryKilometerItem = anchor?.RateItemId is { } rateItemId
                && itemsById.TryGetValue(rateItemId, out var entryRate)
                    && entryRate.BillingUnit == BillingUnit.Kilometer
                    ? entryRate
                    : null;
            // The fallback lookup uses the anchor's activity type, or the default travel type when
            // there is no anchor.
            var kilometerItem = entryKilometerItem
                ?? ApplicableKilometerItem(items, trip.Date, anchor?.ActivityTypeId ?? travelActivityTypeId, anchor?.MeasureId,
                        agreementList, caseId: caseId);
            // The allowance is asked for only when no item applies; a null, zero or negative value
            // gives none.
            var allowance = kilometerItem is null ? allowanceFor(owner) is > 0 and var km ? km : (decimal?)null : null;
            if (kilometerItem is not null || allowance is not null)
                charges.Add(new TripCharge(trip.Id, caseId, trip.Date, kilometers, anchor?.Id, kilometerItem, allowance, entryKilometerItem is not null, anchor?.MeasureId
                    ?? (kilometerItem is not null && agreementsById.TryGetValue(kilometerItem.RateAgreementId, out var itemAgreement) ? itemAgreement.CaseMeasureId : null)));
        }
        return charges;
    }

    public static ServiceRateItem? ApplicableKilometerItem(
        IEnumerable<ServiceRateItem> rateItems, DateOnly date, Guid? activityTypeId,
        Guid? measureId = null, IEnumerable<RateAgreement>? agreements = null,
        IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null, Guid? caseId = null)
    {
        ArgumentNullException.ThrowIfNull(rateItems);
        var agreementsById = new Dictionary<Guid, RateAgreement>();
        // TryAdd keeps the first agreement seen for each id.
        foreach (var agreement in agreements ?? [])
            agreementsById.TryAdd(agreement.Id, agreement);
        return RateResolver.Candidates(rateItems
                .Where(i =>
                {
                    // Items for another case are dropped; an item whose CaseId is empty applies to
                    // any case.
                    if (caseId is { } caseIdValue && caseIdValue != Guid.Empty && i.CaseId != Guid.Empty && i.CaseId != caseIdValue)
                        return false;
                    // Items of an inactive known agreement are dropped; items whose agreement is
                    // unknown stay in.
                    if (agreementsById.TryGetValue(i.RateAgreementId, out var agreement) && !agreement.IsActive)
                        return false;
                    if (measureId is null) return true;
                    Guid? location;
                    // The item's measure comes from its agreement if known, else from
                    // rateItemMeasures.
                    if (!agreementsById.TryGetValue(i.RateAgreementId, out var itemAgreement))
                        location = rateItemMeasures is not null && rateItemMeasures.TryGetValue(i.Id, out var itemMeasure)
                            ? itemMeasure
                            : null;
                    else
                        location = itemAgreement.CaseMeasureId;
                    // Items without a measure apply to every measure.
                    return location is not { } loc || loc == measureId;
                }), activityTypeId, date)
            .Where(i => i.BillingUnit == BillingUnit.Kilometer)
            .OrderByDescending(i => activityTypeId is not null && i.ActivityTypeId == activityTypeId)
            .ThenBy(i => i.SortOrder).ThenBy(i => i.Id).FirstOrDefault();
    }

    public static decimal KilometerUnits(ServiceRateItem kilometerItem, decimal kilometers)
    {
        ArgumentNullException.ThrowIfNull(kilometerItem);
        // Zero is passed for minutes because the quantity is distance.
        return BillingCalculator.ComputeUnits(BillingUnit.Kilometer, 0, kilometers,
            kilometerItem.RoundingRule, kilometerItem.IncrementMinutes,
            kilometerItem.MinimumUnits, kilometerItem.MaximumUnits);
    }

    public static async Task<IReadOnlyList<TripCharge>> ChargeCaseTripsAsync(
        IDataStore store, Guid caseId,
        IEnumerable<ServiceRateItem>? rateItems = null,
        IEnumerable<RateAgreement>? agreements = null,
        IReadOnlySet<Guid>? travelActivityTypeIds = null,
        BillingBasis? basis = null,
        Guid? localUserId = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        var trips = await store.GetTripsForCaseAsync(caseId, ct).ConfigureAwait(false);
        // Returning early skips loading rates and work time.
        if (trips.Count == 0) return [];
        var agreementList = agreements?.ToList();
        var items = rateItems?.ToList();
        // When items are supplied, agreements are not loaded and may stay null, which is passed on
        // as empty.
        if (items is null)
        {
            agreementList ??= (await store.GetRateAgreementsForCaseAsync(caseId, ct).ConfigureAwait(false)).ToList();
            items = [];
            foreach (var agreement in agreementList)
                items.AddRange(await store.GetRateItemsForAgreementAsync(agreement.Id, ct).ConfigureAwait(false));
        }
        var entries = await store.GetWorkTimeForCaseAsync(caseId, ct).ConfigureAwait(false);
        var localKilometerRate = basis?.KilometerRate;
        return ChargeTrips(trips, entries, items, agreementList ?? [], travelActivityTypeIds!,
            owner => (owner is null || owner == localUserId) ? localKilometerRate : null, localUserId);
    }

    public static bool KilometerRateApplies(IEnumerable<ServiceRateItem> rateItems, DateOnly date,
        Guid? activityTypeId, Guid? measureId = null, IEnumerable<RateAgreement>? agreements = null,
        IReadOnlyDictionary<Guid, Guid?>? rateItemMeasures = null)
        => ApplicableKilometerItem(rateItems, date, activityTypeId, measureId, agreements, rateItemMeasures) is not null;
}
