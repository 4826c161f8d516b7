/*
 * Keeps the sync bookkeeping for an IDataStore in its own SQLite connection, and opens that
 * connection lazily through DbAsync. DbAsync first initialises the main store and then creates the
 * five sync tables. Pushing is a two-step exchange: GetPendingOperationsAsync derives operations
 * by diffing a fresh snapshot against SyncEntityStateRow and records each one, and
 * ApplyPushResultAsync later finds that record by operation id to update the synced state. Pulled
 * upserts and tombstones compare the record's local change ticks with SyncedTicks to decide
 * between applying and recording a conflict. The cursor, the full-resync flag and the policy
 * version are stored as key/value pairs in StoreMetaRow.
 */
using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Services;
using GalneRen.Infrastructure.Security;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;
using SQLite;

namespace GalneRen.Infrastructure.Persistence.Sync;

/// <summary>
/// Die Sync-Seite des lokalen Speichers, in einer eigenen Datei (<c>sync.db3</c>) neben der
/// Datenbank: welche Fälle geteilt sind, welcher Stand jedes Datensatzes zuletzt mit dem Server
/// abgeglichen wurde, der Pull-Cursor und die offenen Konflikte.
/// <para>Ausstehende Änderungen werden nicht mitgeschrieben, sondern bei jedem Push aus einem
/// Abbild (<see cref="SyncSnapshot"/>) bestimmt: ein Datensatz, dessen Änderungszeit vom
/// zuletzt abgeglichenen Stand abweicht, wird gesendet; ein abgeglichener, der lokal fehlt,
/// wird als gelöscht gesendet. Konfliktfassungen liegen verschlüsselt.</para>
/// </summary>
public sealed class StoreSyncLocalStore
    : ISyncScopeManager, ISyncLocalStore, ISyncConflictStore, ISyncFullResyncStore, IKeyRotationParticipant
{
    /// <summary>
    /// Keys of the StoreMetaRow entries kept by this class.
    /// </summary>
    private const string CursorKey = "cursor";
    private const string FullResyncKey = "full_resync";
    private const string PolicyVersionKey = "policy_version";

    private readonly IDataStore _store;
    private readonly IEncryptionService _encryption;
    private readonly IClock _clock;
    /// <summary>
    /// Optional. Without it, a revoked case's data and sync state are still removed, but no files
    /// are queued for erasure.
    /// </summary>
    private readonly ILocalBlobEraser? _blobEraser;
    /// <summary>
    /// A separate connection on its own path, opened in the constructor. Its tables exist only
    /// after the first DbAsync call.
    /// </summary>
    private readonly SQLiteAsyncConnection _db;
    private readonly SemaphoreSlim _init = new(1, 1);
    private bool _ready;

    public StoreSyncLocalStore(IDataStore store, IEncryptionService encryption, IClock clock,
        string databasePath, ILocalBlobEraser? blobEraser = null)
    {
        _store = store;
        _encryption = encryption;
        _clock = clock;
        _blobEraser = blobEraser;
        _db = new SQLiteAsyncConnection(databasePath,
            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
    }

    /// <summary>
    /// Lazy, double-checked initialisation shared by most members. The main store is initialised
    /// first, then the sync tables are created. On failure _ready stays false, so the next call
    /// tries again.
    /// </summary>
    private async Task<SQLiteAsyncConnection> DbAsync(CancellationToken ct = default)
    {
        if (_ready) return _db;
        await _init.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (!_ready)
            {
                await _store.InitializeAsync(ct).ConfigureAwait(false);
                await _db.CreateTablesAsync(CreateFlags.None, typeof(SyncEntityStateRow), typeof(SyncPendingOperationRow),
                    typeof(SyncConflictRow), typeof(SyncSharedCaseRow), typeof(StoreMetaRow)).ConfigureAwait(false);
                _ready = true;
            }
            return _db;
        }
        finally
        {
            _init.Release();
        }
    }

    // ------------------------------------------------------------------
    // Geteilte Fälle
    // ------------------------------------------------------------------

    public async Task MarkCaseSharedAsync(Guid caseId, CancellationToken ct = default)
        => await (await DbAsync(ct).ConfigureAwait(false)).InsertOrReplaceAsync(new SyncSharedCaseRow { CaseId = caseId.ToString() })
            .ConfigureAwait(false);

    /// <summary>Every local case takes part in sync.</summary>
    public async Task EnsureAllCasesSyncedAsync(CancellationToken ct = default)
    {
        // Archived cases are included, so every case known locally becomes shared.
        var db = await DbAsync(ct).ConfigureAwait(false);
        var cases = await _store.GetCasesAsync(includeArchived: true, ct).ConfigureAwait(false);
        // InsertOrReplace makes the operation repeatable: a case that is already shared just keeps
        // its row.
        await db.RunInTransactionAsync(c =>
        {
            foreach (var item in cases) c.InsertOrReplace(new SyncSharedCaseRow { CaseId = item.Id.ToString() });
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks the row up by the Guid's default string form, the same form MarkCaseSharedAsync
    /// writes.
    /// </summary>
    public async Task<bool> IsCaseSharedAsync(Guid caseId, CancellationToken ct = default)
        => await (await DbAsync(ct).ConfigureAwait(false)).FindAsync<SyncSharedCaseRow>(caseId.ToString()).ConfigureAwait(false) is not null;

    /// <summary>
    /// Each stored key is parsed back into a Guid; a key that is not a valid Guid throws here.
    /// </summary>
    public async Task<IReadOnlyList<Guid>> GetSharedCaseIdsAsync(CancellationToken ct = default)
        => (await (await DbAsync(ct).ConfigureAwait(false)).Table<SyncSharedCaseRow>().ToListAsync().ConfigureAwait(false))
            .Select(r => Guid.Parse(r.CaseId)).ToList();

    /// <summary>
    /// Nothing is stored for this count: each call takes a full snapshot and runs the whole diff.
    /// </summary>
    public async Task<int> PendingOperationCountAsync(CancellationToken ct = default)
        => (await ComputePendingAsync(ct).ConfigureAwait(false)).Count;

    /// <summary>Forgets everything about the server: shares, synced states, cursor and conflicts.</summary>
    public async Task ResetAsync(CancellationToken ct = default)
    {
        // Clearing StoreMetaRow also resets the cursor to 0, drops the full-resync flag and
        // forgets the policy version. With no states and no shared cases left, the next diff sends
        // a Create only for records without a case id or with Guid.Empty. Records of any case wait
        // until that case is shared again.
        var db = await DbAsync(ct).ConfigureAwait(false);
        await db.RunInTransactionAsync(c =>
        {
            c.DeleteAll<SyncEntityStateRow>();
            c.DeleteAll<SyncPendingOperationRow>();
            c.DeleteAll<SyncConflictRow>();
            c.DeleteAll<SyncSharedCaseRow>();
            c.DeleteAll<StoreMetaRow>();
        }).ConfigureAwait(false);
    }

    // ------------------------------------------------------------------
    // Push
    // ------------------------------------------------------------------

    /// <summary>The current local data as sync items, and the ids of every local case.</summary>
    public async Task<SyncSnapshot> SnapshotAsync(CancellationToken ct = default)
    {
        // Every entity type in SyncedEntityType.All contributes its items. Unlike most members,
        // this method reads _store directly and does not go through DbAsync.
        var items = new List<SyncItem>();
        foreach (var type in SyncedEntityType.All.Values)
            items.AddRange(await type.SnapshotAsync(_store, ct).ConfigureAwait(false));
        var allCases = (await _store.GetCasesAsync(includeArchived: true, ct).ConfigureAwait(false)).Select(c => c.Id).ToList();
        return new SyncSnapshot(items, allCases);
    }

    public async Task<IReadOnlyList<SyncOperationDto>> GetPendingOperationsAsync(int max, CancellationToken ct)
    {
        // The full diff is computed before the limit is applied. A negative max becomes 0 and
        // yields an empty list. The order is snapshot order, with deletions last.
        var pending = (await ComputePendingAsync(ct).ConfigureAwait(false)).Take(Math.Max(0, max)).ToList();
        var db = await DbAsync(ct).ConfigureAwait(false);
        // Each operation is remembered, so its result can be matched back to the record and the
        // state it was built from.
        await db.RunInTransactionAsync(c =>
        {
            // Keyed by OperationId. A change sent again with the same id replaces its earlier row
            // instead of adding a second one.
            foreach (var op in pending)
                c.InsertOrReplace(new SyncPendingOperationRow
                {
                    OperationId = op.Dto.OperationId.ToString(),
                    EntityId = op.Dto.EntityId.ToString(),
                    EntityType = op.Dto.EntityType,
                    OperationType = (int)op.Dto.OperationType,
                    Ticks = op.Ticks,
                    CaseId = op.Dto.CaseId?.ToString(),
                });
        }).ConfigureAwait(false);
        // Only the DTOs leave this class; the ticks stay in the rows written above.
        return pending.Select(p => p.Dto).ToList();
    }

    /// <summary>
    /// Ticks is the change time the operation was built from: the item's UpdatedTicks, or
    /// SyncedTicks for a deletion. ApplyPushResultAsync stores it as the new synced state.
    /// </summary>
    private sealed record PendingOperation(SyncOperationDto Dto, long Ticks);

    /// <summary>
    /// Compares the snapshot with the synced states: new records are created, changed ones
    /// updated, synced ones that are gone deleted. Records with an open conflict or whose exact
    /// change the server refused wait for the user or the next change.
    /// </summary>
    private async Task<List<PendingOperation>> ComputePendingAsync(CancellationToken ct)
    {
        var db = await DbAsync(ct).ConfigureAwait(false);
        // Keyed by entity id string, so each record is looked up once per item.
        var states = (await db.Table<SyncEntityStateRow>().ToListAsync().ConfigureAwait(false))
            .ToDictionary(s => s.EntityId, StringComparer.Ordinal);
        // Records with an open conflict are left out in both directions until ResolveAsync removes
        // the conflict.
        var conflicts = (await db.Table<SyncConflictRow>().ToListAsync().ConfigureAwait(false))
            .Select(c => c.EntityId).ToHashSet(StringComparer.Ordinal);
        var snapshot = await SnapshotAsync(ct).ConfigureAwait(false);
        var shared = (await GetSharedCaseIdsAsync(ct).ConfigureAwait(false)).ToHashSet();
        // Read once, so every deletion in this batch carries the same ClientModifiedAt.
        var now = _clock.Now;

        var operations = new List<PendingOperation>();
        var present = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in snapshot.Items)
        {
            var key = item.Id.ToString();
            // Added before the skip check, so a record that is held back for a conflict or an
            // unshared case is not mistaken for deleted in the loop below.
            present.Add(key);
            // Records of a case that is not shared stay on this device.
            if (conflicts.Contains(key) || item.CaseId is { } caseId && caseId != Guid.Empty && !shared.Contains(caseId)) continue;
            states.TryGetValue(key, out var state);
            // Nothing is sent if the record is unchanged, or if it is exactly the version the
            // server refused. Example: SyncedTicks 100 and UpdatedTicks 100 are skipped;
            // RejectedTicks 150 and UpdatedTicks 150 are skipped; a later edit to 160 is sent as
            // Update.
            if (state is not null && (state.SyncedTicks == item.UpdatedTicks || state.RejectedTicks == item.UpdatedTicks)) continue;
            // A record with no synced state goes out as Create with no base revision; every other
            // record goes out as Update on its last revision.
            var type = state is null ? SyncOperationType.Create : SyncOperationType.Update;
            // UpdatedTicks is read as UTC ticks for ClientModifiedAt. The id is built from the
            // change ticks, so an unchanged record produces the same id on every push until it is
            // confirmed.
            operations.Add(new PendingOperation(new SyncOperationDto
            {
                OperationId = OperationId(item.Id, type, item.UpdatedTicks, state?.Revision),
                EntityId = item.Id,
                EntityType = item.ServerType,
                OperationType = type,
                BaseRevision = state?.Revision,
                CaseId = item.CaseId,
                Visibility = item.IsPrivate ? VisibilityScope.Private : VisibilityScope.Team,
                Payload = item.SerializedJson,
                ClientModifiedAt = new DateTimeOffset(item.UpdatedTicks, TimeSpan.Zero),
            }, item.UpdatedTicks));
        }

        // Synced records that are gone locally become deletions. Those under an open conflict are
        // held back like the items above.
        foreach (var state in states.Values.Where(s => !present.Contains(s.EntityId) && !conflicts.Contains(s.EntityId)))
        {
            var id = Guid.Parse(state.EntityId);
            // The id uses SyncedTicks rather than the current time, so a deletion that is resent
            // keeps the same operation id.
            operations.Add(new PendingOperation(new SyncOperationDto
            {
                OperationId = OperationId(id, SyncOperationType.Delete, state.SyncedTicks, state.Revision),
                EntityId = id,
                EntityType = state.EntityType,
                OperationType = SyncOperationType.Delete,
                BaseRevision = state.Revision,
                CaseId = state.CaseId is { } c ? Guid.Parse(c) : null,
                ClientModifiedAt = now,
            }, state.SyncedTicks));
        }
        return operations;
    }

    /// <summary>
    /// The same change on the same base revision always gets the same id, so a resend after a lost
    /// answer is recognised by the server as already applied; a change kept in a conflict goes out
    /// again on the server's revision and so as a new operation.
    /// </summary>
    private static Guid OperationId(Guid entityId, SyncOperationType type, long ticks, long? baseRevision)
        => new(SHA256.HashData(Encoding.UTF8.GetBytes($"{entityId:N}:{type}:{ticks}:{baseRevision}")).AsSpan(0, 16));

    /// <summary>
    /// A result whose operation id is not recorded is ignored, for example one that arrives after
    /// ResetAsync. For a known id, the recorded row is removed at the end whatever the outcome.
    /// </summary>
    public async Task ApplyPushResultAsync(SyncOperationResultDto result, CancellationToken ct)
    {
        var db = await DbAsync(ct).ConfigureAwait(false);
        var op = await db.FindAsync<SyncPendingOperationRow>(result.OperationId.ToString()).ConfigureAwait(false);
        if (op is null) return;
        var entityId = Guid.Parse(op.EntityId);
        // The state as it was before this result, used as a fallback for revision and ticks.
        var state = await db.FindAsync<SyncEntityStateRow>(op.EntityId).ConfigureAwait(false);

        switch (result.Outcome)
        {
            case SyncOperationOutcome.Applied:
            case SyncOperationOutcome.AlreadyApplied:
                // A confirmed deletion removes the record's state, so the record is no longer
                // tracked at all.
                if (op.OperationType == (int)SyncOperationType.Delete)
                {
                    await db.DeleteAsync<SyncEntityStateRow>(op.EntityId).ConfigureAwait(false);
                }
                else
                {
                    // Example: an Update built from ticks 200 is confirmed while the record has
                    // since changed to 260. SyncedTicks becomes 200, so the next diff sends the
                    // newer version as an Update on the returned revision.
                    await db.InsertOrReplaceAsync(new SyncEntityStateRow
                    {
                        EntityId = op.EntityId,
                        EntityType = op.EntityType,
                        CaseId = op.CaseId,
                        SyncedTicks = op.Ticks,
                        Revision = result.Revision ?? state?.Revision ?? 0,
                    }).ConfigureAwait(false);
                }
                break;

            case SyncOperationOutcome.Conflict:
                // The local version is read now and may be newer than the one that was sent. A
                // refused deletion stores no local version.
                var local = op.OperationType == (int)SyncOperationType.Delete
                    ? null
                    : await PayloadAsync(op.EntityType, entityId, ct).ConfigureAwait(false);
                await RecordConflictAsync(entityId, op.EntityType, result.Code, local, result.ServerPayload, result.Revision, ct)
                    .ConfigureAwait(false);
                break;

            // Existing SyncedTicks and Revision are kept. Only RejectedTicks is added, so
            // ComputePendingAsync skips this version until the record changes again.
            case SyncOperationOutcome.Forbidden:
            case SyncOperationOutcome.ValidationFailed:
                // This exact change will be refused again; it waits for the next local change.
                await db.InsertOrReplaceAsync(new SyncEntityStateRow
                {
                    EntityId = op.EntityId,
                    EntityType = op.EntityType,
                    CaseId = op.CaseId,
                    SyncedTicks = state?.SyncedTicks ?? 0,
                    Revision = state?.Revision ?? 0,
                    RejectedTicks = op.Ticks,
                }).ConfigureAwait(false);
                break;

            // If the type is unknown here, only the sync state is removed and the local record
            // stays.
            case SyncOperationOutcome.Deleted:
                // The server no longer has the record: the local copy goes as well.
                if (SyncedEntityType.All.TryGetValue(op.EntityType, out var type))
                    await type.DeleteAsync(_store, entityId, ct).ConfigureAwait(false);
                await db.DeleteAsync<SyncEntityStateRow>(op.EntityId).ConfigureAwait(false);
                break;

            // ParentMissing and RetryLater: the operation is built again on the next push.
        }
        // Runs for every outcome handled above and for the ones not listed. ParentMissing and
        // RetryLater therefore leave no row behind, and the next push rebuilds those operations
        // from the diff.
        await db.DeleteAsync<SyncPendingOperationRow>(op.OperationId).ConfigureAwait(false);
    }

    // ------------------------------------------------------------------
    // Pull
    // ------------------------------------------------------------------

    public async Task<long> GetCursorAsync(CancellationToken ct)
        => long.TryParse(await MetaAsync(CursorKey, ct).ConfigureAwait(false), out var cursor) ? cursor : 0;

    /// <summary>
    /// Written with the invariant culture. If no cursor is stored, or it cannot be parsed,
    /// GetCursorAsync returns 0.
    /// </summary>
    public Task SetCursorAsync(long sequence, CancellationToken ct)
        => SetMetaAsync(CursorKey, sequence.ToString(System.Globalization.CultureInfo.InvariantCulture), ct);

    /// <summary>
    /// Applies a server version unless it is already here (same or older revision). A record that
    /// was changed locally since the last sync is not overwritten; both versions become a conflict.
    /// </summary>
    public async Task ApplyUpsertAsync(SyncChangeItem item, CancellationToken ct)
    {
        // Items without an id, a type or a payload are ignored, and so are items of entity types
        // this client does not sync.
        if (item.EntityId is not { } entityId || item.EntityType is not { } typeName || item.Payload is null) return;
        if (!SyncedEntityType.All.TryGetValue(typeName, out var type)) return;
        var db = await DbAsync(ct).ConfigureAwait(false);
        var key = entityId.ToString();
        var state = await db.FindAsync<SyncEntityStateRow>(key).ConfigureAwait(false);
        // The check applies only when both a state and a revision exist. Example: stored revision
        // 7 skips incoming 7 or lower and applies 8.
        if (state is not null && item.Revision is { } revision && state.Revision >= revision) return;

        // A record that exists locally becomes a conflict if it was never synced, or if its ticks
        // differ from SyncedTicks. If the record is absent locally, the server version is simply
        // applied.
        if (await LocalTicksAsync(type, entityId, ct).ConfigureAwait(false) is { } localTicks
            && (state is null || state.SyncedTicks != localTicks))
        {
            var local = await type.PayloadAsync(_store, entityId, ct).ConfigureAwait(false);
            await RecordConflictAsync(entityId, typeName, null, local, item.Payload, item.Revision, ct).ConfigureAwait(false);
            return;
        }

        // The ticks returned after storing become SyncedTicks, so the record counts as in step and
        // is not pushed back.
        var ticks = await type.ApplyAsync(_store, item.Payload, ct).ConfigureAwait(false);
        // A case that arrives from the server is shared by definition.
        if (typeName == "Case" || item.CaseId is { } sharedCase && sharedCase != Guid.Empty)
            await db.InsertOrReplaceAsync(new SyncSharedCaseRow { CaseId = (typeName == "Case" ? entityId : item.CaseId!.Value).ToString() })
                .ConfigureAwait(false);
        // Without a server revision, the previous revision is kept, or 0 when there was no state.
        await db.InsertOrReplaceAsync(new SyncEntityStateRow
        {
            EntityId = key,
            EntityType = typeName,
            CaseId = item.CaseId?.ToString(),
            SyncedTicks = ticks,
            Revision = item.Revision ?? state?.Revision ?? 0,
        }).ConfigureAwait(false);
    }

    /// <summary>Removes a record the server deleted, unless it was changed here since; then it is a conflict.</summary>
    public async Task ApplyTombstoneAsync(SyncChangeItem item, CancellationToken ct)
    {
        // Unlike an upsert, a tombstone needs no payload.
        if (item.EntityId is not { } entityId || item.EntityType is not { } typeName) return;
        if (!SyncedEntityType.All.TryGetValue(typeName, out var type)) return;
        var db = await DbAsync(ct).ConfigureAwait(false);
        var key = entityId.ToString();
        var state = await db.FindAsync<SyncEntityStateRow>(key).ConfigureAwait(false);
        // A conflict arises only when a synced state exists and the local ticks differ from it. A
        // local record with no state is deleted without a conflict.
        if (await LocalTicksAsync(type, entityId, ct).ConfigureAwait(false) is { } localTicks
            && state is not null && state.SyncedTicks != localTicks)
        {
            var local = await type.PayloadAsync(_store, entityId, ct).ConfigureAwait(false);
            await RecordConflictAsync(entityId, typeName, null, local, null, item.Revision, ct).ConfigureAwait(false);
            return;
        }

        // Runs when the record is absent locally as well; its state row is removed either way.
        await type.DeleteAsync(_store, entityId, ct).ConfigureAwait(false);
        await db.DeleteAsync<SyncEntityStateRow>(key).ConfigureAwait(false);
    }

    /// <summary>
    /// Access to a case (or a single record) was withdrawn: its local data, its files and its
    /// sync state are removed.
    /// </summary>
    public async Task ApplyRevocationAsync(SyncChangeItem item, CancellationToken ct)
    {
        // When the item carries a case id, the whole case is removed. Otherwise only the single
        // record named by the id and type is removed.
        var db = await DbAsync(ct).ConfigureAwait(false);
        if (item.CaseId is { } caseId)
        {
            // The file plan is taken while the case's records still exist, because the cascade
            // below deletes them.
            var plan = await CaseBlobInventory.PlanAsync(_store, caseId, ct).ConfigureAwait(false);
            // The eraser operation spans queuing and the cascade and is disposed in finally, even
            // if the cascade throws.
            IDisposable? operation = _blobEraser is null ? null : await _blobEraser.BeginOperationAsync(ct).ConfigureAwait(false);
            try
            {
                if (_blobEraser is not null && plan.Deletable.Count > 0)
                    await _blobEraser.EnqueueAsync(plan.Deletable, ct).ConfigureAwait(false);
                await _store.DeleteCaseCascadeAsync(caseId, ct).ConfigureAwait(false);
            }
            finally
            {
                operation?.Dispose();
            }
            // Runs after the operation is closed. A queued file is passed to the eraser together
            // with a check of whether any stored record still refers to it.
            if (_blobEraser is not null)
                await _blobEraser.ProcessPendingAsync(
                    (blob, token) => CaseBlobInventory.IsReferencedAsync(_store, blob, null, token), ct).ConfigureAwait(false);

            var id = caseId.ToString();
            await db.RunInTransactionAsync(c =>
            {
                // Removes the states of the case itself and of every record that carries its case
                // id, together with the case's conflict row and its shared mark, all in one
                // transaction.
                c.Execute("DELETE FROM SyncEntityStateRow WHERE CaseId = ? OR EntityId = ?", id, id);
                c.Execute("DELETE FROM SyncConflictRow WHERE EntityId = ?", id);
                c.Delete<SyncSharedCaseRow>(id);
            }).ConfigureAwait(false);
            return;
        }

        // If the type is unknown, or the id or type is missing, nothing is removed.
        if (item.EntityId is { } entityId && item.EntityType is { } typeName
            && SyncedEntityType.All.TryGetValue(typeName, out var type))
        {
            await type.DeleteAsync(_store, entityId, ct).ConfigureAwait(false);
            await db.DeleteAsync<SyncEntityStateRow>(entityId.ToString()).ConfigureAwait(false);
            await db.DeleteAsync<SyncConflictRow>(entityId.ToString()).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// A null policy version is stored as an empty string, not as a missing entry.
    /// </summary>
    public Task ApplyPolicyUpdateAsync(int? policyVersion, CancellationToken ct)
        => SetMetaAsync(PolicyVersionKey, policyVersion?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty, ct);

    // ------------------------------------------------------------------
    // Vollständiger Neuabgleich
    // ------------------------------------------------------------------

    public async Task<bool> IsFullResyncPendingAsync(CancellationToken ct)
        => await MetaAsync(FullResyncKey, ct).ConfigureAwait(false) == "1";

    /// <summary>
    /// The flag is set first, so if the cursor reset never runs, the resync still counts as
    /// pending.
    /// </summary>
    public async Task BeginFullResyncAsync(CancellationToken ct)
    {
        await SetMetaAsync(FullResyncKey, "1", ct).ConfigureAwait(false);
        await SetCursorAsync(0, ct).ConfigureAwait(false);
    }

    /// <summary>
    /// Synced records the server no longer holds are removed here; records changed locally since
    /// their last sync stay and are sent again as new.
    /// </summary>
    public async Task<SyncReconciliation> CompleteFullResyncAsync(IReadOnlyCollection<Guid> serverEntityIds, CancellationToken ct)
    {
        // Only synced states are examined; local records that were never synced are untouched
        // here.
        var db = await DbAsync(ct).ConfigureAwait(false);
        var onServer = serverEntityIds.Select(id => id.ToString()).ToHashSet(StringComparer.Ordinal);
        int removed = 0, kept = 0;
        foreach (var state in await db.Table<SyncEntityStateRow>().ToListAsync().ConfigureAwait(false))
        {
            // States of types unknown to this client are skipped and stay as they are.
            if (onServer.Contains(state.EntityId) || !SyncedEntityType.All.TryGetValue(state.EntityType, out var type)) continue;
            var id = Guid.Parse(state.EntityId);
            var localTicks = await LocalTicksAsync(type, id, ct).ConfigureAwait(false);
            // Example: SyncedTicks 100 and local ticks 120 means the record is kept. Local ticks
            // 100, or no local record at all, means it is deleted and counted as removed.
            if (localTicks is { } ticks && ticks != state.SyncedTicks)
            {
                kept++;
            }
            else
            {
                await type.DeleteAsync(_store, id, ct).ConfigureAwait(false);
                removed++;
            }
            // The state is removed in both cases. A kept record therefore has no state, and the
            // next diff sends it as a Create.
            await db.DeleteAsync<SyncEntityStateRow>(state.EntityId).ConfigureAwait(false);
        }
        // Cleared with an empty string; only "1" counts as pending.
        await SetMetaAsync(FullResyncKey, string.Empty, ct).ConfigureAwait(false);
        return new SyncReconciliation(removed, kept);
    }

    // ------------------------------------------------------------------
    // Konflikte
    // ------------------------------------------------------------------

    public async Task<IReadOnlyList<SyncConflict>> GetOpenConflictsAsync(CancellationToken ct = default)
    {
        var db = await DbAsync(ct).ConfigureAwait(false);
        // Returned oldest first. Both versions are decrypted as they are read, and a row whose
        // decryption fails makes the whole call throw.
        var rows = await db.Table<SyncConflictRow>().OrderBy(c => c.CreatedTicks).ToListAsync().ConfigureAwait(false);
        return rows.Select(r => new SyncConflict(Guid.Parse(r.EntityId), r.EntityType, r.Code,
            Decrypt(r.LocalPayload), Decrypt(r.ServerPayload))).ToList();
    }

    /// <summary>
    /// Counts the rows without decrypting them.
    /// </summary>
    public async Task<int> OpenConflictCountAsync(CancellationToken ct = default)
        => await (await DbAsync(ct).ConfigureAwait(false)).Table<SyncConflictRow>().CountAsync().ConfigureAwait(false);

    /// <summary>
    /// KeepMine sends the local version again on top of the server's; TakeServer stores the
    /// server's version here; Merged stores the merged version and sends it.
    /// </summary>
    public async Task ResolveAsync(Guid entityId, ConflictResolution resolution, string? mergedPayload = null, CancellationToken ct = default)
    {
        // If there is no conflict for this id, or the type is unknown, the call does nothing.
        var db = await DbAsync(ct).ConfigureAwait(false);
        var key = entityId.ToString();
        var conflict = await db.FindAsync<SyncConflictRow>(key).ConfigureAwait(false);
        if (conflict is null || !SyncedEntityType.All.TryGetValue(conflict.EntityType, out var type)) return;
        var state = await db.FindAsync<SyncEntityStateRow>(key).ConfigureAwait(false);
        // The revision the local version is placed on: the one recorded with the conflict,
        // otherwise the last synced one, otherwise 0.
        var serverRevision = conflict.ServerRevision ?? state?.Revision ?? 0;
        var serverPayload = Decrypt(conflict.ServerPayload);

        long syncedTicks;
        switch (resolution)
        {
            // No server version means the server deleted the record, so taking the server's side
            // deletes it here and forgets its state.
            case ConflictResolution.TakeServer when serverPayload is null:
                await type.DeleteAsync(_store, entityId, ct).ConfigureAwait(false);
                await db.DeleteAsync<SyncEntityStateRow>(key).ConfigureAwait(false);
                await db.DeleteAsync<SyncConflictRow>(key).ConfigureAwait(false);
                return;
            case ConflictResolution.TakeServer:
                // Storing the server version sets SyncedTicks to its ticks, so nothing is pushed
                // afterwards.
                syncedTicks = await type.ApplyAsync(_store, serverPayload, ct).ConfigureAwait(false);
                break;
            case ConflictResolution.Merged when mergedPayload is not null:
                await type.ApplyAsync(_store, mergedPayload, ct).ConfigureAwait(false);
                // Zero never matches a stored change time, so the merged version is sent.
                syncedTicks = 0;
                break;
            // KeepMine, and Merged without a merged version, both end here. SyncedTicks 0 makes
            // the current local version go out as an Update on the server revision.
            default:
                syncedTicks = 0;
                break;
        }

        // The case id is taken from the existing state and is null when there was none.
        await db.InsertOrReplaceAsync(new SyncEntityStateRow
        {
            EntityId = key,
            EntityType = conflict.EntityType,
            CaseId = state?.CaseId,
            SyncedTicks = syncedTicks,
            Revision = serverRevision,
        }).ConfigureAwait(false);
        // The conflict is removed only after the state is written, so the record stays excluded
        // from pushes until the new state exists.
        await db.DeleteAsync<SyncConflictRow>(key).ConfigureAwait(false);
    }

    /// <summary>
    /// Keyed by entity id, so a new conflict for the same record replaces the old one and restarts
    /// its CreatedTicks.
    /// </summary>
    private async Task RecordConflictAsync(Guid entityId, string entityType, string? code, string? local, string? server,
        long? serverRevision, CancellationToken ct)
    {
        var db = await DbAsync(ct).ConfigureAwait(false);
        await db.InsertOrReplaceAsync(new SyncConflictRow
        {
            EntityId = entityId.ToString(),
            EntityType = entityType,
            Code = code,
            LocalPayload = local is null ? null : _encryption.EncryptString(local),
            ServerPayload = server is null ? null : _encryption.EncryptString(server),
            ServerRevision = serverRevision,
            CreatedTicks = _clock.Now.UtcTicks,
        }).ConfigureAwait(false);
    }

    // ------------------------------------------------------------------
    // Schlüsselrotation
    // ------------------------------------------------------------------

    public async Task<long> CountPendingRewrapAsync(CancellationToken ct = default)
    {
        // Only AesGcmEncryptionService can tell which values need re-encryption; any other service
        // reports 0.
        if (_encryption is not AesGcmEncryptionService aes) return 0;
        var rows = await (await DbAsync(ct).ConfigureAwait(false)).Table<SyncConflictRow>().ToListAsync().ConfigureAwait(false);
        // Counts rows, not values: a row whose two versions both need re-encryption counts once.
        return rows.Count(r => (r.LocalPayload is { } l && aes.NeedsRewrap(l)) || (r.ServerPayload is { } s && aes.NeedsRewrap(s)));
    }

    /// <summary>Re-encrypts the stored conflict versions under the active key.</summary>
    public async Task<KeyRotationParticipantResult> RewrapAsync(CancellationToken ct = default)
    {
        // Each row is handled on its own under a single write lease. A row that fails to decrypt
        // is counted as failed and is not written back.
        var db = await DbAsync(ct).ConfigureAwait(false);
        long rewrapped = 0, failed = 0;
        using var lease = await _encryption.BeginWriteAsync(ct).ConfigureAwait(false);
        foreach (var row in await db.Table<SyncConflictRow>().ToListAsync().ConfigureAwait(false))
        {
            try
            {
                row.LocalPayload = Rewrap(row.LocalPayload);
                row.ServerPayload = Rewrap(row.ServerPayload);
                await db.UpdateAsync(row).ConfigureAwait(false);
                rewrapped++;
            }
            catch (CryptographicException)
            {
                failed++;
            }
        }
        return new KeyRotationParticipantResult(rewrapped, failed);
    }

    /// <summary>
    /// Decrypts with whatever key decrypts the value and encrypts again through the same service.
    /// Null stays null.
    /// </summary>
    private string? Rewrap(string? stored) => stored is null ? null : _encryption.EncryptString(_encryption.DecryptString(stored));

    /// <summary>
    /// Null stays null; a value that cannot be decrypted throws.
    /// </summary>
    private string? Decrypt(string? stored) => stored is null ? null : _encryption.DecryptString(stored);

    // ------------------------------------------------------------------

    private async Task<string?> PayloadAsync(string typeName, Guid id, CancellationToken ct)
        => SyncedEntityType.All.TryGetValue(typeName, out var type) ? await type.PayloadAsync(_store, id, ct).ConfigureAwait(false) : null;

    /// <summary>
    /// Callers read null as meaning the record is absent locally.
    /// </summary>
    private Task<long?> LocalTicksAsync(SyncedEntityType type, Guid id, CancellationToken ct) => type.TicksAsync(_store, id, ct);

    /// <summary>
    /// Returns null when the key has no entry.
    /// </summary>
    private async Task<string?> MetaAsync(string key, CancellationToken ct)
        => (await (await DbAsync(ct).ConfigureAwait(false)).FindAsync<StoreMetaRow>(key).ConfigureAwait(false))?.Value;

    /// <summary>
    /// Replaces any earlier value stored under the same key.
    /// </summary>
    private async Task SetMetaAsync(string key, string value, CancellationToken ct)
        => await (await DbAsync(ct).ConfigureAwait(false)).InsertOrReplaceAsync(new StoreMetaRow { Key = key, Value = value })
            .ConfigureAwait(false);
}

/// <summary>The last state of one record that the server confirmed.</summary>
public sealed class SyncEntityStateRow
{
    /// <summary>
    /// The entity's Guid in its default string form, which is also the key of its conflict row.
    /// </summary>
    [PrimaryKey] public string EntityId { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    /// <summary>
    /// Indexed for the revocation delete, which selects states by case id.
    /// </summary>
    [Indexed] public string? CaseId { get; set; }
    /// <summary>The record's change ticks when it was last in step with the server.</summary>
    public long SyncedTicks { get; set; }
    /// <summary>
    /// The server revision this record was last confirmed at; it is sent as BaseRevision with the
    /// next change.
    /// </summary>
    public long Revision { get; set; }
    /// <summary>Change ticks of a version the server refused; that version is not sent again.</summary>
    public long RejectedTicks { get; set; }
}

/// <summary>An operation handed to the engine, kept until its result arrives.</summary>
public sealed class SyncPendingOperationRow
{
    /// <summary>
    /// The derived operation id, in string form.
    /// </summary>
    [PrimaryKey] public string OperationId { get; set; } = string.Empty;
    public string EntityId { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    /// <summary>
    /// The SyncOperationType value stored as an int.
    /// </summary>
    public int OperationType { get; set; }
    /// <summary>
    /// The change ticks the operation was built from, which become SyncedTicks once the server
    /// confirms it.
    /// </summary>
    public long Ticks { get; set; }
    /// <summary>
    /// Null when the record belongs to no case.
    /// </summary>
    public string? CaseId { get; set; }
}

/// <summary>An open conflict; both versions are stored encrypted.</summary>
public sealed class SyncConflictRow
{
    /// <summary>
    /// One open conflict per record.
    /// </summary>
    [PrimaryKey] public string EntityId { get; set; } = string.Empty;
    public string EntityType { get; set; } = string.Empty;
    /// <summary>
    /// The server's code from a refused push; null for conflicts raised while pulling.
    /// </summary>
    public string? Code { get; set; }
    /// <summary>
    /// Null when the local side was a deletion.
    /// </summary>
    public string? LocalPayload { get; set; }
    /// <summary>
    /// Null when the server deleted the record, which ResolveAsync treats as a deletion when taking
    /// the server's side.
    /// </summary>
    public string? ServerPayload { get; set; }
    /// <summary>
    /// Null when the server gave no revision; ResolveAsync then falls back to the synced state.
    /// </summary>
    public long? ServerRevision { get; set; }
    /// <summary>
    /// Taken from the clock as UTC ticks, and used to order open conflicts.
    /// </summary>
    public long CreatedTicks { get; set; }
}

/// <summary>A case that takes part in sync.</summary>
public sealed class SyncSharedCaseRow
{
    /// <summary>
    /// Primary key, so a case is marked shared at most once.
    /// </summary>
    [PrimaryKey] public string CaseId { get; set; } = string.Empty;
}
