/*
 * Reports whether a full resync is pending, begins one, and completes it with the server's entity
 * ids to return a reconciliation.
 */
namespace GalneRen.Sync.Client;

public interface ISyncFullResyncStore
{
    Task<bool> IsFullResyncPendingAsync(CancellationToken ct);

    Task BeginFullResyncAsync(CancellationToken ct);

    Task<SyncReconciliation> CompleteFullResyncAsync(
        IReadOnlyCollection<Guid> serverEntityIds,
        CancellationToken ct);
}
