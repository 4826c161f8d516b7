/*
 * Tests ContactDirectorySynchronizer without a database or network. A DispatchProxy stands in for
 * IDataStore and answers only the two directory repository properties, each backed by a
 * JSON-copying memory repository. An HttpMessageHandler answers GETs with card or substitution
 * lists. It answers PUTs of the own card either with a conflict or with the card at the next
 * revision.
 */
using System.Net;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Sharing;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Sync;

public class ContactDirectoryTests
{
    private static readonly Guid Me = Guid.NewGuid();

    /// <summary>A repository that hands out copies, as a database would.</summary>
    internal sealed class MemoryRepository<T> : IRepository<T> where T : EntityBase
    {
        /// <summary>
        /// Rows are kept as JSON, so every read deserializes a fresh object. Changes to a returned
        /// entity are not stored until UpsertAsync runs again.
        /// </summary>
        private readonly Dictionary<Guid, string> _rows = [];

        private static T Copy(string json) => JsonSerializer.Deserialize<T>(json)!;

        public Task<T?> GetAsync(Guid id, CancellationToken ct = default)
            => Task.FromResult(_rows.TryGetValue(id, out var json) ? Copy(json) : null);

        public Task<IReadOnlyList<T>> AllAsync(CancellationToken ct = default)
            => Task.FromResult<IReadOnlyList<T>>(_rows.Values.Select(Copy).ToList());

        public Task UpsertAsync(T entity, CancellationToken ct = default)
        {
            // UpdatedAt is stamped before serializing, and the row replaces any earlier one with
            // the same Id.
            entity.UpdatedAt = DateTimeOffset.UtcNow;
            _rows[entity.Id] = JsonSerializer.Serialize(entity);
            return Task.CompletedTask;
        }

        public Task DeleteAsync(Guid id, CancellationToken ct = default) => Task.FromResult(_rows.Remove(id));

        public Task<int> CountAsync(CancellationToken ct = default) => Task.FromResult(_rows.Count);
    }

    /// <summary>The data store with the two directory tables; nothing else is reached here.</summary>
    public class DirectoryStore : DispatchProxy
    {
        internal readonly MemoryRepository<StaffContactCard> Cards = new();
        internal readonly MemoryRepository<StaffSubstitution> Substitutions = new();

