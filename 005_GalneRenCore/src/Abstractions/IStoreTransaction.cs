using GalneRen.Core.Domain;

namespace GalneRen.Core.Abstractions;

/// <summary>
/// Low-level storage operations available inside a store transaction.
/// </summary>
public interface IStoreTransaction
{
    /// <summary>
    /// Returns null when no entity of that type has the id.
    /// </summary>
    T? Get<T>(Guid id) where T : EntityBase;
    void Upsert<T>(T entity) where T : EntityBase;
    void Delete<T>(Guid id) where T : EntityBase;
    IReadOnlyList<T> ByParent<T>(Guid parentId) where T : EntityBase;
    /// <summary>
    /// Looks up entities by a secondary index key instead of by id.
    /// </summary>
    IReadOnlyList<T> ByIndexKey<T>(string indexKey) where T : EntityBase;
}
