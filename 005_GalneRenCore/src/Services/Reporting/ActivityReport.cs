using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>One group of a report's entries.</summary>
public sealed record ActivityReportGroup(string Key, string Title, DateOnly Start, DateOnly End,
    int Minutes, int FaceToFaceMinutes, int EntryCount, int SignedCount,
    IReadOnlyList<ActivityReportEntry> Entries);

/// <summary>
/// The assembled, export-agnostic activity report — what every format renders. Hours carry
/// both a minute-exact total and a 2-dp display value.
/// </summary>
public sealed class ActivityReport
{
    /// <summary>True when this report was assembled from its frozen snapshot.</summary>
    public bool FromSnapshot { get; init; }

    /// <summary>
    /// True when a frozen report's locally stored snapshot failed its integrity verification
    /// (the stored JSON no longer corresponds to the recorded hash).
    /// </summary>
    public bool SnapshotWithheld { get; init; }

    /// <summary>
    /// The frozen report's per-line pricing namespace, resolved from its snapshot.
    /// </summary>
    public IReadOnlyList<ActivityReportSnapshotRate> SnapshotPricing { get; init; }

    /// <summary>
    /// The frozen report's snapshot share measures — the parallel time-based namespace beside
    /// <see cref="SnapshotPricing"/>.
    /// </summary>
    public IReadOnlyList<ActivityReportSnapshotMeasure> SnapshotMeasures { get; init; }

    /// <summary>
    /// The frozen report's case recipients in recorded order (first = primary).
    /// </summary>
    public IReadOnlyList<ActivityReportSnapshotCaseRecipient> SnapshotCaseRecipients { get; init; }

    /// <summary>The frozen report's billable timed entries that could not be priced from their
    /// snapshot pin.</summary>
    public IReadOnlyList<Guid> SnapshotUnpricedEntryIds { get; init; }

    /// <summary>The frozen report's mileage rows, verbatim from its snapshot.</summary>
    public IReadOnlyList<ActivityReportSnapshotMileage> SnapshotMileage { get; init; }

    public required ActivityReportRequest Request { get; init; }
    public required ActivityReportContext Context { get; init; }
    public required IReadOnlyList<ActivityReportEntry> Entries { get; init; }
    public required IReadOnlyList<ActivityReportGroup> Groups { get; init; }

    /// <summary>Timed entries removed by redaction — drives the report's redacted notice.</summary>
    public int RedactedCount { get; init; }

    /// <summary>
    /// Hash of the report's recordset.
    /// </summary>
    public required string Hash { get; init; }

    /// <summary>Current live-recordset hash; <c>null</c> when not known.</summary>
    public string? LiveHash { get; init; }

    /// <summary>Present + different from <see cref="Hash"/> → the live recordset diverges from
    /// the hashed recordset.</summary>
    public bool HashMismatch => LiveHash is not null
        && !string.Equals(LiveHash, Hash, StringComparison.Ordinal);

    /// <summary>Total timed minutes.</summary>
    public required int TotalMinutes { get; init; }

    /// <summary>
    /// Counts the entries held after redaction, so redacted timed entries are not included here.
    /// </summary>
    public int EntryCount => Entries.Count;
    /// <summary>
    /// Display value only; minute-exact work should use TotalMinutes, since 100 minutes shows as
    /// 1.67.
    /// </summary>
    public decimal TotalHours => Math.Round(TotalMinutes / 60m, 2);

    public required int FaceToFaceMinutes { get; init; }
    public required int IndirectMinutes { get; init; }
    public required int UnspecifiedMinutes { get; init; }
    /// <summary>
    /// Excludes unspecified minutes, so this can be less than TotalMinutes.
    /// </summary>
    public int ClassifiedMinutes => FaceToFaceMinutes + IndirectMinutes;
    /// <summary>
    /// Share of classified time only: unspecified minutes are left out of the denominator, so 90
    /// face-to-face and 30 indirect minutes give 75 whatever the unspecified amount.
    /// </summary>
    public int FaceToFacePercent => ClassifiedMinutes == 0 ? 0
        : (int)Math.Round(100.0 * FaceToFaceMinutes / ClassifiedMinutes);
    /// <summary>
    /// Complement of <see cref="FaceToFacePercent"/> so the two sum to exactly 100 whenever
    /// anything is classified.
    /// </summary>
    public int IndirectPercent => ClassifiedMinutes == 0 ? 0 : 100 - FaceToFacePercent;

    /// <summary>
    /// Signed, unsigned and declined counts are supplied by the assembler and are not checked here
    /// against the entry count.
    /// </summary>
    public required int SignedCount { get; init; }
    public required int UnsignedCount { get; init; }
    public required int DeclinedCount { get; init; }

    /// <summary>How many entries are locked.</summary>
    public required int LockedCount { get; init; }

    /// <summary>Target / weekly target for the context block.</summary>
    public required int? TargetMinutes { get; init; }
    public required int? WeeklyTargetMinutes { get; init; }

    /// <summary>True when the report covers a closed period.</summary>
    public required bool IsClosed { get; init; }

    /// <summary>
    /// Negative once the total passes the target, e.g. a target of 600 with 645 minutes gives -45;
    /// null when there is no target rather than treating a missing target as zero.
    /// </summary>
    public int? RemainingMinutes => TargetMinutes is { } t ? t - TotalMinutes : null;
    /// <summary>
    /// Reaching the target exactly is not over target; false when no target is set.
    /// </summary>
    public bool IsOverTarget => TargetMinutes is { } t && TotalMinutes > t;
    /// <summary>
    /// An empty report is never fully locked, so zero entries with a zero locked count does not
    /// read as locked.
    /// </summary>
    public bool IsFullyLocked => Entries.Count > 0 && LockedCount == Entries.Count;
}

/// <summary>
/// One frozen-rate entry of the report snapshot's pricing namespace, stored verbatim.
///
/// <para><see cref="EntryIds"/> records which entries the line was billed for at freeze time.</para>
/// </summary>
public sealed record ActivityReportSnapshotRate(
    Guid RateItemId,
    Guid RateAgreementId,
    Guid? CaseMeasureId,
    string Name,
    Guid? ActivityTypeId,
    BillingUnit BillingUnit,
    decimal? UnitPrice,
    string? Currency,
    RoundingRuleKind RoundingRule,
    int IncrementMinutes,
    decimal? MinimumUnits,
    decimal? MaximumUnits,
    bool IsBillable,
    bool IsActive,
    int SortOrder,
    IReadOnlyList<Guid>? EntryIds = null)
{
    /// <summary>
    /// Active state and case measure come from the caller rather than the item, letting the freeze
    /// record them as they stood at that time.
    /// </summary>
    public static ActivityReportSnapshotRate FromItem(
        ServiceRateItem item, Guid? caseMeasureId, bool isActive,
        IReadOnlyList<Guid>? entryIds = null)
    {
        ArgumentNullException.ThrowIfNull(item);
        // A blank or whitespace currency becomes null and any other value is trimmed, so the
        // snapshot never stores padded or empty currency codes.
        return new(item.Id, item.RateAgreementId, caseMeasureId, item.Name,
            item.ActivityTypeId, item.BillingUnit, item.UnitPrice,
            string.IsNullOrWhiteSpace(item.Currency) ? null : item.Currency.Trim(),
            item.RoundingRule, item.IncrementMinutes, item.MinimumUnits, item.MaximumUnits,
            item.IsBillable, isActive, item.SortOrder, entryIds);
    }
}
