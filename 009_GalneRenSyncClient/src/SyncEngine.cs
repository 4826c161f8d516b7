using System.Security.Cryptography;
using System.Text;
using GalneRen.Core.Services;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>One client-initiated sync cycle: push own pending operations, pull the server's
/// change stream page by page and advance the confirmed cursor after each page. When the server
/// demands a full resync, the cycle restarts from sequence 0 and pulls the whole stream.</summary>
public sealed class SyncEngine
{
    private readonly IServerApiClient _api;
    private readonly ISyncLocalStore _store;
    private readonly ServerProfile _profile;

    /// <summary>Maximum operations per client-side push batch; an atomic group is never split,
    /// so a batch may exceed this count by the size of one group.</summary>
    private const int PushChunk = 200;
    private const int PullBatch = 500;
    /// <summary>Safety bound on push rounds in a single sync cycle, guarding against operations
    /// that keep failing from spinning the loop.</summary>
    private const int MaxPushRounds = 20;

    public SyncEngine(IServerApiClient api, ISyncLocalStore store, ServerProfile profile)
    {
        _api = api;
        _store = store;
        _profile = profile;
    }

    /// <summary>Runs one sync cycle: push, then pull; falls back to a full resync when one is
    /// pending in the store or required by the server.</summary>
    public async Task<SyncOutcome> SyncAsync(CancellationToken ct = default)
    {
        var (pushed, applied, conflicts) = await PushAsync(ct);
        var resyncStore = _store as ISyncFullResyncStore;
        if (resyncStore is null || !await resyncStore.IsFullResyncPendingAsync(ct))
        {
            try
            {
                (var pulled, var revocations) = await PullAsync(present: null, ct);
                return new SyncOutcome(pushed, applied, conflicts, pulled, revocations, false, 0);
            }
            catch (SyncApiException ex) when (IsFullResyncRequired(ex))
            {
                // The server demands a full resync: restart from sequence 0 and push once more
                // before the whole stream is pulled below.
                if (resyncStore is not null)
                    await resyncStore.BeginFullResyncAsync(ct);
                else
                    await _store.SetCursorAsync(0, ct);
                // The push is repeated after the reset, since state set by BeginFullResyncAsync or
                // the cursor reset may leave operations pending again before the full pull starts.
                var (rootPushed, rootApplied, rootConflicts) = await PushAsync(ct);
                pushed += rootPushed;
                applied += rootApplied;
                conflicts += rootConflicts;
            }
        }
        else
        {
            // A full resync that was begun earlier is resumed from sequence 0.
            await _store.SetCursorAsync(0, ct);
        }

        // Collects every entity id the full pull leaves alive; CompleteFullResyncAsync receives
        // this set, and its Removed count is reported.
        var present = new HashSet<Guid>();
        (var fullPulled, var fullRevokedCount) = await PullAsync(present, ct);
        int fullRemoved = resyncStore is null
            ? 0
            : (await resyncStore.CompleteFullResyncAsync(present, ct)).Removed;
        return new SyncOutcome(
            pushed,
            applied,
            conflicts,
            fullPulled,
            fullRevokedCount,
            true,
            fullRemoved);
    }

    /// <summary>Whether the server rejected the request because a full resync is required.</summary>
    public static bool IsFullResyncRequired(SyncApiException ex) =>
        string.Equals(ex.Code, "sync.full_resync_required", StringComparison.Ordinal);

    private async Task<(int Pushed, int Applied, int Conflicts)> PushAsync(CancellationToken ct)
    {
        int pushed = 0, applied = 0, conflicts = 0;
        HashSet<Guid>? previousPage = null;
        for (int round = 0; round < MaxPushRounds; round++)
        {
            var pending = await _store.GetPendingOperationsAsync(1000, ct);
            if (pending.Count == 0) break;

            // Re-reading the exact same page means nothing was confirmed in the last round —
            // stop rather than loop.
            var pageIds = pending.Select(op => op.OperationId).ToHashSet();
            // Comparing id sets rather than counts: a page whose operations all stayed pending
            // would come back identical, and pushing it again cannot change that, so the loop ends
            // instead of spending all MaxPushRounds.
            if (previousPage is not null && pageIds.SetEquals(previousPage)) break;
            previousPage = pageIds;

            // Consecutive operations of one atomic group always travel in the same chunk.
            foreach (var chunk in Chunk(pending, PushChunk))
            {
                foreach (var result in await PushChunkAsync(chunk, ct))
                {
                    await _store.ApplyPushResultAsync(result, ct);
                    pushed++;
                    switch (result.Outcome)
                    {
                        case SyncOperationOutcome.Applied:
                        case SyncOperationOutcome.AlreadyApplied:
                            applied++;
                            break;
                        case SyncOperationOutcome.Conflict:
                            conflicts++;
                            break;
                        // Other outcomes are not counted.
                    }
                }
            }

            // Only a full page is worth repeating immediately; fewer pending means we just took
            // them all.
            if (pending.Count < 1000)
                break;
        }

        return (pushed, applied, conflicts);
    }

