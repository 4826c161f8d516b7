namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// A stored, immutable snapshot of an activity report.
/// </summary>
public sealed record ActivityReportSnapshot(
    ActivityReportScope Scope,
    string PeriodKey,
    Guid? CaseId,
    Guid? WorkerId,
    ActivityReportContext Context,
    IReadOnlyList<ActivityReportEntry> Entries,
    string Hash,
    DateTimeOffset CreatedAt,
    IReadOnlyList<ActivityReportSnapshotRate>? Pricing = null,
    IReadOnlyList<ActivityReportSnapshotMeasure>? Measures = null,
    IReadOnlyList<ActivityReportSnapshotCaseRecipient>? CaseRecipients = null,
    IReadOnlyList<Guid>? UnpricedEntryIds = null,
    IReadOnlyList<Guid>? RedactedEntryIds = null,
    IReadOnlyList<ActivityReportSnapshotMileage>? Mileage = null);
