/*
 * Offers the same listing and resolving as the conflict service, adds an optional merged payload
 * when resolving, and counts open conflicts.
 */
namespace GalneRen.Sync.Client;

public interface ISyncConflictStore
{
    Task<IReadOnlyList<SyncConflict>> GetOpenConflictsAsync(CancellationToken ct = default);

    Task ResolveAsync(
        Guid entityId,
        ConflictResolution resolution,
        string? mergedPayload = null,
        CancellationToken ct = default);

    Task<int> OpenConflictCountAsync(CancellationToken ct = default);
}
