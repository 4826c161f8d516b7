/*
 * Local persistence contract for a sync loop: read up to a maximum of pending outgoing operations,
 * record each push result, read and store a long sequence cursor, and apply pulled change items as
 * upserts, tombstones or revocations, plus a nullable policy version.
 */
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public interface ISyncLocalStore
{
    Task<IReadOnlyList<SyncOperationDto>> GetPendingOperationsAsync(
        int max,
        CancellationToken ct);

    Task ApplyPushResultAsync(
        SyncOperationResultDto result,
        CancellationToken ct);

    Task<long> GetCursorAsync(CancellationToken ct);

    Task SetCursorAsync(
        long sequence,
        CancellationToken ct);

    Task ApplyUpsertAsync(
        SyncChangeItem item,
        CancellationToken ct);

    Task ApplyTombstoneAsync(
        SyncChangeItem item,
        CancellationToken ct);

    Task ApplyRevocationAsync(
        SyncChangeItem item,
        CancellationToken ct);

    Task ApplyPolicyUpdateAsync(
        int? policyVersion,
        CancellationToken ct);
}
