/*
 * Stores domain entities in SQLite as one row per entity: the entity is serialised to JSON,
 * encrypted and kept in Payload, while a per-type EntityMap copies a few values into plain indexed
 * columns for filtering. ToRow and FromRow convert in each direction. The async members run on a
 * shared SQLiteAsyncConnection, while the ITransactionalTable members run on a synchronous
 * connection the caller passes in, so several tables can share one transaction. Every member that
 * touches a table first calls SchemaCompatibilityGuard.ThrowIfBlocked, and UpsertAsync,
 * TryUpsertAsync and TryPatchAsync also hold an encryption write lease around their write.
 */
using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using SQLite;

namespace GalneRen.Infrastructure.Persistence;

internal static class JsonConfig
{
    /// <summary>
    /// ToRow and FromRow share these options. Null properties are left out of the JSON, and on read
    /// a missing member keeps the default the type itself gives it.
    /// </summary>
    public static readonly JsonSerializerOptions Options = new()
    {
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
    };
}

/// <summary>Maps an entity's domain properties onto generic storage columns. Only
/// non-sensitive index/status/flag values live in plain columns; all substantive
/// content stays inside the encrypted payload blob.</summary>
public sealed class EntityMap<T> where T : EntityBase
{
    /// <summary>
    /// Each delegate is optional. When a delegate is null, ToRow writes a null column here or 0 for
    /// Status and Flag.
    /// </summary>
    public Func<T, Guid?>? CaseId { get; init; }
    public Func<T, Guid?>? ParentId { get; init; }
    public Func<T, string?>? IndexKey { get; init; }
    public Func<T, int>? Status { get; init; }
    public Func<T, int>? Flag { get; init; }
}

