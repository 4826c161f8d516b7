namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Case recipients frozen at snapshot time, looked up per entry or per case.
/// </summary>
public sealed class FrozenRecipientIndex
{
    private readonly Dictionary<Guid, ActivityReportSnapshotCaseRecipient> _byEntry = [];
    private readonly Dictionary<Guid, ActivityReportSnapshotCaseRecipient> _byCase = [];

    /// <param name="recipients">The frozen case recipients of the snapshot.</param>
    public FrozenRecipientIndex(IReadOnlyList<ActivityReportSnapshotCaseRecipient> recipients)
    {
        ArgumentNullException.ThrowIfNull(recipients);
        foreach (var recipient in recipients)
        {
            // Entry lists are dropped from the stored copies, as in the measure index.
            var stripped = recipient with { EntryIds = null };
            foreach (var entryId in recipient.EntryIds ?? [])
                _byEntry.TryAdd(entryId, stripped);
            // The first recipient listed for a case wins; entries without their own assignment all
            // get that one.
            _byCase.TryAdd(recipient.CaseId, stripped);
        }
    }

    /// <summary>The frozen recipient of an entry, falling back to its case.</summary>
    public ActivityReportSnapshotCaseRecipient? Resolve(ActivityReportEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // Unlike the measure index, the case fallback applies even when the snapshot assigns
        // recipients per entry.
        return _byEntry.TryGetValue(entry.Id, out var recipient) ? recipient : ForCase(entry.CaseId);
    }

    /// <summary>The frozen recipient of a case, or <c>null</c>.</summary>
    public ActivityReportSnapshotCaseRecipient? ForCase(Guid? caseId) =>
        caseId is { } id && _byCase.TryGetValue(id, out var recipient) ? recipient : null;
}
