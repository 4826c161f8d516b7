using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>A local activity type that the server knows under another id.</summary>
public sealed record ActivityTypeAlias(Guid LocalId, Guid ServerId);

/// <summary>
/// The activity types offered for time entries: the active ones in list order, plus the one an
/// existing entry already carries, and the upkeep of the types taken over from the server.
/// </summary>
public static class ActivityTypeChoices
{
    /// <summary>All active activity types, by sort order and then name.</summary>
    public static async Task<IReadOnlyList<ActivityType>> AllAsync(IDataStore store, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        var types = await store.GetActivityTypesAsync(ct).ConfigureAwait(false);
        return Ordered(types.Where(t => t.IsActive));
    }

    /// <summary>
    /// The active types for editing an entry; a type the entry already carries stays in the list
    /// even when it has been switched off since.
    /// </summary>
    public static async Task<IReadOnlyList<ActivityType>> ForEntryAsync(IDataStore store, Guid? currentTypeId, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        var types = await store.GetActivityTypesAsync(ct).ConfigureAwait(false);
        return Ordered(types.Where(t => t.IsActive || t.Id == currentTypeId));
    }

    /// <summary>
    /// Switches off the types taken over from the server that its catalogue no longer lists
    /// (<paramref name="seenServerIds"/>); they are kept, so entries that use them stay readable.
    /// </summary>
    public static async Task ApplyServerCatalogAsync(IDataStore store, IReadOnlySet<Guid> seenServerIds, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        ArgumentNullException.ThrowIfNull(seenServerIds);
        foreach (var type in await store.GetActivityTypesAsync(ct).ConfigureAwait(false))
        {
            if (type.ServerId is { } serverId && type.IsActive && !seenServerIds.Contains(serverId))
            {
                type.IsActive = false;
                await store.ActivityTypes.UpsertAsync(type, ct).ConfigureAwait(false);
            }
        }
    }

    /// <summary>Types whose local id differs from their server id, for the server to map old entries.</summary>
    public static async Task<IReadOnlyList<ActivityTypeAlias>> LegacyServerAliasesAsync(IDataStore store, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(store);
        return (await store.GetActivityTypesAsync(ct).ConfigureAwait(false))
            .Where(t => t.ServerId is { } serverId && serverId != t.Id)
            .Select(t => new ActivityTypeAlias(t.Id, t.ServerId!.Value))
            .ToList();
    }

    private static IReadOnlyList<ActivityType> Ordered(IEnumerable<ActivityType> types) =>
        types.OrderBy(t => t.SortOrder).ThenBy(t => t.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
}
