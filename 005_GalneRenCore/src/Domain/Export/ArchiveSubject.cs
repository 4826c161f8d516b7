namespace GalneRen.Core.Domain.Export;

using System;
using System.Collections.Generic;

/// <summary>
/// The export-side archive subject: which documentation an export describes,
/// plus its period key and period boundaries.
///
/// <para>WorkerScope true = worker report; false = case report.</para>
/// </summary>
public sealed record ArchiveSubject(
    bool WorkerScope,
    Guid? CaseId,
    Guid? WorkerId,
    string? PeriodKey,
    DateOnly? PeriodStart,
    DateOnly? PeriodEnd,
    IReadOnlyList<Guid> CaseIds,
    IReadOnlyList<Guid> EntryIds)
{
    /// <summary>
    /// Archive report identity: report kind, case and worker id ("-" when absent or empty)
    /// and the period key.
    /// </summary>
    public string ReportKey =>
        $"{(WorkerScope ? "worker" : "case")}:{Id(CaseId)}:{Id(WorkerId)}:{PeriodKey}";

    /// <summary>
    /// Null and Guid.Empty both print as "-". An empty id never shows as thirty-two zeros, and a
    /// missing id and an empty id give the same key.
    /// </summary>
    private static string Id(Guid? id) => id is { } guid && guid != Guid.Empty ? guid.ToString("N") : "-";
}
