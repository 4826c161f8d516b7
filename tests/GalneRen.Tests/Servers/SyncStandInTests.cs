/*
 * Drives ServerApiClient against the fixture's organisation server as separate devices. Each
 * device signs in through the login form and the PKCE code flow, then registers with an in-memory
 * proof key. The devices then push and pull Case operations, transfer case ownership, upload crash
 * reports and blobs, and read the fixture's data room. Pulls always start at sequence 0, so each
 * one returns everything from the beginning of the log for that device.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;

namespace GalneRen.Tests.Servers;

/// <summary>The sync client against the organisation server stand-in, as two signed-in devices.</summary>
public class SyncStandInTests(StandIn server) : IClassFixture<StandIn>
{
    private const string Worker = "fachkraft@example.org";

    private sealed class MemoryKeyStorage : IDeviceProofKeyStorage
    {
        /// <summary>
        /// Each DeviceAsync call creates its own storage, so no two devices share a stored proof
        /// key.
        /// </summary>
        private string? _pem;
        public Task<string?> GetAsync(CancellationToken ct = default) => Task.FromResult(_pem);
        public Task SetAsync(string? value, CancellationToken ct = default) { _pem = value; return Task.CompletedTask; }
    }

    /// <summary>
    /// Signs in the way the desktop does (login form, PKCE authorize, code for tokens) and
    /// returns the access token, or null when the sign-in is refused.
    /// </summary>
    private async Task<string?> SignInAsync(string email, string password)
    {
        // Redirects are turned off so that authorize's Location header can be read. The cookie
        // container carries cookies set by the login into the authorize request.
        using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() })
            { BaseAddress = server.OrgUrl };
        using var login = await http.PostAsync("account/login", new FormUrlEncodedContent(
            new Dictionary<string, string> { ["email"] = email, ["password"] = password, ["ReturnUrl"] = "/" }));
        // For S256, the verifier is 32 random bytes in unpadded base64url, and the challenge is
        // the unpadded base64url SHA-256 of the verifier's ASCII bytes.
        var verifier = Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(verifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        using var authorize = await http.GetAsync("connect/authorize?client_id=galneren-app&response_type=code"
            + $"&redirect_uri=galneren%3A%2F%2Fcallback&code_challenge={challenge}&code_challenge_method=S256&state=s");
        var location = authorize.Headers.Location?.ToString() ?? "";
        // A refused sign-in returns null: any response that is not a redirect to the app callback
        // with a code.
        if (!location.StartsWith("galneren://callback", StringComparison.Ordinal) || !location.Contains("?code="))
        {
            return null;
        }

        // The code is the unescaped text between ?code= and the next ampersand. The token request
        // must repeat the redirect URI and present the verifier.
        var code = Uri.UnescapeDataString(location.Split("?code=")[1].Split('&')[0]);
        using var token = await http.PostAsync("connect/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["grant_type"] = "authorization_code", ["client_id"] = "galneren-app", ["code"] = code,
            ["redirect_uri"] = "galneren://callback", ["code_verifier"] = verifier,
        }));
        using var body = System.Text.Json.JsonDocument.Parse(await token.Content.ReadAsStringAsync());
        return body.RootElement.GetProperty("access_token").GetString();
    }

    /// <summary>A signed-in device with a registered, key-bound device id.</summary>
    private async Task<ServerApiClient> DeviceAsync()
    {
        var api = new ServerApiClient(new HttpClient { BaseAddress = server.OrgUrl },
            new StaticAccessTokenProvider(await SignInAsync(Worker, "galneren")), new DeviceProofSigner(new MemoryKeyStorage()));
        var device = await api.RegisterDeviceAsync("linux", "1.0", "test");
        // Registration must be approved at once. The returned id is set on the client so later
        // calls carry this device.
        Assert.Equal("Approved", device.Approval);
        api.DeviceId = device.DeviceId;
        return api;
    }

    private static SyncOperationDto Operation(Guid entity, SyncOperationType type, long? baseRevision, string payload) => new()
    {
        OperationId = Guid.NewGuid(),
        EntityId = entity,
        EntityType = "Case",
        OperationType = type,
        BaseRevision = baseRevision,
        Payload = payload,
        Visibility = VisibilityScope.Team,
        ClientModifiedAt = DateTimeOffset.UtcNow,
    };

    private static async Task<SyncOperationResultDto> PushAsync(ServerApiClient api, SyncOperationDto op)
        => Assert.Single((await api.PushAsync(new SyncPushRequest { ServerInstanceId = "org-stand-in", Operations = [op] })).Results);

    private static async Task<IReadOnlyList<SyncChangeItem>> PullAsync(ServerApiClient api)
        => (await api.PullAsync(new SyncPullRequest { ServerInstanceId = "org-stand-in", SinceSequence = 0 })).Items;

    [Fact]
    public async Task AWrongPasswordOrAForeignTokenIsRefused()
    {
        Assert.Null(await SignInAsync(Worker, "wrong"));

        // The server must refuse a client holding an arbitrary token and no proof signer on its
        // first call, with AuthenticationRequired.
        var forged = new ServerApiClient(new HttpClient { BaseAddress = server.OrgUrl }, new StaticAccessTokenProvider("forged"));
        var refused = await Assert.ThrowsAsync<SyncApiException>(() => forged.GetPolicyAsync());
        Assert.Equal(SyncErrorKind.AuthenticationRequired, refused.Kind);
    }

    [Fact]
    public async Task APushIsPulledByTheOtherDeviceAndAStaleEditConflicts()
    {
        var first = await DeviceAsync();
        var second = await DeviceAsync();
        var entity = Guid.NewGuid();

        var created = await PushAsync(first, Operation(entity, SyncOperationType.Create, null, """{"title":"A"}"""));
        Assert.Equal(SyncOperationOutcome.Applied, created.Outcome);
        // The second device must receive the created payload, while the first device's own pull
        // must not return it.
        var arrived = Assert.Single(await PullAsync(second), i => i.EntityId == entity);
        Assert.Equal("""{"title":"A"}""", arrived.Payload);
        Assert.DoesNotContain(await PullAsync(first), i => i.EntityId == entity);

        // The second device edits on the revision it pulled. The first device then pushes an
        // update based on the creation revision. The server answers with Conflict and returns the
        // current revision and payload. Resending the same operation conflicts again. Only an
        // update based on the revision the conflict returned applies, and it reaches the other
        // device.
        var edit = await PushAsync(second, Operation(entity, SyncOperationType.Update, arrived.Revision, """{"title":"B"}"""));
        var staleOp = Operation(entity, SyncOperationType.Update, created.Revision, """{"title":"C"}""");
        var stale = await PushAsync(first, staleOp);
        Assert.Equal(SyncOperationOutcome.Conflict, stale.Outcome);
        Assert.Equal(edit.Revision, stale.Revision);
        Assert.Equal("""{"title":"B"}""", stale.ServerPayload);
        Assert.Equal(SyncOperationOutcome.Conflict, (await PushAsync(first, staleOp)).Outcome);

        var resolved = await PushAsync(first, Operation(entity, SyncOperationType.Update, stale.Revision, """{"title":"C"}"""));
        Assert.Equal(SyncOperationOutcome.Applied, resolved.Outcome);
        Assert.Equal("""{"title":"C"}""", (await PullAsync(second)).Last(i => i.EntityId == entity).Payload);
    }

    [Fact]
    public async Task OnlyTheOwnerTransfersACase()
    {
        var owner = await DeviceAsync();
        var caseId = Guid.NewGuid();
        await PushAsync(owner, Operation(caseId, SyncOperationType.Create, null, "{}"));
        var colleague = Assert.Single(await owner.GetColleaguesAsync());

        // After a transfer with keepAccess, the colleague owns the case and the former owner stays
        // as a non-owner. A second transfer by the former owner must therefore fail with 403
        // Forbidden.
        await owner.TransferCaseAsync(caseId, colleague.UserId, keepAccess: true);

        var participants = await owner.GetCaseParticipantsAsync(caseId);
        Assert.True(Assert.Single(participants, p => p.UserId == colleague.UserId).IsOwner);
        Assert.Contains(participants, p => !p.IsOwner);
        var refused = await Assert.ThrowsAsync<SyncApiException>(() => owner.TransferCaseAsync(caseId, colleague.UserId, false));
        Assert.Equal(403, refused.StatusCode);
        Assert.Equal(SyncErrorKind.Forbidden, refused.Kind);
    }

    [Fact]
    public async Task ACrashReportLeavesTheQueueOnlyOnceTheServerHasIt()
    {
        var queue = Directory.CreateDirectory(Path.Combine(server.Folder, "crashes")).FullName;
        await File.WriteAllTextAsync(Path.Combine(queue, "1.log"), "System.InvalidOperationException: broken");
        var device = new CrashDeviceInfo("1.0", "linux", "Debian 12", "test");

        // An upload with an arbitrary token is refused, and the report must stay queued. Only the
        // registered device's upload empties the folder.
        await CrashReportUploader.UploadPendingAsync(
            new ServerApiClient(new HttpClient { BaseAddress = server.OrgUrl }, new StaticAccessTokenProvider("forged")), device, queue);
        Assert.Single(Directory.GetFiles(queue));

        await CrashReportUploader.UploadPendingAsync(await DeviceAsync(), device, queue);
        Assert.Empty(Directory.GetFiles(queue));
    }

    [Fact]
    public async Task AnUploadedFileAndTheDataRoomAreServed()
    {
        var first = await DeviceAsync();
        var second = await DeviceAsync();
        var content = RandomNumberGenerator.GetBytes(5000);

        // A blob uploaded by one device must download byte for byte on another, and an unknown id
        // must report as absent.
        var blob = await first.UploadBlobAsync(content, "application/pdf", "Bericht.pdf", null, null);
        Assert.Equal(content, await second.DownloadBlobAsync(blob));
        Assert.False(await second.BlobExistsAsync(Guid.NewGuid()));

        // The fixture's data room has one source, and its root holds the Formulare folder and a
        // single text file.
        var source = Assert.Single(await second.GetDataRoomSourcesAsync());
        var entries = await second.GetDataRoomEntriesAsync(source.Id, "");
        Assert.Contains(entries, e => e.IsFolder && e.Path == "Formulare");
        var file = Assert.Single(entries, e => !e.IsFolder);
        using var copy = new MemoryStream();
        await second.DownloadDataRoomFileAsync(source.Id, file.Path, copy);
        Assert.Equal("Leitfaden", Encoding.UTF8.GetString(copy.ToArray()));
    }
}
