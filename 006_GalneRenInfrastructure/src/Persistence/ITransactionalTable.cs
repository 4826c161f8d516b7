using System;
using System.Collections.Generic;
using GalneRen.Core.Domain;
using SQLite;

namespace GalneRen.Infrastructure.Persistence;

/// <summary>
/// Type-erased view of a table that is accessed inside a transaction.
/// <see cref="EntityType"/> tells which concrete type the table holds.
/// </summary>
internal interface ITransactionalTable
{
    /// <summary>
    /// Lets tables of different entity types share one collection; callers cast to the generic form
    /// by checking this type.
    /// </summary>
    Type EntityType { get; }
}

internal interface ITransactionalTable<T> : ITransactionalTable
    where T : EntityBase
{
    string TableName { get; }
    T Get(SQLiteConnection db, Guid id);
    void Upsert(SQLiteConnection db, T entity);
    void Delete(SQLiteConnection db, Guid id);
    /// <summary>
    /// Matches rows where the named column equals the given string value.
    /// </summary>
    IReadOnlyList<T> Where(SQLiteConnection db, string column, string value);
}
