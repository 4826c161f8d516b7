// Stands in for the organisation's server (the host the desktop's sync client talks to): server
// info, a plain sign-in service (configured users and passwords, codes and tokens it issues and
// checks), device registration, sync push and pull, and file upload and download. The other
// endpoints are in OrgServer.Directory.cs, OrgServer.Licensing.cs and OrgServer.Updates.cs.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Server.Contracts;
using Microsoft.AspNetCore.Mvc;

namespace GalneRen.Stubs.Servers;

public sealed partial class OrgServer
{
    private const string SessionCookie = "ff_session";
    private const string ClientId = "galneren-app";
    private const int ChunkSize = 4 * 1024 * 1024;
    private static readonly TimeSpan AccessTokenLifetime = TimeSpan.FromHours(1);

    private readonly OrgState _state;
    private readonly string? _stateFolder;
    private readonly IReadOnlyList<StandInUser> _users;
    private readonly IConfiguration _config;
    private readonly string _instanceId;
    private readonly string _organizationName;
    private readonly Guid _organizationId;

    private OrgServer(IConfiguration config)
    {
        _config = config;
        _stateFolder = config["State"];
        _state = OrgState.Load(_stateFolder);
        _users = config.GetSection("Users").Get<List<StandInUser>>() is { Count: > 0 } users ? users : DefaultUsers;
        foreach (var user in _users.Where(u => u.Id == Guid.Empty))
        {
            user.Id = IdOf(user.Email.ToLowerInvariant());
        }

        _organizationName = config["Organisation:Name"] ?? "Example organisation";
        _instanceId = config["Organisation:InstanceId"] ?? "org-stand-in";
        _organizationId = new Guid(MD5.HashData(Encoding.UTF8.GetBytes(_instanceId)));
        _updatesFolder = config["Updates"];
        _updateKey = LoadOrCreateUpdateKey(_updatesFolder);
        _state.SigningKeyPem ??= _signingKey.ExportPkcs8PrivateKeyPem();
        _signingKey.ImportFromPem(_state.SigningKeyPem);
    }

    /// <summary>Two users, so that colleagues, sharing, transfer and delegation have a counterpart.</summary>
    private static readonly StandInUser[] DefaultUsers =
    [
        new() { Id = new Guid("0f0a0000-0000-4000-8000-000000000001"), Email = "fachkraft@example.org", Password = "galneren", DisplayName = "Fachkraft Eins" },
        new() { Id = new Guid("0f0a0000-0000-4000-8000-000000000002"), Email = "kollegin@example.org", Password = "galneren", DisplayName = "Kollegin Zwei" },
    ];

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (string.IsNullOrEmpty(builder.Configuration["urls"]))
        {
            builder.WebHost.UseUrls("http://127.0.0.1:5080");
        }

