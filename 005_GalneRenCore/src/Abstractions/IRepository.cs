using GalneRen.Core.Domain;
using GalneRen.Core.Security;

namespace GalneRen.Core.Abstractions;

/// <summary>
/// Every stored type derives from EntityBase, which lets the default methods look rows up by
/// entity.Id.
/// </summary>
public interface IRepository<T> where T : EntityBase
{
    Task<T?> GetAsync(Guid id, CancellationToken ct = default);
    Task<IReadOnlyList<T>> AllAsync(CancellationToken ct = default);
    Task UpsertAsync(T entity, CancellationToken ct = default);
    Task DeleteAsync(Guid id, CancellationToken ct = default);
    Task<int> CountAsync(CancellationToken ct = default);

    /// <summary>
    /// Evaluates <paramref name="precondition"/> against the currently-stored entity
    /// and persists <paramref name="entity"/> only if the predicate holds.
    ///
    /// The default implementation reads the stored entity and then writes it in two separate
    /// steps, with no cross-connection isolation guarantee.
    /// </summary>
    /// <returns>
    /// <c>true</c> when the predicate evaluated to <c>true</c> against the stored state and
    /// the entity was written; <c>false</c> when the predicate failed and nothing was written.
    /// </returns>
    async Task<bool> TryUpsertAsync(
        T entity,
        Func<T?, bool> precondition,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentNullException.ThrowIfNull(precondition);
        // The predicate receives null when no row is stored yet, so it decides whether a first
        // insert may go ahead.
        Func<T?, bool> predicate = precondition;
        T? current = await GetAsync(entity.Id, ct).ConfigureAwait(false);
        // Another writer can change the row between this read and the write below, so the
        // precondition is not an atomic compare-and-swap.
        if (!predicate(current)) return false;
        await UpsertAsync(entity, ct).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Loads the entity with <paramref name="id"/>, applies <paramref name="patch"/> in place,
    /// and persists the result. Returns <c>false</c> when no row matches <paramref name="id"/>.
    ///
    /// The default implementation uses <see cref="GetAsync"/> and <see cref="UpsertAsync"/>.
    /// </summary>
    async Task<bool> TryPatchAsync(
        Guid id,
        Action<T> patch,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(patch);
        // The patch runs only on a row that exists; a missing id returns false and the patch is
        // never called.
        T? existing = await GetAsync(id, ct).ConfigureAwait(false);
        if (existing is null) return false;
        // The patch mutates the loaded instance itself, and that same object is then written back
        // whole, which overwrites concurrent changes.
        patch(existing);
        await UpsertAsync(existing, ct).ConfigureAwait(false);
        return true;
    }
}
