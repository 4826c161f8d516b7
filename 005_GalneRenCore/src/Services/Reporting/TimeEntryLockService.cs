using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Abrechnungssperre: finds the active period closure that covers a time entry or a date, so no
/// value is added to or changed in a billed period. The closures are read from the store; the
/// rules themselves are <see cref="PeriodClosureRules"/>.
/// </summary>
public sealed class TimeEntryLockService
{
    private readonly IDataStore _store;

    public TimeEntryLockService(IDataStore store) => _store = store;

    /// <summary>
    /// The closure covering the entry's date and case; worker closures apply to the entry's owner,
    /// or to this workspace's user when the entry has none.
    /// </summary>
    public async Task<ActivityReportClosure?> FindLockAsync(WorkTimeEntry entry, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        var closures = await _store.GetActiveClosuresAsync(ct).ConfigureAwait(false);
        if (closures.Count == 0) return null;
        var owner = entry.OwnerUserId ?? (await _store.GetSettingsAsync(ct).ConfigureAwait(false)).ServerUserId;
        return PeriodClosureRules.FindLock(entry.Date, entry.CaseId, owner, closures);
    }

    /// <summary>The closure covering a new value on <paramref name="date"/> for the case, as this workspace's user.</summary>
    public async Task<ActivityReportClosure?> FindLockAsync(DateOnly date, Guid? caseId, CancellationToken ct = default)
    {
        var closures = await _store.GetActiveClosuresAsync(ct).ConfigureAwait(false);
        if (closures.Count == 0) return null;
        var owner = (await _store.GetSettingsAsync(ct).ConfigureAwait(false)).ServerUserId;
        return PeriodClosureRules.FindLock(date, caseId, owner, closures);
    }

    /// <summary>The ids of the entries that lie in a closed period.</summary>
    public async Task<IReadOnlySet<Guid>> LockedEntryIdsAsync(IEnumerable<WorkTimeEntry> entries, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entries);
        var closures = await _store.GetActiveClosuresAsync(ct).ConfigureAwait(false);
        var locked = new HashSet<Guid>();
        if (closures.Count == 0) return locked;
        var me = (await _store.GetSettingsAsync(ct).ConfigureAwait(false)).ServerUserId;
        foreach (var entry in entries)
        {
            if (PeriodClosureRules.IsLocked(entry, entry.OwnerUserId ?? me, closures))
                locked.Add(entry.Id);
        }

        return locked;
    }
}
