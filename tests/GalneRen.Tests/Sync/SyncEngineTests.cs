using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Sync;

public class SyncEngineTests
{
    private static readonly ServerProfile Profile = new() { BaseUrl = "http://server.test/", ServerInstanceId = "srv-1" };

    /// <summary>The server side: answers push and pull from queued responses and keeps what it got.</summary>
    private sealed class FakeServer : HttpMessageHandler
    {
        public readonly List<SyncPushRequest> Pushes = [];
        public readonly List<SyncPullRequest> Pulls = [];
        public readonly Queue<Func<SyncPushRequest, SyncPushResponse>> PushAnswers = new();
        public readonly Queue<HttpResponseMessage> PullAnswers = new();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            if (request.RequestUri!.AbsolutePath.EndsWith("/sync/push"))
            {
                var push = (await request.Content!.ReadFromJsonAsync<SyncPushRequest>(JsonSerializerOptions.Web, ct))!;
                Pushes.Add(push);
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(PushAnswers.Dequeue()(push)) };
            }

            Pulls.Add((await request.Content!.ReadFromJsonAsync<SyncPullRequest>(JsonSerializerOptions.Web, ct))!);
            return PullAnswers.Dequeue();
        }
    }

    /// <summary>The device side: pending operations, a cursor and what was applied, in order.</summary>
    private class MemoryStore : ISyncLocalStore
    {
        public readonly List<SyncOperationDto> Pending = [];
        public readonly List<SyncOperationResultDto> Results = [];
        public readonly List<string> Applied = [];
        public readonly List<long> Cursors = [];
        public long Cursor;

        public Task<IReadOnlyList<SyncOperationDto>> GetPendingOperationsAsync(int max, CancellationToken ct)
            => Task.FromResult<IReadOnlyList<SyncOperationDto>>(Pending.Take(max).ToList());

        public Task ApplyPushResultAsync(SyncOperationResultDto result, CancellationToken ct)
        {
            Results.Add(result);
            Pending.RemoveAll(op => op.OperationId == result.OperationId);
            return Task.CompletedTask;
        }

        public Task<long> GetCursorAsync(CancellationToken ct) => Task.FromResult(Cursor);

        public Task SetCursorAsync(long sequence, CancellationToken ct)
        {
            Cursor = sequence;
            Cursors.Add(sequence);
            return Task.CompletedTask;
        }

        public Task ApplyUpsertAsync(SyncChangeItem item, CancellationToken ct) => Record("upsert", item);
        public Task ApplyTombstoneAsync(SyncChangeItem item, CancellationToken ct) => Record("tombstone", item);
        public Task ApplyRevocationAsync(SyncChangeItem item, CancellationToken ct) => Record("revoked", item);

        public Task ApplyPolicyUpdateAsync(int? policyVersion, CancellationToken ct)
        {
            Applied.Add($"policy {policyVersion}");
            return Task.CompletedTask;
        }

        private Task Record(string what, SyncChangeItem item)
        {
            Applied.Add($"{what} {item.ServerChangeSequence}");
            return Task.CompletedTask;
        }
    }

    private sealed class ResyncStore : MemoryStore, ISyncFullResyncStore
    {
        public bool Pending_;
        public IReadOnlyCollection<Guid>? ServerIds;

        public Task<bool> IsFullResyncPendingAsync(CancellationToken ct) => Task.FromResult(Pending_);

        public Task BeginFullResyncAsync(CancellationToken ct)
        {
            Pending_ = true;
            Cursor = 0;
            return Task.CompletedTask;
        }

        public Task<SyncReconciliation> CompleteFullResyncAsync(IReadOnlyCollection<Guid> serverEntityIds, CancellationToken ct)
        {
            ServerIds = serverEntityIds;
            Pending_ = false;
            return Task.FromResult(new SyncReconciliation(Removed: 2, Kept: serverEntityIds.Count));
        }
    }

    private static SyncOperationDto Op(string type = "Case", string? payload = "{}", Guid? group = null) => new()
    {
        OperationId = Guid.NewGuid(),
        EntityId = Guid.NewGuid(),
        EntityType = type,
        OperationType = SyncOperationType.Update,
        Payload = payload,
        AtomicGroupId = group,
    };

    private static SyncOperationResultDto Result(SyncOperationDto op, SyncOperationOutcome outcome, string? code = null, string? detail = null)
        => new() { OperationId = op.OperationId, Outcome = outcome, Code = code, Detail = detail };

    private static SyncChangeItem Item(SyncChangeKind kind, long sequence, Guid? entity = null)
        => new() { Kind = kind, ServerChangeSequence = sequence, EntityId = entity ?? Guid.NewGuid() };

    private static HttpResponseMessage Page(long next, bool more, params SyncChangeItem[] items)
        => new(HttpStatusCode.OK) { Content = JsonContent.Create(new SyncPullResponse { Items = items, NextSequence = next, HasMore = more, PolicyVersion = 4 }) };

    private static SyncEngine Engine(FakeServer server, ISyncLocalStore store)
        => new(new ServerApiClient(new HttpClient(server) { BaseAddress = new Uri(Profile.BaseUrl) }, new StaticAccessTokenProvider("token")), store, Profile);

    [Fact]
    public async Task A_cycle_pushes_pending_work_records_conflicts_and_pulls_every_page_in_sequence_order()
    {
        var server = new FakeServer();
        var store = new MemoryStore();
        var (accepted, clashing) = (Op(), Op());
        store.Pending.AddRange([accepted, clashing]);
        server.PushAnswers.Enqueue(push => new SyncPushResponse
        {
            Results = [Result(accepted, SyncOperationOutcome.Applied), Result(clashing, SyncOperationOutcome.Conflict, ProblemCodes.SyncConflict)],
        });
        server.PullAnswers.Enqueue(Page(2, true, Item(SyncChangeKind.Upsert, 2), Item(SyncChangeKind.Upsert, 1)));
        server.PullAnswers.Enqueue(Page(4, false, Item(SyncChangeKind.AccessRevoked, 4), Item(SyncChangeKind.Tombstone, 3), Item(SyncChangeKind.PolicyUpdate, 3)));

        var outcome = await Engine(server, store).SyncAsync();

        Assert.Equal(new SyncOutcome(Pushed: 2, Applied: 1, Conflicts: 1, Pulled: 5, Revocations: 1), outcome);
        Assert.Equal("srv-1", Assert.Single(server.Pushes).ServerInstanceId);
        Assert.Equal([SyncOperationOutcome.Applied, SyncOperationOutcome.Conflict], store.Results.Select(r => r.Outcome));
        Assert.Equal(["upsert 1", "upsert 2", "tombstone 3", "policy 4", "revoked 4"], store.Applied);
        // A first sync asks for the whole stream; the cursor is confirmed after each page.
        Assert.Equal([(0L, true), (2L, true)], server.Pulls.Select(p => (p.SinceSequence, p.FullResync)));
        Assert.Equal([2L, 4L], store.Cursors);
    }

    [Fact]
    public async Task Operations_of_one_atomic_group_are_never_split_across_push_batches()
    {
        var server = new FakeServer();
        var store = new MemoryStore();
        var group = Guid.NewGuid();
        store.Pending.AddRange(Enumerable.Range(0, 150).Select(_ => Op()));
        store.Pending.AddRange(Enumerable.Range(0, 80).Select(_ => Op(group: group)));
        for (var i = 0; i < 2; i++)
            server.PushAnswers.Enqueue(push => new SyncPushResponse { Results = [.. push.Operations.Select(op => Result(op, SyncOperationOutcome.Applied))] });
        server.PullAnswers.Enqueue(Page(0, false));

        var outcome = await Engine(server, store).SyncAsync();

        Assert.Equal([150, 80], server.Pushes.Select(p => p.Operations.Count));
        Assert.Equal(230, outcome.Applied);
        Assert.Empty(store.Pending);
    }

    [Fact]
    public async Task An_operation_refused_for_an_unknown_optional_field_is_resent_without_it_and_booked_under_its_own_id()
    {
        var server = new FakeServer();
        var store = new MemoryStore();
        var memo = Op("AudioMemo", """{"Title":"x","AppointmentId":"a"}""");
        store.Pending.Add(memo);
        server.PushAnswers.Enqueue(push => new SyncPushResponse
        {
            Results = [Result(push.Operations[0], SyncOperationOutcome.ValidationFailed, SyncValidationProblemCodes.PayloadFieldUnknown, "AppointmentId")],
        });
        server.PushAnswers.Enqueue(push => new SyncPushResponse { Results = [Result(push.Operations[0], SyncOperationOutcome.Applied)] });
        server.PullAnswers.Enqueue(Page(0, false));

        await Engine(server, store).SyncAsync();

        var resent = server.Pushes[1].Operations.Single();
        Assert.NotEqual(memo.OperationId, resent.OperationId);
        Assert.Equal("""{"Title":"x"}""", resent.Payload);
        var booked = Assert.Single(store.Results);
        Assert.Equal((memo.OperationId, SyncOperationOutcome.Applied), (booked.OperationId, booked.Outcome));
    }

    [Fact]
    public async Task When_the_server_demands_a_full_resync_the_stream_is_pulled_from_zero_and_the_store_reconciled()
    {
        var server = new FakeServer();
        var store = new ResyncStore { Cursor = 7 };
        var (kept, deleted) = (Guid.NewGuid(), Guid.NewGuid());
        server.PullAnswers.Enqueue(new HttpResponseMessage(HttpStatusCode.Conflict)
        {
            Content = JsonContent.Create(new { code = "sync.full_resync_required" }),
        });
        server.PullAnswers.Enqueue(Page(3, false,
            Item(SyncChangeKind.Upsert, 1, kept), Item(SyncChangeKind.Upsert, 2, deleted), Item(SyncChangeKind.Tombstone, 3, deleted)));

        var outcome = await Engine(server, store).SyncAsync();

        Assert.Equal([(7L, false), (0L, true)], server.Pulls.Select(p => (p.SinceSequence, p.FullResync)));
        Assert.Equal([kept], store.ServerIds);
        Assert.True(outcome.FullResync);
        Assert.Equal(2, outcome.Reconciled);
        Assert.Equal(3, store.Cursor);
    }
}