public sealed class StoredRepository<T, TRow>
    : IRepository<T>, ITransactionalTable<T> where T : EntityBase where TRow : StoredRow, new()
{
    private readonly SQLiteAsyncConnection _conn;
    private readonly IEncryptionService _enc;
    private readonly IClock _clock;
    private readonly SchemaCompatibilityGuard _guard;
    private readonly EntityMap<T> _map;

    public StoredRepository(SQLiteAsyncConnection connection, IEncryptionService encryption, IClock clock,
        SchemaCompatibilityGuard guard, EntityMap<T> map)
    {
        _conn = connection;
        _enc = encryption;
        _clock = clock;
        _guard = guard;
        _map = map;
    }

    /// <summary>
    /// The table name is the row class name, so CaseRow maps to table "CaseRow". Where, QueryAsync
    /// and the delete methods put this name inside double quotes in their raw SQL.
    /// </summary>
    public string TableName => typeof(TRow).Name;
    Type ITransactionalTable.EntityType => typeof(T);

    T? ITransactionalTable<T>.Get(SQLiteConnection db, Guid id)
    {
        _guard.ThrowIfBlocked();
        // Keys are stored as the Guid's default string form, the same form ToRow writes into Id,
        // so lookups must convert the Guid the same way.
        var row = db.Find<TRow>(id.ToString());
        return row is null ? null : FromRow(row);
    }

    void ITransactionalTable<T>.Upsert(SQLiteConnection db, T entity)
    {
        ArgumentNullException.ThrowIfNull(entity);
        _guard.ThrowIfBlocked();
        // CreatedAt is set only while it still holds its default, and UpdatedAt on every save.
        // Replacing a row keeps its creation time only if the caller passes an entity that carries
        // it.
        if (entity.CreatedAt == default) entity.CreatedAt = _clock.Now;
        entity.UpdatedAt = _clock.Now;
        db.InsertOrReplace(ToRow(entity));
    }

    void ITransactionalTable<T>.Delete(SQLiteConnection db, Guid id)
    {
        _guard.ThrowIfBlocked();
        db.Delete<TRow>(id.ToString());
    }

    IReadOnlyList<T> ITransactionalTable<T>.Where(SQLiteConnection db, string column, string value)
    {
        _guard.ThrowIfBlocked();
        // Doubling each double quote keeps the name inside the quoted identifier, so a"b becomes
        // "a""b". A null column becomes an empty name. The value is bound as a parameter.
        var quotedColumn = (column ?? string.Empty).Replace("\"", "\"\"");
        var rows = db.Query<TRow>($"SELECT * FROM \"{TableName}\" WHERE \"{quotedColumn}\" = ?", value);
        return Materialize(rows);
    }

    public TRow ToRow(T e)
    {
        // The whole entity, including the values the map copies out, goes into the encrypted
        // payload. FromRow reads only Payload, so the plain columns exist only for querying.
        var json = JsonSerializer.Serialize(e, JsonConfig.Options);
        // UpdatedTicks holds UTC ticks, so comparing or ordering by it compares instants whatever
        // offset UpdatedAt carried.
        var row = new TRow
        {
            Id = e.Id.ToString(),
            CaseId = _map.CaseId?.Invoke(e)?.ToString(),
            ParentId = _map.ParentId?.Invoke(e)?.ToString(),
            IndexKey = _map.IndexKey?.Invoke(e),
            Status = _map.Status?.Invoke(e) ?? 0,
            Flag = _map.Flag?.Invoke(e) ?? 0,
            UpdatedTicks = e.UpdatedAt.UtcTicks,
            Payload = _enc.EncryptString(json),
        };
        return row;
    }

    public T FromRow(TRow row)
    {
        var json = _enc.DecryptString(row.Payload);
        // A payload whose JSON is literally null deserialises to null and becomes an
        // InvalidOperationException naming the type and row id. Any exception from DecryptString
        // propagates.
        return JsonSerializer.Deserialize<T>(json, JsonConfig.Options)
            ?? throw new InvalidOperationException($"Failed to deserialise {typeof(T).Name} {row.Id}.");
    }

    /// <summary>
    /// ToList decrypts every row here, not later when the caller enumerates the result.
    /// </summary>
    public IReadOnlyList<T> Materialize(IEnumerable<TRow> rows) => rows.Select(FromRow).ToList();

    public async Task<T?> GetAsync(Guid id, CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        var row = await _conn.FindAsync<TRow>(id.ToString()).ConfigureAwait(false);
        return row is null ? null : FromRow(row);
    }

    public async Task<IReadOnlyList<T>> AllAsync(CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        var rows = await _conn.Table<TRow>().ToListAsync().ConfigureAwait(false);
        return Materialize(rows);
    }

    /// <summary>Insert/replace one row while holding the encryption write lease, so the
    /// lease is released (and any relock) once the write has completed.</summary>
    public async Task UpsertAsync(T entity, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        _guard.ThrowIfBlocked();
        if (entity.CreatedAt == default) entity.CreatedAt = _clock.Now;
        entity.UpdatedAt = _clock.Now;
        // The `using var` lease is disposed when the method returns, after the insert has been
        // awaited.
        using var lease = await _enc.BeginWriteAsync(ct).ConfigureAwait(false);
        await _conn.InsertOrReplaceAsync(ToRow(entity)).ConfigureAwait(false);
    }

    /// <summary>Insert/replace the row only when <paramref name="precondition"/> accepts the
    /// CURRENT row (null when absent) — evaluated inside the same write transaction as the
    /// write, so read-then-check-then-write cannot interleave with another writer.</summary>
    public async Task<bool> TryUpsertAsync(T entity, Func<T?, bool> precondition, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(entity);
        ArgumentNullException.ThrowIfNull(precondition);
        _guard.ThrowIfBlocked();
        if (entity.CreatedAt == default) entity.CreatedAt = _clock.Now;
        entity.UpdatedAt = _clock.Now;
        using var lease = await _enc.BeginWriteAsync(ct).ConfigureAwait(false);
        // The row is serialised and encrypted before the transaction starts. This happens, and the
        // timestamps above are changed, even when the precondition then rejects the write.
        var row = ToRow(entity);
        var applied = false;
        await _conn.RunInTransactionAsync(conn =>
        {
            var current = conn.Find<TRow>(entity.Id.ToString());
            // The precondition receives the stored entity decrypted, or null when no row has this
            // Id. Returning false leaves the table untouched, and applied stays false.
            if (!precondition(current is null ? null : FromRow(current))) return;
            conn.InsertOrReplace(row);
            applied = true;
        }).ConfigureAwait(false);
        // applied is set inside the lambda and read only after the transaction has been awaited.
        return applied;
    }

    /// <summary>Re-load the current row inside one transaction, run <paramref name="patch"/>
    /// on it, and persist it — the whole read-modify-write is atomic, so an interleaving
    /// writer can neither lose the patch nor resurrect a deleted row. The patch must
    /// mutate the instance it is given. If the row is absent the patch is dropped and
    /// false returned.</summary>
    public async Task<bool> TryPatchAsync(Guid id, Action<T> patch, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(patch);
        _guard.ThrowIfBlocked();
        using var lease = await _enc.BeginWriteAsync(ct).ConfigureAwait(false);
        var applied = false;
        await _conn.RunInTransactionAsync(conn =>
        {
            var row = conn.Find<TRow>(id.ToString());
            if (row is null) return; // dropped — no phantom row
            var entity = FromRow(row);
            patch(entity);
            // CreatedAt is not touched because the stored entity already carries it. UpdatedAt is
            // set after the patch runs, so any value the patch writes there is overwritten.
            entity.UpdatedAt = _clock.Now;
            conn.InsertOrReplace(ToRow(entity));
            applied = true;
        }).ConfigureAwait(false);
        return applied;
    }

    public Task DeleteAsync(Guid id, CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        // This deletes by the same string key; when no row has this id, nothing is removed.
        return _conn.DeleteAsync<TRow>(id.ToString());
    }

    public async Task<int> CountAsync(CancellationToken ct = default)
    {
        _guard.ThrowIfBlocked();
        return await _conn.Table<TRow>().CountAsync().ConfigureAwait(false);
    }

    /// <summary>Async query returning materialised rows for the current table, where
    /// <paramref name="whereOrderSql"/> is a SQL fragment beginning with WHERE/ORDER BY and
    /// <paramref name="args"/> are its bound parameters.</summary>
    public async Task<IReadOnlyList<T>> QueryAsync(string whereOrderSql, params object[] args)
    {
        _guard.ThrowIfBlocked();
        // The fragment is appended verbatim after a space, so an empty string returns every row.
        // For example, "WHERE CaseId=? ORDER BY UpdatedTicks" needs one argument, the Guid as a
        // string, because CaseId is stored as text.
        var sql = "SELECT * FROM \"" + TableName + "\" " + whereOrderSql;
        var rows = await _conn.QueryAsync<TRow>(sql, args).ConfigureAwait(false);
        return Materialize(rows);
    }

    /// <summary>Delete rows matching a SQL WHERE fragment (e.g. "WHERE CaseId=?").</summary>
    public Task<int> DeleteWhereAsync(string whereSql, params object[] args)
    {
        _guard.ThrowIfBlocked();
        // The result is the deleted-row count that ExecuteAsync reports.
        return _conn.ExecuteAsync("DELETE FROM \"" + TableName + "\" " + whereSql, args);
    }

    public Task<int> DeleteAllAsync()
    {
        _guard.ThrowIfBlocked();
        return _conn.ExecuteAsync("DELETE FROM \"" + TableName + "\"");
    }
}

