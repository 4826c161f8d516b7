using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Measures frozen at snapshot time, looked up per entry, per measure id or
/// (for snapshots without per-entry assignment) per case.
/// </summary>
public sealed class FrozenMeasureIndex
{
    private readonly bool _versioned;
    private readonly Dictionary<Guid, ActivityReportSnapshotMeasure> _byEntry = [];
    private readonly Dictionary<Guid, ActivityReportSnapshotMeasure> _byMeasureId = [];
    private readonly Dictionary<Guid, (IReadOnlyList<CaseMeasure> Measures, Dictionary<Guid, CaseMeasure> ById)> _byCase = [];

    /// <param name="measures">The frozen measures of the snapshot.</param>
    public FrozenMeasureIndex(IReadOnlyList<ActivityReportSnapshotMeasure> measures)
    {
        ArgumentNullException.ThrowIfNull(measures);
        // A single measure with per-entry ids switches the whole snapshot to per-entry lookup, and
        // the per-case fallback is never built.
        _versioned = measures.Any(m => m.EntryIds is not null);
        foreach (var measure in measures)
        {
            // The index stores copies without entry lists, so returned measures never carry the
            // snapshot's assignment.
            var stripped = measure with { EntryIds = null };
            foreach (var entryId in measure.EntryIds ?? [])
                _byEntry.TryAdd(entryId, stripped);
            _byMeasureId.TryAdd(measure.MeasureId, stripped);
        }

        if (_versioned) return;

        // Older snapshots carry no per-entry assignment: pick the effective
        // measure per case the same way the draft builder does.
        foreach (var group in measures.GroupBy(m => m.CaseId))
        {
            var caseMeasures = group.Select(m => m.ToMeasure()).ToList();
            // ToDictionary throws if one case lists the same measure id twice.
            _byCase[group.Key] = (caseMeasures, caseMeasures.ToDictionary(m => m.Id));
        }
    }

    /// <summary>Whether the snapshot assigns measures per entry.</summary>
    public bool Versioned => _versioned;

    /// <summary>The frozen measure with the given id, or <c>null</c>.</summary>
    public ActivityReportSnapshotMeasure? ById(Guid measureId) =>
        _byMeasureId.TryGetValue(measureId, out var measure) ? measure : null;

    /// <summary>The frozen measure of an entry, or <c>null</c>.</summary>
    public ActivityReportSnapshotMeasure? Resolve(ActivityReportEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        if (_byEntry.TryGetValue(entry.Id, out var byEntry)) return byEntry;
        // In a per-entry snapshot an unassigned entry has no measure, rather than falling back to
        // its case.
        if (_versioned) return null;

        if (entry.CaseId is { } caseId && _byCase.TryGetValue(caseId, out var forCase))
        {
            // Must use the draft builder's own selection so an older snapshot re-renders with the
            // measure the draft picked.
            var effective = InvoiceDraftBuilder.EffectiveMeasure(entry, forCase.ById, forCase.Measures);
            // The result is mapped back through the id index so the stripped snapshot measure is
            // returned, not the converted case measure.
            if (effective is not null && _byMeasureId.TryGetValue(effective.Id, out var measure))
                return measure;
        }
        return null;
    }
}
