namespace GalneRen.Core.Domain;

/// <summary>
/// A period in which someone's report has been closed. Reopening changes <see cref="State"/> to
/// <see cref="ClosureState.Reopened"/> together with a reason. The frozen snapshot records the
/// report as it was when closed.
/// </summary>
public sealed class ActivityReportClosure : EntityBase
{
    /// <summary>
    /// Null when the closure does not refer to a single case.
    /// </summary>
    public Guid? CaseId { get; set; }

    /// <summary>
    /// Null when the closure does not refer to a single worker.
    /// </summary>
    public Guid? WorkerUserId { get; set; }

    /// <summary>The scope that was requested when the report was closed.</summary>
    public ClosureScope Scope { get; set; } = ClosureScope.Worker;

    public ReportPeriodKind PeriodKind { get; set; }

    /// <summary>First day of the closed period.</summary>
    public DateOnly PeriodStart { get; set; }
    /// <summary>
    /// Only Closed counts as active; every other state releases the period.
    /// </summary>
    public ClosureState State { get; set; }
    public DateTimeOffset ClosedAt { get; set; }
    public Guid? ClosedByUserId { get; set; }

    /// <summary>Display name captured at closure, so the record stays readable after the account is renamed.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? ClosedByName { get; set; }

    /// <summary>Optional note entered at closure.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? Note { get; set; }

    public DateTimeOffset? ReopenedAt { get; set; }
    public Guid? ReopenedByUserId { get; set; }

    /// <summary>Reason given when the closure is reopened.</summary>
    [Classified(DataSensitivity.Operational)]
    public string? ReopenReason { get; set; }

    /// <summary>
    /// Captured at closure alongside the snapshot, so these stay fixed even if entries change
    /// afterwards.
    /// </summary>
    public int EntryCount { get; set; }
    public int TotalMinutes { get; set; }

    /// <summary>Hash over the snapshot.</summary>
    public string ReportHash { get; set; } = null!;

    /// <summary>The frozen rows and totals the hash was computed from.</summary>
    public string ReportSnapshotJson { get; set; } = null!;

    /// <summary>True while the closure still applies.</summary>
    public bool IsActive => State == ClosureState.Closed;
}
