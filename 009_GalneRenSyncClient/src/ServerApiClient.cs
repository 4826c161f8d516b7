/*
 * Wraps the sync server's HTTP API in typed calls. Nearly every method builds its request with
 * BuildAsync, which adds the bearer token and, once DeviceId is set, the device id and proof
 * headers. It sends through SendAsync, which turns only transport failures into SyncApiException.
 * It then calls EnsureSuccessAsync, which turns any non-2xx answer into a SyncApiException whose
 * kind comes from the status and the body's problem code. JSON bodies go both ways through one
 * shared web-default serializer setting, and the DataRoom methods of this partial class reuse the
 * same BuildAsync and EnsureSuccessAsync. Device registration and key binding run a
 * challenge-and-signature exchange through the optional signer, and blob upload runs an init,
 * chunk and complete session.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text.Json;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

public sealed partial class ServerApiClient : IServerApiClient, IDataRoomClient
{
    /// <summary>
    /// Web defaults mean camelCase property names and case-insensitive matching on reads, so DTO
    /// properties such as ChallengeId travel as "challengeId". Every body written and every
    /// response read in this class uses this instance.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Every path passed to it is relative, such as "api/v1/policy", so this client needs a
    /// BaseAddress for SendAsync to resolve the request URI.
    /// </summary>
    private readonly HttpClient _http;
    /// <summary>
    /// Asked for a token on every BuildAsync call, so each request carries whatever token the
    /// provider holds at that moment.
    /// </summary>
    private readonly IAccessTokenProvider _tokens;
    /// <summary>
    /// Optional. When it is null, requests carry no X-Device-Proof header, registration sends no
    /// public key, and BindDeviceKeyAsync returns false without any network call.
    /// </summary>
    private readonly IDeviceProofSigner? _proofSigner;

    /// <summary>
    /// The arguments are stored as given; nothing here checks them for null or calls the server.
    /// </summary>
    public ServerApiClient(HttpClient http, IAccessTokenProvider tokens, IDeviceProofSigner? proofSigner = null)
    {
        _http = http;
        _tokens = tokens;
        _proofSigner = proofSigner;
    }

    /// <summary>
    /// Read each time BuildAsync builds a request, so setting it changes the headers of every
    /// request built afterwards, while a request already built keeps its old headers.
    /// </summary>
    public Guid? DeviceId { get; set; }

    /// <summary>
    /// The only call that skips BuildAsync, so it needs no access token and carries no device
    /// headers; it can run before sign-in.
    /// </summary>
    public async Task<ServerInfoResponse> GetServerInfoAsync(CancellationToken ct = default)
        => await GetAnonymousAsync<ServerInfoResponse>("api/v1/server-info", ct);

    /// <summary>
    /// Push and pull both POST their request as JSON and go through the full EnsureSuccessAsync
    /// mapping, so a 409 without a problem code surfaces here as WrongServer.
    /// </summary>
    public Task<SyncPushResponse> PushAsync(SyncPushRequest request, CancellationToken ct = default)
        => PostAsync<SyncPushRequest, SyncPushResponse>("api/v1/sync/push", request, ct);

    public Task<SyncPullResponse> PullAsync(SyncPullRequest request, CancellationToken ct = default)
        => PostAsync<SyncPullRequest, SyncPullResponse>("api/v1/sync/pull", request, ct);

    public Task<PolicyDto> GetPolicyAsync(CancellationToken ct = default)
        => GetAuthorizedAsync<PolicyDto>("api/v1/policy", ct);

    public Task<MeResponse> GetMeAsync(CancellationToken ct = default)
        => GetAuthorizedAsync<MeResponse>("api/v1/me", ct);

    /// <summary>
    /// Posts an empty JSON object "{}" as the body; the nullable result lets a literal JSON null
    /// answer come back as null instead of an assertion.
    /// </summary>
    public Task<LicensingAssertionDto?> GetLicensingAssertionAsync(CancellationToken ct = default)
        => PostAsync<object, LicensingAssertionDto?>("api/v1/licensing/assertion", new { }, ct);

    public Task<LicensingStatusResponse> GetLicensingStatusAsync(CancellationToken ct = default)
        => GetAuthorizedAsync<LicensingStatusResponse>("api/v1/licensing/status", ct);

    public Task<ProLinkRequestResponse> RequestProLinkAsync(CancellationToken ct = default)
        => PostAsync<object, ProLinkRequestResponse>("api/v1/licensing/pro-link-request", new { }, ct);

    public Task<OfflineGrantResponse?> IssueOfflineGrantAsync(CancellationToken ct = default)
        => PostAsync<object, OfflineGrantResponse?>("api/v1/account/offline-grant", new { }, ct);

    /// <summary>
    /// GetAuthorizedListAsync turns a JSON null body into an empty list, so callers never receive
    /// null from list methods.
    /// </summary>
    public Task<IReadOnlyList<OfflineGrantKeyInfo>> GetOfflineGrantKeysAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<OfflineGrantKeyInfo>("api/v1/account/offline-grant-keys", ct);

    public Task<OfflineGrantKeysetResponse> GetOfflineGrantKeysetAsync(CancellationToken ct = default)
        => GetAuthorizedAsync<OfflineGrantKeysetResponse>("api/v1/account/offline-grant-keyset", ct);

    /// <summary>
    /// The key fields are filled only when a signer exists and the server hands out a challenge.
    /// Otherwise all three stay null and the device registers without key proof, so the same call
    /// works against servers with and without the challenge endpoint.
    /// </summary>
    public async Task<DeviceStatusResponse> RegisterDeviceAsync(
        string platform,
        string appVersion,
        string? deviceName = null,
        Guid? licensingDeviceId = null,
        CancellationToken ct = default)
    {
        string? publicKeyPem = null;
        Guid? challengeId = null;
        string? challengeSignature = null;
        if (_proofSigner is not null)
        {
            // This challenge request goes through BuildAsync too, so it also needs an access token
            // and gets device headers if DeviceId is already set.
            var challenge = await RequestEnrollmentChallengeAsync(ct);
            // Null here means the server answered 404 or 405 for the challenge endpoint, or sent a
            // JSON null body; registration then proceeds keyless.
            if (challenge is not null)
            {
                publicKeyPem = await _proofSigner.GetPublicKeyPemAsync(ct);
                challengeId = challenge.ChallengeId;
                // The signature covers the server's nonce, and the challenge id sent alongside it
                // lets the server match the signature to the nonce it issued.
                challengeSignature = await _proofSigner.SignChallengeAsync(challenge.Nonce, ct);
            }
        }

        var request = new RegisterDeviceRequest
        {
            Platform = platform,
            AppVersion = appVersion,
            DeviceName = deviceName,
            LicensingDeviceId = licensingDeviceId,
            PublicKeyPem = publicKeyPem,
            EnrollmentChallengeId = challengeId,
            EnrollmentChallengeSignature = challengeSignature
        };

        return await PostAsync<RegisterDeviceRequest, DeviceStatusResponse>("api/v1/devices/register", request, ct);
    }

    /// <summary>
    /// Returns null for 404 and 405 so that a missing endpoint counts as "no challenge offered".
    /// The status check must run before EnsureSuccessAsync, which would otherwise throw a NotFound
    /// SyncApiException. Every other failure status still throws.
    /// </summary>
    private async Task<DeviceBindChallengeResponse?> RequestEnrollmentChallengeAsync(CancellationToken ct)
    {
        using var message = await BuildAsync(HttpMethod.Post, "api/v1/devices/register/challenge", ct);
        using var response = await SendAsync(message, ct);
        if (response.StatusCode is HttpStatusCode.NotFound or HttpStatusCode.MethodNotAllowed)
        {
            return null;
        }

        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<DeviceBindChallengeResponse>(Json, ct);
    }

    /// <summary>
    /// Two round trips: fetch a challenge for this device, then post the public key with a
    /// signature over its nonce. Returns false without a signer, on a JSON null challenge, or on
    /// 400, 403 or 409 at either step. Returns true only when the bind post succeeds, and any other
    /// failure status throws.
    /// </summary>
    public async Task<bool> BindDeviceKeyAsync(Guid deviceId, CancellationToken ct = default)
    {
        if (_proofSigner is null)
        {
            return false;
        }

        using var challengeMessage = await BuildAsync(HttpMethod.Post, $"api/v1/devices/{deviceId}/bind-key/challenge", ct);
        using var challengeResponse = await SendAsync(challengeMessage, ct);
        // These three statuses are checked before EnsureSuccessAsync, so a refusal becomes a false
        // result instead of an exception. A 403 here therefore never reaches ClassifyForbidden.
        if (challengeResponse.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Forbidden
            or HttpStatusCode.Conflict)
        {
            return false;
        }

        await EnsureSuccessAsync(challengeResponse, ct);
        var challenge = await challengeResponse.Content.ReadFromJsonAsync<DeviceBindChallengeResponse>(Json, ct);
        if (challenge is null)
        {
            return false;
        }

        // The public key and the signature are fetched from the signer only after a usable
        // challenge arrived, so a refused challenge costs no signing work.
        var publicKeyPem = await _proofSigner.GetPublicKeyPemAsync(ct);
        var signature = await _proofSigner.SignChallengeAsync(challenge.Nonce, ct);

        using var message = await BuildAsync(HttpMethod.Post, $"api/v1/devices/{deviceId}/bind-key", ct);
        message.Content = JsonContent.Create(new BindDeviceKeyRequest
        {
            PublicKeyPem = publicKeyPem,
            ChallengeId = challenge.ChallengeId,
            ChallengeSignature = signature
        }, options: Json);
        using var response = await SendAsync(message, ct);
        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Forbidden
            or HttpStatusCode.Conflict)
        {
            return false;
        }

        await EnsureSuccessAsync(response, ct);
        return true;
    }

    public async Task LinkLicensingDeviceAsync(Guid deviceId, Guid licensingDeviceId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, $"api/v1/devices/{deviceId}/link-licensing", ct);
        message.Content = JsonContent.Create(new LinkLicensingDeviceRequest
        {
            LicensingDeviceId = licensingDeviceId
        }, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// A 404 means the server does not know this device and yields null; other failure statuses
    /// throw through EnsureSuccessAsync.
    /// </summary>
    public async Task<DeviceStatusResponse?> GetDeviceStatusAsync(Guid deviceId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Get, $"api/v1/devices/{deviceId}/status", ct);
        using var response = await SendAsync(message, ct);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }

        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<DeviceStatusResponse>(Json, ct);
    }

    public Task<IReadOnlyList<ColleagueDto>> GetColleaguesAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<ColleagueDto>("api/v1/colleagues", ct);

    public Task<IReadOnlyList<CaseParticipantDto>> GetCaseParticipantsAsync(Guid caseId, CancellationToken ct = default)
        => GetAuthorizedListAsync<CaseParticipantDto>($"api/v1/cases/{caseId}/participants", ct);

    public Task<IReadOnlyList<ManagedSettingDto>> GetManagedSettingsAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<ManagedSettingDto>("api/v1/managed-settings", ct);

    public Task<IReadOnlyList<OrgTemplateDto>> GetOrgTemplatesAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<OrgTemplateDto>("api/v1/org-templates", ct);

    public Task<IReadOnlyList<StaffContactCardDto>> GetContactCardsAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<StaffContactCardDto>("api/v1/directory/contact-cards", ct);

    /// <summary>
    /// Uses PUT on the caller's own card path, so repeating the call writes the same card again,
    /// and the stored card comes back from the response body.
    /// </summary>
    public async Task<StaffContactCardDto> SaveOwnContactCardAsync(
        StaffContactCardWriteRequest request, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Put, "api/v1/directory/contact-cards/me", ct);
        message.Content = JsonContent.Create(request, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<StaffContactCardDto>(Json, ct);
    }

    public Task<IReadOnlyList<StaffSubstitutionDto>> GetStaffSubstitutionsAsync(CancellationToken ct = default)
        => GetAuthorizedListAsync<StaffSubstitutionDto>("api/v1/directory/substitutions", ct);

    public Task<InvoiceIssuerResponse> GetInvoiceIssuerAsync(CancellationToken ct = default)
        => GetAuthorizedAsync<InvoiceIssuerResponse>("api/v1/invoice-issuer", ct);

    /// <summary>
    /// Reads the whole template into one byte array in memory, unlike DownloadDataRoomFileAsync,
    /// which streams in 81,920-byte reads.
    /// </summary>
    public async Task<byte[]> DownloadTemplateContentAsync(Guid id, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Get, $"api/v1/org-templates/{id}/content", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadAsByteArrayAsync(ct);
    }

    public async Task ReportActivityTypeAliasesAsync(
        ActivityTypeAliasReport report, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, "api/v1/org-templates/activity-type-aliases", ct);
        message.Content = JsonContent.Create(report, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    public Task<TextSnippetDto> SaveTextSnippetAsync(TextSnippetWriteRequest request, CancellationToken ct = default)
        => PostAsync<TextSnippetWriteRequest, TextSnippetDto>("api/v1/text-snippets", request, ct);

    public async Task DeleteTextSnippetAsync(Guid id, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Delete, $"api/v1/text-snippets/{id}", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Enroll posts an empty JSON object, while MfaDisableAsync below posts a request with no body
    /// at all.
    /// </summary>
    public Task<MfaEnrollResponse> MfaEnrollAsync(CancellationToken ct = default)
        => PostAsync<object, MfaEnrollResponse>("api/v1/account/mfa/enroll", new { }, ct);

    public Task<MfaEnableResponse> MfaEnableAsync(string code, CancellationToken ct = default)
        => PostAsync<MfaEnableRequest, MfaEnableResponse>("api/v1/account/mfa/enable", new MfaEnableRequest { Code = code }, ct);

    /// <summary>
    /// Success is judged only by the status code; any response body is ignored.
    /// </summary>
    public async Task MfaDisableAsync(CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, "api/v1/account/mfa/disable", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    public async Task UploadCrashReportAsync(CrashReportRequest report, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, "api/v1/diagnostics/crash-report", ct);
        message.Content = JsonContent.Create(report, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    public Task<ActivityReportExportUploadResponse?> ArchiveActivityReportExportAsync(
        ActivityReportExportUploadRequest request,
        CancellationToken ct = default)
        => PostAsync<ActivityReportExportUploadRequest, ActivityReportExportUploadResponse?>(
            "api/v1/activity-report-exports", request, ct);

    /// <summary>
    /// Runs an upload session in three phases: init announces size and metadata and returns a
    /// session id and chunk size, PUT sends byte ranges at explicit offsets, and complete turns the
    /// session into a blob id. The whole content is already in memory, so resending from a
    /// server-chosen offset needs no rereading.
    /// </summary>
    public async Task<Guid> UploadBlobAsync(
        byte[] content,
        string contentType,
        string fileName,
        Guid? caseId,
        string? contentHash,
        VisibilityScope visibility = VisibilityScope.Organization,
        CancellationToken ct = default)
    {
        // The init body is an anonymous object, so its property names come from this initializer
        // through the camelCase policy. TotalSize is sent as a long.
        using var initMessage = await BuildAsync(HttpMethod.Post, "api/v1/files/upload/init", ct);
        initMessage.Content = JsonContent.Create(new
        {
            CaseId = caseId,
            ContentType = contentType,
            FileName = fileName,
            TotalSize = (long)content.Length,
            ContentHash = (string?)null,
            Visibility = visibility
        }, options: Json);
        using var initResponse = await SendAsync(initMessage, ct);
        await EnsureSuccessAsync(initResponse, ct);
        using var initDoc = await JsonDocument.ParseAsync(
            await initResponse.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
        // "sessionId" must be present; GetProperty throws KeyNotFoundException if the server
        // leaves it out.
        var sessionId = initDoc.RootElement.GetProperty("sessionId").GetGuid();
        // When the server names no chunk size, 4194304 bytes (4 × 1024 × 1024) is used.
        var chunkSize = initDoc.RootElement.TryGetProperty("chunkSize", out var cs) ? cs.GetInt32() : 4194304;

        var offset = 0;
        var resumes = 0;
        // An empty content array skips the loop entirely, so init is followed directly by complete
        // with no chunk sent.
        while (offset < content.Length)
        {
            // Example: 10,000,000 bytes with 4,194,304-byte chunks gives PUTs at offsets 0,
            // 4,194,304 and 8,388,608, the last one 1,611,392 bytes long.
            var length = Math.Min(chunkSize, content.Length - offset);
            // The offset travels in the query string and is part of the path that BuildAsync signs
            // into the device proof.
            using var chunkMessage = await BuildAsync(HttpMethod.Put, $"api/v1/files/upload/{sessionId}?offset={offset}", ct);
            // ByteArrayContent sends that slice of the existing array without copying the whole
            // content first.
            chunkMessage.Content = new ByteArrayContent(content, offset, length);
            using var chunkResponse = await SendAsync(chunkMessage, ct);
            await EnsureSuccessAsync(chunkResponse, ct);
            // The default next offset assumes the server took the whole chunk; a resume answer
            // below may override it.
            var next = offset + length;
            using (var progress = await JsonDocument.ParseAsync(
                       await chunkResponse.Content.ReadAsStreamAsync(ct), cancellationToken: ct))
            {
                var root = progress.RootElement;
                // The server may not have persisted more than was received.
                var received = root.TryGetProperty("receivedLength", out var rl) && rl.TryGetInt64(out var value)
                    ? value : next;
                // With resumeRequired true, the loop restarts at the server's received count.
                // Example: after the second chunk the server reports receivedLength 4,194,304, so
                // next becomes 4,194,304 and that chunk is sent again.
                if (root.TryGetProperty("resumeRequired", out var rr) && rr.ValueKind == JsonValueKind.True)
                {
                    // The resume counter is never reset, so at most three resumes are allowed over
                    // the whole upload, not per chunk. A fourth resume, or a received value
                    // outside 0 to content.Length, throws a Server-kind exception with code
                    // "upload_resume_failed" and status 409.
                    if (++resumes > 3 || received < 0 || received > content.Length)
                    {
                        throw new SyncApiException(
                            SyncErrorKind.Server, "Upload session could not be resumed.",
                            "upload_resume_failed", (int)HttpStatusCode.Conflict);
                    }
                    // The range check above bounds received by content.Length, an int, so this
                    // narrowing cast cannot overflow.
                    next = (int)received;
                }
            }

            offset = next;
        }

        // Complete is posted with no body; "blobId" must be in the answer, or GetProperty throws.
        using var completeMessage = await BuildAsync(HttpMethod.Post, $"api/v1/files/upload/{sessionId}/complete", ct);
        using var completeResponse = await SendAsync(completeMessage, ct);
        await EnsureSuccessAsync(completeResponse, ct);
        using var completeDoc = await JsonDocument.ParseAsync(
            await completeResponse.Content.ReadAsStreamAsync(ct), cancellationToken: ct);
        return completeDoc.RootElement.GetProperty("blobId").GetGuid();
    }

    public async Task<byte[]> DownloadBlobAsync(Guid blobId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Get, $"api/v1/files/{blobId}", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadAsByteArrayAsync(ct);
    }

    /// <summary>
    /// Sends a HEAD request, so no body is transferred. A 404 means the blob is absent; any other
    /// failure status throws instead of returning false.
    /// </summary>
    public async Task<bool> BlobExistsAsync(Guid blobId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Head, $"api/v1/files/{blobId}", ct);
        using var response = await SendAsync(message, ct);
        if (response.StatusCode == HttpStatusCode.NotFound)
        {
            return false;
        }
        await EnsureSuccessAsync(response, ct);
        return true;
    }

    public async Task ShareCaseAsync(Guid caseId, Guid userId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, $"api/v1/cases/{caseId}/share", ct);
        message.Content = JsonContent.Create(new GalneRen.Server.Contracts.ShareCaseRequest { UserId = userId }, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// keepAccess goes to the server with the new owner and decides whether the caller keeps access
    /// after handing the case over.
    /// </summary>
    public async Task TransferCaseAsync(Guid caseId, Guid userId, bool keepAccess, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Post, $"api/v1/cases/{caseId}/transfer", ct);
        message.Content = JsonContent.Create(new TransferCaseRequest
        {
            UserId = userId,
            KeepAccess = keepAccess
        }, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Unsharing addresses the grant by case and user in the path, so this DELETE carries no body.
    /// </summary>
    public async Task UnshareCaseAsync(Guid caseId, Guid userId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Delete, $"api/v1/cases/{caseId}/share/{userId}", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    public Task<IReadOnlyList<CaseDelegationDto>> GetCaseDelegationsAsync(Guid caseId, CancellationToken ct = default)
        => GetAuthorizedListAsync<CaseDelegationDto>($"api/v1/cases/{caseId}/delegations", ct);

    public Task<CaseDelegationDto> CreateCaseDelegationAsync(
        Guid caseId, CreateCaseDelegationRequest request, CancellationToken ct = default)
        => PostAsync<CreateCaseDelegationRequest, CaseDelegationDto>($"api/v1/cases/{caseId}/delegations", request, ct);

    public async Task RevokeCaseDelegationAsync(Guid caseId, Guid delegationId, CancellationToken ct = default)
    {
        using var message = await BuildAsync(HttpMethod.Delete, $"api/v1/cases/{caseId}/delegations/{delegationId}", ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
    }

    /// <summary>
    /// Builds a bare request without BuildAsync, so it has no Authorization, device id or proof
    /// header and never consults the token provider.
    /// </summary>
    private async Task<T> GetAnonymousAsync<T>(string path, CancellationToken ct)
    {
        using var message = new HttpRequestMessage(HttpMethod.Get, path);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<T>(Json, ct);
    }

    private async Task<T> GetAuthorizedAsync<T>(string path, CancellationToken ct)
    {
        using var message = await BuildAsync(HttpMethod.Get, path, ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<T>(Json, ct);
    }

    /// <summary>
    /// The "?? []" turns a JSON null body into an empty list.
    /// </summary>
    private async Task<IReadOnlyList<T>> GetAuthorizedListAsync<T>(string path, CancellationToken ct)
    {
        using var message = await BuildAsync(HttpMethod.Get, path, ct);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<List<T>>(Json, ct) ?? [];
    }

    /// <summary>
    /// The body is serialized with the shared options, so the "new { }" arguments used above go out
    /// as "{}".
    /// </summary>
    private async Task<TResponse> PostAsync<TRequest, TResponse>(string path, TRequest body, CancellationToken ct)
    {
        using var message = await BuildAsync(HttpMethod.Post, path, ct);
        message.Content = JsonContent.Create(body, options: Json);
        using var response = await SendAsync(message, ct);
        await EnsureSuccessAsync(response, ct);
        return await response.Content.ReadFromJsonAsync<TResponse>(Json, ct);
    }

    /// <summary>
    /// Throws AuthenticationRequired before any network I/O when the provider returns null. Callers
    /// that still hold a response must therefore build the next message before relying on a token
    /// being there.
    /// </summary>
    private async Task<HttpRequestMessage> BuildAsync(HttpMethod method, string path, CancellationToken ct)
    {
        var message = new HttpRequestMessage(method, path);
        var token = await _tokens.GetAccessTokenAsync(ct);
        if (token is null)
        {
            throw new SyncApiException(SyncErrorKind.AuthenticationRequired, "No access token available.");
        }
        // The token is sent in the standard Bearer scheme, replacing any Authorization header the
        // message held.
        message.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        if (DeviceId is { } deviceId)
        {
            // The device id is written in Guid's default hyphenated form.
            message.Headers.Add("X-Device-Id", deviceId.ToString());
            if (_proofSigner is not null)
            {
                // The proof covers the device id, the method name such as "GET", the relative path
                // string including any query (the upload offset or DataRoom path), and the current
                // UTC time taken when the message is built.
                var proof = await _proofSigner.CreateProofAsync(
                    deviceId, method.Method, path, DateTimeOffset.UtcNow, ct);
                message.Headers.Add("X-Device-Proof", proof);
            }
        }

        return message;
    }

    /// <summary>
    /// Only HttpRequestException is turned into a Network SyncApiException; cancellation and
    /// HttpClient timeouts propagate as OperationCanceledException. Failure statuses come back as
    /// normal responses, which lets callers test for 404 or 409 before EnsureSuccessAsync.
    /// </summary>
    private async Task<HttpResponseMessage> SendAsync(HttpRequestMessage message, CancellationToken ct)
    {
        try
        {
            return await _http.SendAsync(message, ct);
        }
        catch (HttpRequestException ex)
        {
            throw new SyncApiException(SyncErrorKind.Network, ex.Message);
        }
    }

    /// <summary>
    /// Any 2xx status returns at once. Otherwise the problem body is read once and the status picks
    /// the error kind, so callers see a SyncApiException for every non-success answer.
    /// </summary>
    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken ct)
    {
        if (response.IsSuccessStatusCode)
        {
            return;
        }

        var (code, title, detail) = await ReadProblemAsync(response, ct);
        int status = (int)response.StatusCode;
        // For 403, ClassifyForbidden checks exact license codes first, then device codes, then the
        // "access." and "auth." prefixes, then the two policy codes. Example: 403 with code
        // "license.no_seat" and detail "Seat limit reached" gives SeatUnavailable with the message
        // "Seat limit reached (license.no_seat)". A 409 without a code becomes WrongServer, and
        // 507 and 426 ignore the body text.
        SyncApiException ex = response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => new SyncApiException(
                SyncErrorKind.AuthenticationRequired, Compose("Reauthentication required.", code, detail, title),
                code, status),
            HttpStatusCode.Forbidden => new SyncApiException(
                ClassifyForbidden(code),
                Compose(DescribeForbidden(ClassifyForbidden(code)), code, detail, title), code, status),
            HttpStatusCode.NotFound => new SyncApiException(
                SyncErrorKind.NotFound, Compose("Not found.", code, detail, title), code, status),
            HttpStatusCode.InsufficientStorage => new SyncApiException(
                SyncErrorKind.StorageFull, "Storage full.", code, status),
            HttpStatusCode.Conflict when IsWrongServer(code) => new SyncApiException(
                SyncErrorKind.WrongServer, Compose("Server instance mismatch.", code, detail, title), code, status),
            HttpStatusCode.Conflict => new SyncApiException(
                SyncErrorKind.Server, Compose("Request conflicts with server state.", code, detail, title),
                code, status),
            HttpStatusCode.RequestEntityTooLarge => new SyncApiException(
                SyncErrorKind.Server, Compose("File too large.", code, detail, title),
                code ?? "payload_too_large", status),
            HttpStatusCode.UnprocessableEntity => new SyncApiException(
                SyncErrorKind.Server, Compose("Request rejected.", code, detail, title),
                code ?? "rejected", status),
            HttpStatusCode.Gone => new SyncApiException(
                SyncErrorKind.Server, Compose("Upload session expired.", code, detail, title),
                code ?? "expired", status),
            HttpStatusCode.UpgradeRequired => new SyncApiException(
                SyncErrorKind.ClientVersionUnsupported, "Client version unsupported.", code, status),
            _ => new SyncApiException(
                SyncErrorKind.Server, Compose($"Server returned {status}.", code, detail, title), code, status)
        };

        // ReadRetryAfter only yields a value for 429 and 503, and both fall to the default Server
        // branch above.
        ex.RetryAfter = ReadRetryAfter(response, DateTimeOffset.UtcNow);
        throw ex;
    }

    /// <summary>
    /// A null code counts as a mismatch, so any 409 whose body gives no readable code is reported
    /// as WrongServer.
    /// </summary>
    private static bool IsWrongServer(string? code) =>
        code is null || string.Equals(code, "sync.wrong_server", StringComparison.Ordinal);

    /// <summary>
    /// Maps a Forbidden answer by its stable problem code, so the client can say
    /// what is actually wrong instead of collapsing every refusal to one
    /// sentence.
    /// </summary>
    private static SyncErrorKind ClassifyForbidden(string? code) => code switch
    {
        "license.no_seat" => SyncErrorKind.SeatUnavailable,
        "license.unavailable" => SyncErrorKind.LicenseUnavailable,
        _ when code is not null && DeviceProblemCodes.IsDeviceCode(code) => SyncErrorKind.DeviceNotAuthorized,
        _ when code is not null && code.StartsWith("access.", StringComparison.Ordinal) => SyncErrorKind.AccessDenied,
        _ when code is not null && code.StartsWith("auth.", StringComparison.Ordinal) => SyncErrorKind.AuthenticationRequired,
        _ when code is "policy.mfa_required" or "policy.password_change_required"
            => SyncErrorKind.AuthenticationRequired,
        _ => SyncErrorKind.Forbidden
    };

    /// <summary>
    /// ClassifyForbidden maps a null code to Forbidden, and Compose prefers detail and title
    /// whenever a code exists. The specific sentences here therefore appear only when a code is
    /// present but the body has neither detail nor title.
    /// </summary>
    private static string DescribeForbidden(SyncErrorKind kind) => kind switch
    {
        SyncErrorKind.DeviceNotAuthorized => "Device not authorized.",
        SyncErrorKind.SeatUnavailable => "No license seat assigned.",
        SyncErrorKind.LicenseUnavailable => "License service temporarily unavailable.",
        SyncErrorKind.AccessDenied => "Access denied.",
        SyncErrorKind.AuthenticationRequired => "Reauthentication required.",
        _ => "Forbidden."
    };

    /// <summary>
    /// An empty or whitespace body, one over 8192 characters, a non-object JSON root, or any
    /// exception while reading or parsing, including cancellation, all yield three nulls. The
    /// status mapping then still runs. "code" falls back to "error" when it is absent or not a
    /// string.
    /// </summary>
    private static async Task<(string? Code, string? Title, string? Detail)> ReadProblemAsync(
        HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            var body = await response.Content.ReadAsStringAsync(ct);
            if (string.IsNullOrWhiteSpace(body) || body.Length > 8192)
            {
                return (null, null, null);
            }

            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                return (null, null, null);
            }

            return (ReadStringProperty(doc, "code") ?? ReadStringProperty(doc, "error"),
                ReadStringProperty(doc, "title"),
                ReadStringProperty(doc, "detail"));
        }
        catch
        {
            return default;
        }
    }

    /// <summary>Reads Retry-After, honoring both the delta and the HTTP-date form.</summary>
    internal static TimeSpan? ReadRetryAfter(HttpResponseMessage response, DateTimeOffset now)
    {
        // Only 429 and 503 answers are consulted, so Retry-After on any other status is ignored.
        if (response.StatusCode is not (HttpStatusCode.TooManyRequests or HttpStatusCode.ServiceUnavailable))
        {
            return null;
        }

        var header = response.Headers.RetryAfter;
        // Delta form: "Retry-After: 120" gives two minutes, while zero gives null.
        if (header?.Delta is { } delta)
        {
            return delta > TimeSpan.Zero ? delta : null;
        }

        // Date form: a date 30 seconds after now gives 30 seconds, and a date at or before now
        // gives null.
        if (header?.Date is { } date)
        {
            var until = date - now;
            return until > TimeSpan.Zero ? until : null;
        }

        return null;
    }

    /// <summary>
    /// Example: fallback "Not found.", code "case.missing", no detail, title "Case not found" gives
    /// "Case not found (case.missing)". With a null code only the fallback is returned, even if
    /// detail or title exist.
    /// </summary>
    private static string Compose(string fallback, string? code, string? detail, string? title)
        => code is null ? fallback : (detail ?? title ?? fallback) + " (" + code + ")";

    /// <summary>
    /// Properties that exist but hold numbers, objects or null count as absent and return null.
    /// </summary>
    private static string? ReadStringProperty(JsonDocument doc, string name)
        => doc.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String
            ? value.GetString() : null;
}