    private readonly Dictionary<Guid, IReadOnlyList<string>> _omittedInMemory = [];

    private async Task<List<SyncOperationResultDto>> PushChunkAsync(
        IReadOnlyList<SyncOperationDto> chunk, CancellationToken ct)
    {
        // Some server builds reject optional fields they do not know yet: the rejection names
        // the field in its detail, and the operation is resent without that field, repeating
        // until accepted or the attempt bound is reached. A wire variant gets a distinct
        // operation id derived from the original and the omitted fields. Omitted fields are
        // remembered per operation, durably when the store supports it, otherwise for the
        // lifetime of this engine.
        var variants = _store as ISyncOutgoingVariantStore;
        var omitted = new Dictionary<Guid, IReadOnlyList<string>>();
        foreach (var (id, fields) in variants is null
            ? _omittedInMemory.Where(p => chunk.Any(o => o.OperationId == p.Key))
                .ToDictionary(p => p.Key, p => p.Value)
            : await variants.GetOmittedFieldsAsync([.. chunk.Select(o => o.OperationId)], ct))
        {
            omitted[id] = fields;
        }
        var final = new Dictionary<Guid, SyncOperationResultDto>();
        var sending = chunk.ToList();
        // One attempt per optional field of a type plus the first send; each retry strips at least
        // one more field, so after MaxFieldsPerType retries nothing optional is left to reject.
        for (int attempt = 0; attempt <= OptionalSyncFields.MaxFieldsPerType && sending.Count > 0; attempt++)
        {
            var wire = sending.Select(op => Variant(op, omitted)).ToList();
            // Results come back under wire ids, so each wire id is mapped to the operation it was
            // derived from; wire and sending are built in the same order, which makes the Zip
            // pairing correct.
            var originalOf = wire.Zip(sending).ToDictionary(p => p.First.OperationId, p => p.Second);
            var response = await _api.PushAsync(new SyncPushRequest
            {
                ServerInstanceId = _profile.ServerInstanceId,
                Operations = wire
            }, ct);

            var newlyOmitted = new HashSet<Guid>();
            foreach (var result in response.Results)
            {
                // Results carrying an id that was not sent this attempt are ignored.
                if (!originalOf.TryGetValue(result.OperationId, out var original)) continue;
                if (RejectsOptionalField(
                    wire.First(w => w.OperationId == result.OperationId), result))
                {
                    var field = result.Detail!;
                    IReadOnlyList<string> earlier =
                        omitted.TryGetValue(original.OperationId, out var known) ? known : [];
                    // Fields accumulate: a second attempt for the same operation strips both the
                    // earlier and the newly rejected field, which also changes the derived id
                    // again.
                    omitted[original.OperationId] = [.. earlier, field];
                    newlyOmitted.Add(original.OperationId);
                }
                else
                {
                    // The result is stored under the original id, so the store and the caller
                    // never see a derived variant id.
                    final[original.OperationId] = result with { OperationId = original.OperationId };
                }
            }

            if (newlyOmitted.Count == 0)
                break;

            // Only newly omitted fields are persisted.
            foreach (var id in newlyOmitted)
            {
                if (variants is null)
                    _omittedInMemory[id] = omitted[id];
                else
                    await variants.RememberOmittedFieldsAsync(id, omitted[id], ct);
            }

            // The retry resends the rejected operations together with every member of their
            // atomic groups; those members' earlier results are replaced by the retry's.
            HashSet<Guid?> groups = sending.Where(op => newlyOmitted.Contains(op.OperationId))
                .Select(op => op.AtomicGroupId).ToHashSet();
            // Members of the group that were accepted are resent too, because the group must
            // arrive together; operations outside any rejected group keep their result from this
            // attempt.
            sending = sending.Where(op => newlyOmitted.Contains(op.OperationId)
                || (op.AtomicGroupId is { } g && groups.Contains(g))).ToList();
            foreach (var group in sending)
                final.Remove(group.OperationId);
        }

        // Results in chunk order; an operation without a final result is left out.
        return chunk.Where(o => final.ContainsKey(o.OperationId))
            .Select(o => final[o.OperationId]).ToList();
    }