        /// <summary>
        /// Any other IDataStore member throws, naming the member, so a synchronizer reaching
        /// further into the store fails the test.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "get_StaffContactCards" => Cards,
            "get_StaffSubstitutions" => Substitutions,
            _ => throw new NotSupportedException(method.Name),
        };
    }

    /// <summary>The server's directory endpoints.</summary>
    private sealed class DirectoryServer : HttpMessageHandler
    {
        public List<StaffContactCardDto> Cards = [];
        public List<StaffSubstitutionDto> Substitutions = [];
        public readonly List<StaffContactCardWriteRequest> Saved = [];
        public bool Conflict;

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
        {
            var path = request.RequestUri!.AbsolutePath;
            if (request.Method == HttpMethod.Put)
            {
                // Every PUT is read as an own-card write and recorded in Saved before the conflict
                // check, so refused writes are also visible.
                var write = (await request.Content!.ReadFromJsonAsync<StaffContactCardWriteRequest>(JsonSerializerOptions.Web, ct))!;
                Saved.Add(write);
                if (Conflict)
                    return new HttpResponseMessage(HttpStatusCode.Conflict) { Content = JsonContent.Create(new { code = "contact_card_conflict" }) };
                // The accepted card gets ExpectedRevision plus one, so a draft at 3 returns at 4.
                // It replaces the earlier own card in what later GETs return.
                var own = Card(Me, "Ich", write.JobTitle, write.ExpectedRevision!.Value + 1);
                Cards = [.. Cards.Where(c => c.UserId != Me), own];
                return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(own) };
            }

            // All other requests are answered as reads. Paths ending in substitutions get that
            // list, and every other path gets the cards.
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = path.EndsWith("substitutions") ? JsonContent.Create(Substitutions) : JsonContent.Create(Cards),
            };
        }
    }

    private readonly DirectoryServer _server = new();
    private readonly IDataStore _store = DispatchProxy.Create<IDataStore, DirectoryStore>();
    private MemoryRepository<StaffContactCard> Cards => ((DirectoryStore)(object)_store).Cards;

    /// <summary>
    /// Each use builds a new client over the same handler, so server state persists across the
    /// calls within a test.
    /// </summary>
    private ServerApiClient Api => new(new HttpClient(_server) { BaseAddress = new Uri("http://server.test/") }, new StaticAccessTokenProvider("token"));

    private static StaffContactCardDto Card(Guid user, string name, string? jobTitle, long revision)
        => new() { UserId = user, DisplayName = name, JobTitle = jobTitle, Revision = revision };

    private async Task<StaffContactCard> Stored(Guid user)
        => (await Cards.AllAsync()).Single(c => c.ServerUserId == user);

    private async Task<StaffContactCard> OwnDraft(string jobTitle)
    {
        var own = new StaffContactCard { IsOwn = true, ServerUserId = Me, DisplayName = "Ich", JobTitle = jobTitle, Revision = 3 };
        await Cards.UpsertAsync(own);
        return own;
    }

    [Fact]
    public async Task The_directory_is_merged_per_colleague_and_departed_colleagues_and_substitutions_are_swept()
    {
        // known was synced before and gets new server data. joined exists only on the server.
        // departed exists only locally and must be removed. The stored substitution has no server
        // counterpart and must give way to the single delegation.
        var (known, joined, departed) = (Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        await Cards.UpsertAsync(new StaffContactCard { ServerUserId = known, DisplayName = "Alt", SyncedAt = DateTimeOffset.UtcNow });
        await Cards.UpsertAsync(new StaffContactCard { ServerUserId = departed, DisplayName = "Weg" });
        var substitutions = ((DirectoryStore)(object)_store).Substitutions;
        await substitutions.UpsertAsync(new StaffSubstitution { ServerId = Guid.NewGuid() });
        _server.Cards = [Card(known, "Neu", "Leitung", 5), Card(joined, "Hinzu", null, 1)];
        var delegation = new StaffSubstitutionDto
        {
            Id = Guid.NewGuid(), AbsentUserId = known, AbsentDisplayName = "Neu", SubstituteUserId = joined,
            SubstituteDisplayName = "Hinzu", ValidFromUtc = DateTimeOffset.UtcNow, ValidUntilUtc = DateTimeOffset.UtcNow.AddDays(7),
            Origin = "CaseDelegation",
        };
        _server.Substitutions = [delegation];

        await ContactDirectorySynchronizer.ApplyAsync(Api, _store, ownUserId: null);

        var updated = await Stored(known);
        // The known card must take its name, job title and server revision 5 from the server. The
        // Origin string must map to CaseDelegation.
        Assert.Equal(("Neu", "Leitung", 5L), (updated.DisplayName, updated.JobTitle, updated.ServerRevision));
        Assert.NotNull((await Stored(joined)).SyncedAt);
        Assert.DoesNotContain(await Cards.AllAsync(), c => c.ServerUserId == departed);
        var row = Assert.Single(await substitutions.AllAsync());
        Assert.Equal((delegation.Id, StaffSubstitutionOrigin.CaseDelegation), (row.ServerId, row.Origin));
    }

    [Fact]
    public async Task An_own_draft_goes_up_first_against_its_revision_and_comes_back_synced()
    {
        await OwnDraft("Beratung");

        await ContactDirectorySynchronizer.ApplyAsync(Api, _store, Me);

        // The upload must send the draft's revision 3. The card returned at 4 must set both the
        // local and the server revision, mark the card synced and keep it flagged as own.
        Assert.Equal(3, Assert.Single(_server.Saved).ExpectedRevision);
        var own = await Stored(Me);
        Assert.True(own.IsOwn);
        Assert.NotNull(own.SyncedAt);
        Assert.Equal((4L, 4L, "Beratung"), (own.Revision, own.ServerRevision, own.JobTitle));
    }

    [Fact]
    public async Task A_refused_own_draft_is_marked_as_conflict_and_keeps_its_text_until_the_user_decides()
    {
        await OwnDraft("Beratung");
        _server.Conflict = true;
        _server.Cards = [Card(Me, "Ich", "Leitung", 9)];
        var reported = new List<string>();

        // The reporter must be called once with ConflictContext. The card keeps its local job
        // title, records server revision 9, and stays unsynced with its conflict flag set.
        await ContactDirectorySynchronizer.ApplyAsync(Api, _store, Me, (_, context) => reported.Add(context));

        var own = await Stored(Me);
        Assert.Equal([ContactDirectorySynchronizer.ConflictContext], reported);
        Assert.True(own.HasSyncConflict);
        Assert.Null(own.SyncedAt);
        Assert.Equal(("Beratung", 9L), (own.JobTitle, own.ServerRevision));

        // Taking the server's card works only on the state the user decided on.
        Assert.Equal(ContactConflictResolution.ChangedMeanwhile,
            await ContactDirectorySynchronizer.KeepServerCardAsync(Api, _store, own.Id, "stale"));
        // A fingerprint of the stored conflicted card matches, so the server's card is taken over,
        // replacing the job title and clearing the conflict flag.
        Assert.Equal(ContactConflictResolution.Applied,
            await ContactDirectorySynchronizer.KeepServerCardAsync(Api, _store, own.Id, ContactCardFingerprint.Of(own)));
        own = await Stored(Me);
        Assert.Equal(("Leitung", false), (own.JobTitle, own.HasSyncConflict));
    }
}