// Physical rows. Each row type is its own SQLite table: Id + opaque encrypted Payload
// + a constrained set of NON-sensitive index/status/flag columns.

public abstract class StoredRow
{
    /// <summary>
    /// Id holds a Guid string and Payload the ciphertext from EncryptString. Only the columns
    /// marked Indexed get their own SQLite index.
    /// </summary>
    [PrimaryKey] public string Id { get; set; } = string.Empty;
    [Indexed] public string? CaseId { get; set; }
    [Indexed] public string? ParentId { get; set; }
    [Indexed] public string? IndexKey { get; set; }
    public string Payload { get; set; } = string.Empty;
    public int Status { get; set; }
    public int Flag { get; set; }
    /// <summary>
    /// The index on UpdatedTicks lets queries filter or sort by last update without decrypting any
    /// payload.
    /// </summary>
    [Indexed] public long UpdatedTicks { get; set; }
}

/// <summary>
/// Each subclass adds no members. Its class name becomes its table name, so every subclass gets a
/// separate table with the columns inherited from StoredRow, chosen through StoredRepository's
/// TRow.
/// </summary>
public sealed class CaseRow : StoredRow;
public sealed class PersonRow : StoredRow;
public sealed class HouseholdRow : StoredRow;
public sealed class PhoneContactRow : StoredRow;
public sealed class EmailContactRow : StoredRow;
public sealed class AppointmentRow : StoredRow;
public sealed class AppointmentSeriesRow : StoredRow;
public sealed class AppointmentParticipantRow : StoredRow;
public sealed class TimelineMarkerRow : StoredRow;
public sealed class WorkTaskRow : StoredRow;
public sealed class GoalRow : StoredRow;
public sealed class GoalStepRow : StoredRow;
public sealed class GoalProgressRow : StoredRow;
public sealed class AgreementRow : StoredRow;
public sealed class DocumentationRow : StoredRow;
public sealed class DocumentationSectionRow : StoredRow;
public sealed class TripRow : StoredRow;
public sealed class WorkTimeEntryRow : StoredRow;
public sealed class TemplateRow : StoredRow;
public sealed class TemplateSectionRow : StoredRow;
public sealed class TemplateTextRow : StoredRow;
public sealed class AttachmentRow : StoredRow;
public sealed class AudioMemoRow : StoredRow;
public sealed class SketchRow : StoredRow;
public sealed class MediaItemRow : StoredRow;
public sealed class StoredDocumentRow : StoredRow;
public sealed class DocxTemplateRow : StoredRow;
public sealed class InstitutionReferenceRow : StoredRow;
public sealed class CaseMeasureRow : StoredRow;
public sealed class MeasureCatalogEntryRow : StoredRow;
public sealed class ActivityTypeRow : StoredRow;
public sealed class RateAgreementRow : StoredRow;
public sealed class ServiceRateItemRow : StoredRow;
public sealed class ClientSignatureRow : StoredRow;
public sealed class HelpPlanReviewRow : StoredRow;
public sealed class ActivityReportClosureRow : StoredRow;
public sealed class StaffContactCardRow : StoredRow;
public sealed class PersonCalendarRow : StoredRow;
public sealed class ExternalCommitmentRow : StoredRow;
public sealed class StaffSubstitutionRow : StoredRow;
/// <summary>
/// SettingsRow has the same columns as every other row type, so whatever it stores goes into the
/// same encrypted Payload.
/// </summary>
public sealed class SettingsRow : StoredRow;