    /// <summary>The operation as sent this time: unchanged unless some optional fields were
    /// omitted for it — then those fields are stripped from the payload and a new operation id
    /// is derived deterministically from the original id and the omitted fields.</summary>
    public static SyncOperationDto Variant(
        SyncOperationDto op, IReadOnlyDictionary<Guid, IReadOnlyList<string>> omitted)
    {
        if (op.Payload is null || !omitted.TryGetValue(op.OperationId, out var fields)
            || fields.Count == 0)
        {
            return op;
        }
        // Field names are upper-cased, deduplicated and sorted so the same set of omitted fields
        // always yields the same id, regardless of rejection order or casing, e.g. ["b","A","a"]
        // becomes "A,B".
        var distinct = fields.Select(f => f.ToUpperInvariant()).Distinct()
            .Order(StringComparer.Ordinal).ToList();
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(
            $"{op.OperationId:N}:without:{string.Join(',', distinct)}"));
        return op with
        {
            OperationId = new Guid(hash.AsSpan(0, 16)),
            Payload = OptionalSyncFields.Strip(op.Payload, fields),
        };
    }

    /// <summary>Whether this result rejects an optional field, named in the result's detail,
    /// that is actually present in this operation's payload.</summary>
    private static bool RejectsOptionalField(SyncOperationDto op, SyncOperationResultDto result)
    {
        if (result.Outcome != SyncOperationOutcome.ValidationFailed
            || !string.Equals(result.Code, "sync.payload_field_unknown", StringComparison.Ordinal)
            || result.Detail is not { } field
            || !OptionalSyncFields.IsOptional(op.EntityType, field))
        {
            return false;
        }
        // A rejection counts only if stripping the field actually changes the payload; otherwise
        // resending without it would send the same thing again.
        return op.Payload is { } payload
            && OptionalSyncFields.Strip(payload, [field]) != payload;
    }

    private async Task<(int Pulled, int Revocations)> PullAsync(
        HashSet<Guid>? present, CancellationToken ct)
    {
        long since = await _store.GetCursorAsync(ct);
        // A cursor of 0 asks the server for the full stream, whether this is a resync or a first
        // sync.
        bool fromScratch = since == 0;
        int pulled = 0, revocations = 0;
        while (true)
        {
            var page = await _api.PullAsync(new SyncPullRequest
            {
                ServerInstanceId = _profile.ServerInstanceId,
                SinceSequence = since,
                MaxBatch = PullBatch,
                FullResync = fromScratch
            }, ct);

            foreach (var item in InApplyOrder(page.Items))
            {
                switch (item.Kind)
                {
                    case SyncChangeKind.AccessRevoked:
                        await _store.ApplyRevocationAsync(item, ct);
                        if (item.EntityId is { } revokedGone)
                            present?.Remove(revokedGone);
                        revocations++;
                        break;
                    case SyncChangeKind.Tombstone:
                        await _store.ApplyTombstoneAsync(item, ct);
                        if (item.EntityId is { } gone)
                            present?.Remove(gone);
                        break;
                    case SyncChangeKind.Upsert:
                        await _store.ApplyUpsertAsync(item, ct);
                        if (item.EntityId is { } alive)
                            present?.Add(alive);
                        break;
                    case SyncChangeKind.PolicyUpdate:
                        await _store.ApplyPolicyUpdateAsync(page.PolicyVersion, ct);
                        break;
                    default:
                        // Unknown kinds from a newer server are skipped and not counted; the
                        // cursor still advances past them.
                        continue;
                }
                pulled++;
            }

            since = page.NextSequence;
            // Persisting the cursor only after the whole page means an interruption replays at
            // most that page; the apply calls must therefore tolerate seeing an item twice.
            await _store.SetCursorAsync(since, ct); // confirmed only after its whole page
            if (!page.HasMore)
                break;
        }
        return (pulled, revocations);
    }

    /// <summary>The page's items in server change sequence order; items with equal sequence
    /// keep their position in the page.</summary>
    public static IReadOnlyList<SyncChangeItem> InApplyOrder(IEnumerable<SyncChangeItem> items) =>
        items.Select((item, index) => (item, index))
             .OrderBy(x => x.item.ServerChangeSequence)
             .ThenBy(x => x.index)
             .Select(x => x.item)
             .ToList();

    private static IEnumerable<IReadOnlyList<SyncOperationDto>> Chunk(
        IReadOnlyList<SyncOperationDto> source, int size)
    {
        var current = new List<SyncOperationDto>();
        int i = 0;
        while (i < source.Count)
        {
            // An operation without an atomic group forms a group of one; only consecutive
            // operations with the same group id are joined.
            int groupEnd = i + 1;
            if (source[i].AtomicGroupId is { } groupId)
                while (groupEnd < source.Count && source[groupEnd].AtomicGroupId == groupId)
                    groupEnd++;
            int groupSize = groupEnd - i;
            // A chunk is closed before a group that would overflow it, but never while empty, so a
            // group larger than size still goes out as one chunk, e.g. size 200 with 150 queued
            // and a group of 80 yields chunks of 150 and 80.
            if (current.Count > 0 && current.Count + groupSize > size)
            {
                yield return current;
                current = [];
            }
            for (; i < groupEnd; i++)
                current.Add(source[i]);
        }
        if (current.Count > 0)
            yield return current;
    }
}
