/*
 * Tracks which case ids are shared, marks one case shared or ensures every case is synced, reports
 * a pending operation count, and resets its tracking.
 */
namespace GalneRen.Sync.Client;

public interface ISyncScopeManager
{
    Task MarkCaseSharedAsync(Guid caseId, CancellationToken ct = default);
    Task EnsureAllCasesSyncedAsync(CancellationToken ct = default);
    Task<bool> IsCaseSharedAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<Guid>> GetSharedCaseIdsAsync(CancellationToken ct = default);
    Task<int> PendingOperationCountAsync(CancellationToken ct = default);
    Task ResetAsync(CancellationToken ct = default);
}
