/*
 * Immutable records hold per-trip mileage snapshots and a bundle of per-entry rate, measure and
 * recipient lookups, with trips kept in a separate dictionary.
 */
namespace GalneRen.Core.Services.Reporting;
/// <summary>
/// Only trip, date and kilometers are required; every other member defaults to null or false when
/// omitted.
/// </summary>
public sealed record ActivityReportSnapshotMileage(
    Guid TripId,
    DateOnly Date,
    decimal Kilometers,
    Guid? AnchorEntryId = null,
    decimal? AllowanceRate = null,
    ActivityReportSnapshotRate? ContractRate = null,
    Guid? MeasureId = null,
    bool AnchorPinned = false);

public sealed record ActivityReportFrozenData(
    IReadOnlyDictionary<Guid, ActivityReportSnapshotRate> RatesByEntry,
    IReadOnlySet<Guid> UnpricedEntryIds,
    IReadOnlyDictionary<Guid, ActivityReportSnapshotMeasure> MeasuresByEntry,
    IReadOnlyDictionary<Guid, ActivityReportSnapshotCaseRecipient> RecipientsByEntry)
{
    /// <summary>
    /// Set only through an object initializer, since it is not a constructor parameter; otherwise
    /// it starts as an empty dictionary.
    /// </summary>
    public IReadOnlyDictionary<Guid, ActivityReportSnapshotMileage> MileageByTrip { get; init; }
        = new Dictionary<Guid, ActivityReportSnapshotMileage>();

    /// <summary>
    /// Created once, so every read returns the same instance, with all collections empty.
    /// </summary>
    public static ActivityReportFrozenData Empty { get; } = new(
        new Dictionary<Guid, ActivityReportSnapshotRate>(),
        new HashSet<Guid>(),
        new Dictionary<Guid, ActivityReportSnapshotMeasure>(),
        new Dictionary<Guid, ActivityReportSnapshotCaseRecipient>());
}
