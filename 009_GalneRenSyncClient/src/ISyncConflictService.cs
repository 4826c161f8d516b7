/*
 * Lists open conflicts and resolves one per entity id, with no merged payload argument.
 */
namespace GalneRen.Sync.Client;

public interface ISyncConflictService
{
    Task<IReadOnlyList<SyncConflict>> GetOpenConflictsAsync(CancellationToken ct = default);
    Task ResolveAsync(
        Guid entityId,
        ConflictResolution resolution,
        CancellationToken ct = default);
}