        var app = builder.Build();
        var server = new OrgServer(app.Configuration);
        // Every request that may change something is followed by a save (a no-op without "State").
        app.Use(async (context, next) =>
        {
            await next(context);
            if (!HttpMethods.IsGet(context.Request.Method) && !HttpMethods.IsHead(context.Request.Method))
            {
                lock (server._state) server._state.Save(server._stateFolder);
            }
        });
        server.MapSignIn(app);
        var api = app.MapGroup("/api/v1").AddEndpointFilter(async (context, next) =>
            server.Authenticate(context.HttpContext)
                ? await next(context)
                : Problem(StatusCodes.Status401Unauthorized, "auth.reauthentication_required", "Sign in again."));
        server.MapDevices(api);
        server.MapSync(api);
        server.MapFiles(api);
        server.MapDirectory(api);
        server.MapDataRoom(api);
        server.MapLicensing(api);
        server.MapSupport(app);
        server.MapUpdates(app);
        return app;
    }

    /// <summary>A problem answer in the shape the clients read (code, title, detail).</summary>
    internal static IResult Problem(int status, string code, string detail)
        => Results.Problem(detail: detail, statusCode: status, title: code,
            extensions: new Dictionary<string, object?> { ["code"] = code });

    private static string NewToken() => Base64Url(RandomNumberGenerator.GetBytes(32));

    private static string Base64Url(byte[] bytes)
        => Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    private static Guid CurrentUser(HttpContext context) => (Guid)context.Items["user"]!;

    private StandInUser? FindUser(Guid id) => _users.FirstOrDefault(u => u.Id == id);

    /// <summary>Checks the bearer token and remembers its user for the endpoint.</summary>
    private bool Authenticate(HttpContext context)
    {
        var header = context.Request.Headers.Authorization.ToString();
        if (!header.StartsWith("Bearer ", StringComparison.Ordinal))
        {
            return false;
        }

        lock (_state)
        {
            if (!_state.AccessTokens.TryGetValue(header["Bearer ".Length..], out var grant)
                || grant.ExpiresAt <= DateTimeOffset.UtcNow)
            {
                return false;
            }

            context.Items["user"] = grant.UserId;
            return true;
        }
    }

    /// <summary>Which device a request comes from: its device id, or its token before it has one.</summary>
    private static string Origin(HttpContext context)
        => context.Request.Headers["X-Device-Id"].ToString() is { Length: > 0 } device
            ? device
            : context.Request.Headers.Authorization.ToString();

    // ----- sign-in ---------------------------------------------------------------------------

    private void MapSignIn(WebApplication app)
    {
        app.MapGet("/api/v1/server-info", () => new ServerInfoResponse
        {
            ServerInstanceId = _instanceId,
            OrganizationName = _organizationName,
            ApiVersion = "1",
            ServerVersion = "1.0.0 (1)",
        });

        app.MapGet("/account/login", (string? ReturnUrl, string? error) => Results.Content(
            "<html><body><form method=\"post\" action=\"/account/login\">"
            + (error is null ? "" : "<p>Wrong e-mail or password.</p>")
            + "<input name=\"email\" placeholder=\"E-Mail\"><input name=\"password\" type=\"password\">"
            + $"<input type=\"hidden\" name=\"ReturnUrl\" value=\"{System.Net.WebUtility.HtmlEncode(ReturnUrl ?? "/")}\">"
            + "<button>Sign in</button></form></body></html>", "text/html"));

        app.MapPost("/account/login", (HttpContext context, [FromForm] string? email, [FromForm] string? password,
            [FromForm] string? ReturnUrl) =>
        {
            var back = ReturnUrl is { Length: > 0 } url && url.StartsWith('/') && !url.StartsWith("//") ? url : "/";
            var user = _users.FirstOrDefault(u => string.Equals(u.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase)
                && u.Password == password);
            if (user is null)
            {
                return Results.Redirect("/account/login?error=invalid_credentials&ReturnUrl=" + Uri.EscapeDataString(back));
            }

            var session = NewToken();
            lock (_state) _state.Sessions[session] = user.Id;
            context.Response.Cookies.Append(SessionCookie, session, new CookieOptions { HttpOnly = true, Path = "/" });
            return Results.Redirect(back);
        }).DisableAntiforgery();

        app.MapGet("/connect/authorize", (HttpContext context, string? client_id, string? response_type,
            string? redirect_uri, string? code_challenge, string? code_challenge_method, string? state) =>
        {
            if (client_id != ClientId || response_type != "code" || string.IsNullOrEmpty(redirect_uri)
                || string.IsNullOrEmpty(code_challenge) || code_challenge_method != "S256")
            {
                return Results.BadRequest(new { error = "invalid_request" });
            }

            Guid userId;
            lock (_state)
            {
                if (context.Request.Cookies[SessionCookie] is not { } session || !_state.Sessions.TryGetValue(session, out userId))
                {
                    return Results.Redirect("/account/login?ReturnUrl="
                        + Uri.EscapeDataString(context.Request.Path + context.Request.QueryString));
                }
            }

            var code = NewToken();
            lock (_state) _state.Codes[code] = new AuthCode(userId, redirect_uri, code_challenge, DateTimeOffset.UtcNow.AddMinutes(5));
            return Results.Redirect(redirect_uri + (redirect_uri.Contains('?') ? "&" : "?")
                + "code=" + Uri.EscapeDataString(code) + "&state=" + Uri.EscapeDataString(state ?? ""));
        });

        app.MapPost("/connect/token", (IFormCollection form) =>
        {
            if (form["client_id"] != ClientId)
            {
                return TokenError("invalid_client", null);
            }

            lock (_state)
            {
                Guid userId;
                switch (form["grant_type"].ToString())
                {
                    case "authorization_code":
                        var code = form["code"].ToString();
                        if (!_state.Codes.Remove(code, out var issued) || issued.ExpiresAt <= DateTimeOffset.UtcNow
                            || issued.RedirectUri != form["redirect_uri"]
                            || Base64Url(SHA256.HashData(Encoding.ASCII.GetBytes(form["code_verifier"].ToString()))) != issued.Challenge)
                        {
                            return TokenError("invalid_grant", null);
                        }
                        userId = issued.UserId;
                        break;
                    case "refresh_token":
                        if (!_state.RefreshTokens.Remove(form["refresh_token"].ToString(), out userId))
                        {
                            return TokenError("invalid_grant", null);
                        }
                        break;
                    default:
                        return TokenError("unsupported_grant_type", null);
                }

                // A device binding the server does not know (any more) may be re-registered.
                if (Guid.TryParse(form["device_id"], out var deviceId)
                    && !(_state.Devices.TryGetValue(deviceId, out var device) && device.UserId == userId))
                {
                    return TokenError("invalid_grant", DeviceProblemCodes.StaleBinding);
                }

                var access = NewToken();
                var refresh = NewToken();
                _state.AccessTokens[access] = new AccessGrant(userId, DateTimeOffset.UtcNow + AccessTokenLifetime);
                _state.RefreshTokens[refresh] = userId;
                return Results.Json(new Dictionary<string, object>
                {
                    ["access_token"] = access,
                    ["token_type"] = "Bearer",
                    ["expires_in"] = (long)AccessTokenLifetime.TotalSeconds,
                    ["refresh_token"] = refresh,
                });
            }
        }).DisableAntiforgery();
    }

    private static IResult TokenError(string error, string? description)
        => Results.Json(new Dictionary<string, string?> { ["error"] = error, ["error_description"] = description },
            statusCode: StatusCodes.Status400BadRequest);

    // ----- devices ---------------------------------------------------------------------------

    private void MapDevices(RouteGroupBuilder api)
    {
        api.MapGet("/me", (HttpContext context) =>
        {
            var user = FindUser(CurrentUser(context))!;
            return new MeResponse
            {
                UserId = user.Id,
                DisplayName = user.DisplayName,
                Email = user.Email,
                Kind = "Staff",
                OrganizationName = _organizationName,
                OrganizationId = _organizationId,
                PolicyVersion = PolicyVersion,
            };
        });

        api.MapPost("/devices/register/challenge", (HttpContext context) => NewChallenge(CurrentUser(context)));

        api.MapPost("/devices/register", (HttpContext context, RegisterDeviceRequest request) =>
        {
            var userId = CurrentUser(context);
            lock (_state)
            {
                var keyed = request.PublicKeyPem is not null;
                if (keyed && !ChallengeSigned(userId, request.EnrollmentChallengeId, request.PublicKeyPem!, request.EnrollmentChallengeSignature))
                {
                    return Problem(StatusCodes.Status400BadRequest, DeviceProblemCodes.EnrollSignatureInvalid,
                        "The enrolment challenge was not signed by this key.");
                }

                var device = new StandInDevice
                {
                    Id = Guid.NewGuid(),
                    UserId = userId,
                    Platform = request.Platform,
                    AppVersion = request.AppVersion,
                    Name = request.DeviceName,
                    LicensingDeviceId = request.LicensingDeviceId,
                    PublicKeyPem = request.PublicKeyPem,
                };
                _state.Devices[device.Id] = device;
                return Results.Ok(Status(device));
            }
        });

        api.MapGet("/devices/{deviceId:guid}/status", (HttpContext context, Guid deviceId) =>
            OwnDevice(context, deviceId) is { } device ? Results.Ok(Status(device)) : DeviceNotFound());

        api.MapPost("/devices/{deviceId:guid}/link-licensing", (HttpContext context, Guid deviceId, LinkLicensingDeviceRequest request) =>
        {
            if (OwnDevice(context, deviceId) is not { } device)
            {
                return DeviceNotFound();
            }

            lock (_state) device.LicensingDeviceId = request.LicensingDeviceId;
            return Results.NoContent();
        });

        api.MapPost("/devices/{deviceId:guid}/bind-key/challenge", (HttpContext context, Guid deviceId) =>
            OwnDevice(context, deviceId) is null ? DeviceNotFound() : Results.Ok(NewChallenge(CurrentUser(context))));

        api.MapPost("/devices/{deviceId:guid}/bind-key", (HttpContext context, Guid deviceId, BindDeviceKeyRequest request) =>
        {
            if (OwnDevice(context, deviceId) is not { } device)
            {
                return DeviceNotFound();
            }

            lock (_state)
            {
                if (!ChallengeSigned(device.UserId, request.ChallengeId, request.PublicKeyPem, request.ChallengeSignature))
                {
                    return Problem(StatusCodes.Status400BadRequest, DeviceProblemCodes.EnrollSignatureInvalid,
                        "The challenge was not signed by this key.");
                }

                device.PublicKeyPem = request.PublicKeyPem;
                return Results.NoContent();
            }
        });
    }

    private static DeviceStatusResponse Status(StandInDevice device)
        => new() { DeviceId = device.Id, Approval = "Approved", Status = "Active" };

    private static IResult DeviceNotFound()
        => Problem(StatusCodes.Status404NotFound, DeviceProblemCodes.Removed, "This device is not registered.");

    private StandInDevice? OwnDevice(HttpContext context, Guid deviceId)
    {
        lock (_state)
        {
            return _state.Devices.TryGetValue(deviceId, out var device) && device.UserId == CurrentUser(context) ? device : null;
        }
    }

    private DeviceBindChallengeResponse NewChallenge(Guid userId)
    {
        var id = Guid.NewGuid();
        var challenge = new DeviceChallenge(userId, NewToken(), DateTimeOffset.UtcNow.AddMinutes(5));
        lock (_state) _state.Challenges[id] = challenge;
        return new DeviceBindChallengeResponse { ChallengeId = id, Nonce = challenge.Nonce, ExpiresAt = challenge.ExpiresAt };
    }

    /// <summary>
    /// True when the challenge was issued to this user, is still fresh, and its nonce carries an
    /// ECDSA P-256 / SHA-256 signature by the given key. A challenge is used once.
    /// </summary>
    private bool ChallengeSigned(Guid userId, Guid? challengeId, string publicKeyPem, string? signature)
    {
        if (challengeId is not { } id || signature is null || !_state.Challenges.Remove(id, out var challenge)
            || challenge.UserId != userId || challenge.ExpiresAt <= DateTimeOffset.UtcNow)
        {
            return false;
        }

        try
        {
            using var key = ECDsa.Create();
            key.ImportFromPem(publicKeyPem);
            return key.VerifyData(Encoding.UTF8.GetBytes(challenge.Nonce), Convert.FromBase64String(signature), HashAlgorithmName.SHA256);
        }
        catch (Exception ex) when (ex is ArgumentException or CryptographicException or FormatException)
        {
            return false;
        }
    }

    // ----- sync ------------------------------------------------------------------------------

    private void MapSync(RouteGroupBuilder api)
    {
        api.MapPost("/sync/push", (HttpContext context, SyncPushRequest request) =>
        {
            if (!IsThisServer(request.ServerInstanceId))
            {
                return WrongServer();
            }

            var origin = Origin(context);
            var userId = CurrentUser(context);
            var results = new List<SyncOperationResultDto>();
            lock (_state)
            {
                // Operations of one atomic group arrive next to each other and are applied all or none.
                foreach (var group in AtomicGroups(request.Operations))
                {
                    var decided = group.Select(op => (Op: op, Known: _state.Results.TryGetValue(op.OperationId, out var earlier),
                        Result: earlier ?? Decide(op, origin))).ToList();
                    var blocked = group.Count > 1
                        && decided.Any(d => !d.Known && d.Result.Outcome != SyncOperationOutcome.Applied);
                    foreach (var (op, known, result) in decided)
                    {
                        if (known)
                        {
                            // A retried operation gets the answer it got the first time.
                            results.Add(result);
                        }
                        else if (blocked)
                        {
                            results.Add(result.Outcome == SyncOperationOutcome.Applied
                                ? result with { Outcome = SyncOperationOutcome.RetryLater, Detail = "Another operation of its atomic group failed." }
                                : result);
                        }
                        else
                        {
                            var final = result.Outcome == SyncOperationOutcome.Applied ? Apply(op, origin, userId) : result;
                            _state.Results[op.OperationId] = final;
                            results.Add(final);
                        }
                    }
                }

                return Results.Ok(new SyncPushResponse { Results = results, ServerHeadSequence = _state.Changes.Count });
            }
        });

        api.MapPost("/sync/pull", (HttpContext context, SyncPullRequest request) =>
        {
            if (!IsThisServer(request.ServerInstanceId))
            {
                return WrongServer();
            }

            var origin = Origin(context);
            var user = CurrentUser(context);
            lock (_state)
            {
                var head = (long)_state.Changes.Count;
                if (request.SinceSequence > head || request.SinceSequence < 0)
                {
                    // A cursor beyond the log means this server's log was lost: the device starts over.
                    return Problem(StatusCodes.Status409Conflict, ProblemCodes.SyncFullResyncRequired,
                        "The change log does not reach this far; pull everything again.");
                }

                // Each device gets the changes of the others; a full resync gets everything. A case
                // reaches only those with access to it, a revoked access only its user.
                var max = Math.Clamp(request.MaxBatch, 1, 500);
                var items = new List<SyncChangeItem>();
                var next = request.SinceSequence;
                while (next < head && items.Count < max)
                {
                    var change = _state.Changes[(int)next++];
                    if (change.ForUser is { } addressee ? addressee == user
                        : (request.FullResync || change.Origin != origin) && MaySee(user, change.Item))
                    {
                        items.Add(change.Item);
                    }
                }

                return Results.Ok(new SyncPullResponse
                {
                    Items = items,
                    NextSequence = next,
                    HasMore = next < head,
                    PolicyVersion = PolicyVersion,
                });
            }
        });
    }

    /// <summary>Consecutive operations with one atomic group id form a group; any other stands alone.</summary>
    private static IEnumerable<List<SyncOperationDto>> AtomicGroups(IReadOnlyList<SyncOperationDto> operations)
    {
        for (var start = 0; start < operations.Count;)
        {
            var end = start + 1;
            while (operations[start].AtomicGroupId is { } group && end < operations.Count && operations[end].AtomicGroupId == group)
            {
                end++;
            }

            yield return operations.Skip(start).Take(end - start).ToList();
            start = end;
        }
    }

    /// <summary>Whether a change reaches the user: a change of a case only reaches its owner, those it is shared with and active stand-ins.</summary>
    private bool MaySee(Guid user, SyncChangeItem item)
        => (item.CaseId ?? (item.EntityType == "Case" ? item.EntityId : null)) is not { } caseId
            || !_state.Cases.TryGetValue(caseId, out var access)
            || access.OwnerId == user || access.SharedWith.Contains(user)
            || access.Delegations.Select(WithState).Any(d => d.UserId == user && d.State == CaseDelegationStates.Active);

    private bool IsThisServer(string? instanceId) => string.IsNullOrEmpty(instanceId) || instanceId == _instanceId;

    private static IResult WrongServer()
        => Problem(StatusCodes.Status409Conflict, ProblemCodes.SyncWrongServer, "This request was meant for another server.");

    /// <summary>
    /// How an operation would fare against the stored state. It conflicts when another device
    /// changed the entity after the revision the operation was edited against; the answer then
    /// carries the server's revision and copy.
    /// </summary>
    private SyncOperationResultDto Decide(SyncOperationDto op, string origin)
    {
        var applied = new SyncOperationResultDto { OperationId = op.OperationId, Outcome = SyncOperationOutcome.Applied };
        if (!_state.Entities.TryGetValue(op.EntityId, out var entity) || op.Recreate)
        {
            return applied;
        }

        if (entity.Deleted && op.OperationType != SyncOperationType.Create)
        {
            return applied with { Outcome = SyncOperationOutcome.Deleted, Code = ProblemCodes.EntityDeleted, Revision = entity.Revision };
        }

        var changedElsewhere = op.BaseRevision is { } baseRevision && baseRevision < entity.Revision
            && _state.Changes.Any(c => c.Item.EntityId == op.EntityId && c.Item.Revision > baseRevision && c.Origin != origin);
        return changedElsewhere
            ? applied with
            {
                Outcome = SyncOperationOutcome.Conflict,
                Code = ProblemCodes.SyncConflict,
                Revision = entity.Revision,
                ServerPayload = entity.Payload,
            }
            : applied;
    }

    /// <summary>Stores an accepted operation and appends it to the change log.</summary>
    private SyncOperationResultDto Apply(SyncOperationDto op, string origin, Guid userId)
    {
        if (!_state.Entities.TryGetValue(op.EntityId, out var entity))
        {
            entity = _state.Entities[op.EntityId] = new SyncedEntity { OwnerId = userId };
        }

        var delete = op.OperationType == SyncOperationType.Delete;
        entity.EntityType = op.EntityType;
        entity.Revision++;
        entity.Deleted = delete;
        entity.Payload = delete ? null : op.Payload ?? entity.Payload;
        entity.CaseId = op.CaseId ?? entity.CaseId;
        entity.Visibility = op.Visibility ?? entity.Visibility;
        var sequence = _state.Changes.Count + 1L;
        _state.Changes.Add(new LoggedChange(origin, new SyncChangeItem
        {
            Kind = delete ? SyncChangeKind.Tombstone : SyncChangeKind.Upsert,
            ServerChangeSequence = sequence,
            EntityId = op.EntityId,
            EntityType = op.EntityType,
            CaseId = entity.CaseId,
            OwnerId = entity.OwnerId,
            Revision = entity.Revision,
            Visibility = entity.Visibility,
            Payload = entity.Payload,
            ServerModifiedAt = DateTimeOffset.UtcNow,
            ActorUserId = userId,
        }));

        // A case becomes known to the server with its first push; its pusher owns it.
        if (op.EntityType == "Case")
        {
            if (!_state.Cases.TryGetValue(op.EntityId, out var access))
            {
                access = _state.Cases[op.EntityId] = new CaseAccess { OwnerId = userId };
            }
            access.IsPrivate = entity.Visibility == VisibilityScope.Private;
        }

        return new SyncOperationResultDto
        {
            OperationId = op.OperationId,
            Outcome = SyncOperationOutcome.Applied,
            Revision = entity.Revision,
            ServerChangeSequence = sequence,
        };
    }

    // ----- files -----------------------------------------------------------------------------

    private void MapFiles(RouteGroupBuilder api)
    {
        api.MapPost("/files/upload/init", (JsonElement request) =>
        {
            var size = request.GetProperty("totalSize").GetInt64();
            if (size < 0)
            {
                return Problem(StatusCodes.Status400BadRequest, ProblemCodes.ValidationFailed, "A size below zero.");
            }

            var id = Guid.NewGuid();
            lock (_state)
            {
                _state.Uploads[id] = new UploadSession
                {
                    CaseId = request.TryGetProperty("caseId", out var c) && c.ValueKind == JsonValueKind.String ? c.GetGuid() : null,
                    ContentType = request.TryGetProperty("contentType", out var t) ? t.GetString() ?? "" : "",
                    FileName = request.TryGetProperty("fileName", out var f) ? f.GetString() ?? "" : "",
                    TotalSize = size,
                };
            }

            return Results.Ok(new { sessionId = id, chunkSize = ChunkSize });
        });

        api.MapPut("/files/upload/{sessionId:guid}", async (HttpContext context, Guid sessionId, long offset) =>
        {
            using var buffer = new MemoryStream();
            await context.Request.Body.CopyToAsync(buffer);
            lock (_state)
            {
                if (!_state.Uploads.TryGetValue(sessionId, out var upload))
                {
                    return Problem(StatusCodes.Status410Gone, "upload_expired", "No such upload session.");
                }

                // A chunk that does not continue where the last one ended asks the client to resume there.
                if (offset != upload.Received.Length)
                {
                    return Results.Ok(new { receivedLength = upload.Received.Length, resumeRequired = true });
                }

                if (upload.Received.Length + buffer.Length > upload.TotalSize)
                {
                    return Problem(StatusCodes.Status413PayloadTooLarge, "payload_too_large", "More bytes than announced.");
                }

                upload.Received = [.. upload.Received, .. buffer.ToArray()];
                return Results.Ok(new { receivedLength = upload.Received.Length });
            }
        });

        api.MapPost("/files/upload/{sessionId:guid}/complete", (Guid sessionId) =>
        {
            lock (_state)
            {
                if (!_state.Uploads.TryGetValue(sessionId, out var upload))
                {
                    return Problem(StatusCodes.Status410Gone, "upload_expired", "No such upload session.");
                }

                if (upload.Received.Length != upload.TotalSize)
                {
                    return Problem(StatusCodes.Status409Conflict, "upload_incomplete", "Not all bytes have arrived.");
                }

                _state.Uploads.Remove(sessionId);
                var blobId = Guid.NewGuid();
                _state.Blobs[blobId] = new StoredBlob(upload.ContentType, upload.FileName, upload.CaseId, upload.Received);
                return Results.Ok(new { blobId });
            }
        });

        api.MapMethods("/files/{blobId:guid}", [HttpMethods.Get, HttpMethods.Head], (Guid blobId) =>
        {
            lock (_state)
            {
                return _state.Blobs.TryGetValue(blobId, out var blob)
                    ? Results.Bytes(blob.Content, string.IsNullOrEmpty(blob.ContentType) ? "application/octet-stream" : blob.ContentType)
                    : Problem(StatusCodes.Status404NotFound, "file.not_found", "No such file.");
            }
        });
    }
}
