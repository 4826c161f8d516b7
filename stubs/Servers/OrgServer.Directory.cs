// Stands in for the organisation server's case sharing, transfer and delegation, its colleague
// directory and contact cards, text snippets, org templates (files of the folder "OrgTemplates", a
// PDF form's field mapping beside it as "<file>.json"), invoice issuer and managed settings (from
// the settings), policy, licensing status (licensing is enforced and the organisation holds no seat
// and no own Pro: every licence is the licensing server's to refuse), crash reports, support
// requests, reported activity-type aliases, archived activity reports and data room (the
// subfolders of the folder "DataRoom").
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Server.Contracts;
using Microsoft.AspNetCore.StaticFiles;

namespace GalneRen.Stubs.Servers;

public sealed partial class OrgServer
{
    private const int PolicyVersion = 1;

    private static readonly FileExtensionContentTypeProvider ContentTypes = new();

    /// <summary>A stable id for a name, so a folder keeps its id across restarts.</summary>
    private static Guid IdOf(string name) => new(MD5.HashData(Encoding.UTF8.GetBytes(name)));

    private string NameOf(Guid userId) => FindUser(userId)?.DisplayName ?? userId.ToString();

    // ----- cases -----------------------------------------------------------------------------

    private void MapCases(RouteGroupBuilder api)
    {
        api.MapGet("/cases/{caseId:guid}/participants", (HttpContext context, Guid caseId) =>
        {
            lock (_state)
            {
                if (!_state.Cases.TryGetValue(caseId, out var access))
                {
                    return CaseNotFound();
                }

                return Results.Ok(access.SharedWith.Prepend(access.OwnerId).Select(id => new CaseParticipantDto
                {
                    UserId = id,
                    DisplayName = NameOf(id),
                    IsOwner = id == access.OwnerId,
                    CaseIsPrivate = access.IsPrivate,
                }).ToList());
            }
        });

        api.MapPost("/cases/{caseId:guid}/share", (HttpContext context, Guid caseId, ShareCaseRequest request) =>
            WithOwnCase(context, caseId, access =>
            {
                if (FindUser(request.UserId) is null || request.UserId == access.OwnerId)
                {
                    return Problem(StatusCodes.Status400BadRequest, ProblemCodes.AccessAssignInvalidTarget, "No such colleague.");
                }

                access.SharedWith.Add(request.UserId);
                return Results.NoContent();
            }));

        api.MapDelete("/cases/{caseId:guid}/share/{userId:guid}", (HttpContext context, Guid caseId, Guid userId) =>
            WithOwnCase(context, caseId, access =>
            {
                access.SharedWith.Remove(userId);
                return Results.NoContent();
            }));

        api.MapPost("/cases/{caseId:guid}/transfer", (HttpContext context, Guid caseId, TransferCaseRequest request) =>
            WithOwnCase(context, caseId, access =>
            {
                if (FindUser(request.UserId) is null || request.UserId == access.OwnerId)
                {
                    return Problem(StatusCodes.Status400BadRequest, "transfer.invalid_target", "No such colleague.");
                }

                if (request.KeepAccess && access.IsPrivate)
                {
                    return Problem(StatusCodes.Status400BadRequest, "transfer.private_keep_access",
                        "A private case cannot stay shared with its former owner.");
                }

                access.SharedWith.Remove(request.UserId);
                if (request.KeepAccess)
                {
                    access.SharedWith.Add(access.OwnerId);
                }
                else
                {
                    // The former owner's devices are told to let the case go.
                    _state.Changes.Add(new LoggedChange("", new SyncChangeItem
                    {
                        Kind = SyncChangeKind.AccessRevoked,
                        ServerChangeSequence = _state.Changes.Count + 1L,
                        EntityId = caseId,
                        EntityType = "Case",
                        CaseId = caseId,
                        ServerModifiedAt = DateTimeOffset.UtcNow,
                    }, access.OwnerId));
                }

                access.OwnerId = request.UserId;
                return Results.NoContent();
            }));

        api.MapGet("/cases/{caseId:guid}/delegations", (Guid caseId) =>
        {
            lock (_state)
            {
                return _state.Cases.TryGetValue(caseId, out var access)
                    ? Results.Ok(access.Delegations.Select(WithState).ToList())
                    : CaseNotFound();
            }
        });

        api.MapPost("/cases/{caseId:guid}/delegations", (HttpContext context, Guid caseId, CreateCaseDelegationRequest request) =>
            WithOwnCase(context, caseId, access =>
            {
                var now = DateTimeOffset.UtcNow;
                var refusal = request.ValidUntilUtc <= request.ValidFromUtc ? DelegationProblemCodes.InvalidInterval
                    : request.ValidUntilUtc <= now ? DelegationProblemCodes.AlreadyExpired
                    : request.UserId == CurrentUser(context) ? DelegationProblemCodes.SelfTarget
                    : FindUser(request.UserId) is null ? DelegationProblemCodes.InvalidTarget
                    : access.Delegations.Select(WithState).Any(d => d.UserId == request.UserId
                        && d.State is CaseDelegationStates.Active or CaseDelegationStates.Scheduled
                        && d.ValidFromUtc < request.ValidUntilUtc && request.ValidFromUtc < d.ValidUntilUtc)
                        ? DelegationProblemCodes.Overlapping
                    : null;
                if (refusal is not null)
                {
                    return Problem(StatusCodes.Status400BadRequest, refusal, "The delegation was refused.");
                }

                var delegation = new CaseDelegationDto
                {
                    Id = Guid.NewGuid(),
                    CaseId = caseId,
                    UserId = request.UserId,
                    UserDisplayName = NameOf(request.UserId),
                    ValidFromUtc = request.ValidFromUtc,
                    ValidUntilUtc = request.ValidUntilUtc,
                    State = CaseDelegationStates.Active,
                    CreatedByUserId = CurrentUser(context),
                    CreatedAt = now,
                };
                access.Delegations.Add(delegation);
                if (request.AbsentUserId is { } absent)
                {
                    access.AbsentUsers[delegation.Id] = absent;
                }

                return Results.Ok(WithState(delegation));
            }));

        api.MapDelete("/cases/{caseId:guid}/delegations/{delegationId:guid}", (HttpContext context, Guid caseId, Guid delegationId) =>
            WithOwnCase(context, caseId, access =>
            {
                var index = access.Delegations.FindIndex(d => d.Id == delegationId);
                if (index < 0)
                {
                    return Problem(StatusCodes.Status404NotFound, DelegationProblemCodes.NotFound, "No such delegation.");
                }

                access.Delegations[index] = access.Delegations[index] with { State = CaseDelegationStates.Revoked };
                return Results.NoContent();
            }));
    }

    private static IResult CaseNotFound()
        => Problem(StatusCodes.Status404NotFound, "case.not_found", "This case is not on the server.");

    /// <summary>Runs a change to a case the caller owns; others get 403, unknown cases 404.</summary>
    private IResult WithOwnCase(HttpContext context, Guid caseId, Func<CaseAccess, IResult> change)
    {
        lock (_state)
        {
            if (!_state.Cases.TryGetValue(caseId, out var access))
            {
                return CaseNotFound();
            }

            return access.OwnerId == CurrentUser(context)
                ? change(access)
                : Problem(StatusCodes.Status403Forbidden, ProblemCodes.CaseForbidden, "Only the owner of the case may do this.");
        }
    }

    /// <summary>The state a delegation has now: revoked stays revoked, otherwise by its period.</summary>
    private static CaseDelegationDto WithState(CaseDelegationDto delegation)
    {
        var now = DateTimeOffset.UtcNow;
        return delegation with
        {
            State = delegation.State == CaseDelegationStates.Revoked ? CaseDelegationStates.Revoked
                : delegation.ValidUntilUtc <= now ? CaseDelegationStates.Expired
                : delegation.ValidFromUtc > now ? CaseDelegationStates.Scheduled
                : CaseDelegationStates.Active,
        };
    }

    // ----- directory, snippets, templates, settings -------------------------------------------

    private void MapDirectory(RouteGroupBuilder api)
    {
        MapCases(api);

        api.MapGet("/colleagues", (HttpContext context) => _users.Where(u => u.Id != CurrentUser(context))
            .Select(u => new ColleagueDto { UserId = u.Id, DisplayName = u.DisplayName }).ToList());

        api.MapGet("/directory/contact-cards", (HttpContext context) =>
        {
            var me = CurrentUser(context);
            lock (_state)
            {
                return _state.ContactCards.Values.Where(c => c.ShareEnabled || c.UserId == me)
                    .Select(c => c with { IsOwn = c.UserId == me }).ToList();
            }
        });

        api.MapPut("/directory/contact-cards/me", (HttpContext context, StaffContactCardWriteRequest request) =>
        {
            var me = CurrentUser(context);
            lock (_state)
            {
                _state.ContactCards.TryGetValue(me, out var current);
                if (current is not null && request.ExpectedRevision is { } expected && expected != current.Revision)
                {
                    return Problem(StatusCodes.Status409Conflict, StaffContactProblemCodes.Conflict, "The card was changed meanwhile.");
                }

                var card = new StaffContactCardDto
                {
                    UserId = me,
                    DisplayName = NameOf(me),
                    JobTitle = request.JobTitle,
                    OrganizationName = request.OrganizationName,
                    Department = request.Department,
                    OfficePhone = request.OfficePhone,
                    MobilePhone = request.MobilePhone,
                    Email = request.Email,
                    Website = request.Website,
                    Street = request.Street,
                    HouseNumber = request.HouseNumber,
                    PostalCode = request.PostalCode,
                    City = request.City,
                    AddressAdditionalLine = request.AddressAdditionalLine,
                    CountryCode = request.CountryCode,
                    Availability = request.Availability,
                    AvailabilityNote = request.AvailabilityNote,
                    EmergencyContact = request.EmergencyContact,
                    Note = request.Note,
                    ShareEnabled = request.ShareEnabled,
                    IsOwn = true,
                    Revision = (current?.Revision ?? 0) + 1,
                    UpdatedAt = DateTimeOffset.UtcNow,
                };
                _state.ContactCards[me] = card;
                return Results.Ok(card);
            }
        });

        // Substitutions come from case delegations that name the absent colleague.
        api.MapGet("/directory/substitutions", () =>
        {
            lock (_state)
            {
                return _state.Cases.Values.SelectMany(c => c.Delegations.Select(WithState)
                        .Where(d => d.State != CaseDelegationStates.Revoked && c.AbsentUsers.ContainsKey(d.Id))
                        .Select(d => (Delegation: d, Absent: c.AbsentUsers[d.Id])))
                    .Select(x => new StaffSubstitutionDto
                    {
                        Id = x.Delegation.Id,
                        AbsentUserId = x.Absent,
                        AbsentDisplayName = NameOf(x.Absent),
                        SubstituteUserId = x.Delegation.UserId,
                        SubstituteDisplayName = x.Delegation.UserDisplayName,
                        ValidFromUtc = x.Delegation.ValidFromUtc,
                        ValidUntilUtc = x.Delegation.ValidUntilUtc,
                        Origin = StaffSubstitutionOrigins.CaseDelegation,
                        CaseId = x.Delegation.CaseId,
                    }).ToList();
            }
        });

        api.MapPost("/text-snippets", (HttpContext context, TextSnippetWriteRequest request) =>
        {
            var id = request.Id ?? Guid.NewGuid();
            lock (_state)
            {
                _state.TextSnippets.TryGetValue(id, out var current);
                var snippet = new TextSnippetDto
                {
                    Id = id,
                    Title = request.Title,
                    Text = request.Text,
                    Category = request.Category,
                    Group = request.Group,
                    Code = request.Code,
                    Scope = request.Scope,
                    TeamId = request.TeamId,
                    OwnerUserId = current?.OwnerUserId ?? CurrentUser(context),
                    Revision = (current?.Revision ?? 0) + 1,
                };
                _state.TextSnippets[id] = snippet;
                return Results.Ok(snippet);
            }
        });

        api.MapDelete("/text-snippets/{id:guid}", (Guid id) =>
        {
            lock (_state)
            {
                return _state.TextSnippets.Remove(id)
                    ? Results.NoContent()
                    : Problem(StatusCodes.Status404NotFound, "snippet.not_found", "No such snippet.");
            }
        });

        // The template catalog: the files of the folder "OrgTemplates", then the text snippets the
        // caller may see (personal ones only their owner).
        api.MapGet("/org-templates", (HttpContext context) =>
        {
            var me = CurrentUser(context);
            var files = TemplateFiles().Select(path =>
            {
                var bytes = File.ReadAllBytes(path);
                return new OrgTemplateDto
                {
                    Id = IdOf(Path.GetFileName(path)),
                    Kind = Path.GetExtension(path).Equals(".pdf", StringComparison.OrdinalIgnoreCase)
                        ? OrgTemplateKind.PdfFormTemplate : OrgTemplateKind.DocxTemplate,
                    Name = Path.GetFileNameWithoutExtension(path),
                    PayloadJson = File.Exists(path + ".json") ? File.ReadAllText(path + ".json") : null,
                    ContentHash = Convert.ToHexStringLower(SHA256.HashData(bytes)),
                    SizeBytes = bytes.Length,
                    Revision = File.GetLastWriteTimeUtc(path).Ticks,
                };
            });
            lock (_state)
            {
                var snippets = _state.TextSnippets.Values
                    .Where(s => !IsPersonal(s.Scope) || s.OwnerUserId == me)
                    .Select(s => new OrgTemplateDto
                    {
                        Id = s.Id,
                        Kind = OrgTemplateKind.TextSnippet,
                        Name = s.Title,
                        Scope = s.Scope,
                        TargetId = IsPersonal(s.Scope) ? s.OwnerUserId : s.TeamId,
                        PayloadJson = JsonSerializer.Serialize(new { s.Title, s.Text, s.Category, s.Group, s.Code }),
                        Revision = s.Revision,
                    });
                return files.Concat(snippets).ToList();
            }
        });

        api.MapGet("/org-templates/{id:guid}/content", (Guid id) =>
            TemplateFiles().FirstOrDefault(path => IdOf(Path.GetFileName(path)) == id) is { } file
                ? Results.File(file, "application/octet-stream")
                : Problem(StatusCodes.Status404NotFound, "template.not_found", "No such template."));

        api.MapGet("/invoice-issuer", () => _config.GetSection("InvoiceIssuer").Get<InvoiceIssuerDto>() is { Name.Length: > 0 } issuer
            ? new InvoiceIssuerResponse { Configured = true, Issuer = issuer, NumberSeries = 1 }
            : new InvoiceIssuerResponse { Configured = false });

        api.MapGet("/managed-settings", () => _config.GetSection("ManagedSettings").GetChildren()
            .Select(s => new ManagedSettingDto { Key = s.Key, Value = s.Value ?? "" }).ToList());

        api.MapGet("/policy", () => new PolicyDto
        {
            PolicyVersion = PolicyVersion,
            MfaRequired = false,
            AppLockRequired = _config.GetValue("Policy:AppLockRequired", false),
            SyncIntervalSeconds = 300,
            AllowSupportRequests = _config.GetValue("Policy:AllowSupportRequests", true),
        });

        api.MapGet("/licensing/status", () => new LicensingStatusResponse
        {
            LicensingEnabled = true,
            HasSeat = false,
            OwnProAllowed = true,
            OwnProLinked = false,
            OwnProActive = false,
        });

        api.MapPost("/diagnostics/crash-report", (CrashReportRequest report) =>
        {
            lock (_state) _state.CrashReports.Add(report);
            return Results.Accepted();
        });

        api.MapPost("/org-templates/activity-type-aliases", (ActivityTypeAliasReport report) =>
        {
            lock (_state)
            {
                foreach (var alias in report.Aliases)
                {
                    _state.ActivityTypeAliases[alias.LocalId] = alias.ServerId;
                }
            }

            return Results.NoContent();
        });

        // An archived activity report is kept once per number, version and format; a resend gets the kept copy's id.
        api.MapPost("/activity-report-exports", (ActivityReportExportUploadRequest request) =>
        {
            lock (_state)
            {
                var kept = _state.ActivityReportExports.Where(e => e.Value.Number == request.Number
                    && e.Value.Version == request.Version && e.Value.Format == request.Format).Select(e => e.Key).FirstOrDefault();
                var resent = kept != Guid.Empty;
                if (!resent)
                {
                    _state.ActivityReportExports[kept = Guid.NewGuid()] = request;
                }

                return new ActivityReportExportUploadResponse(kept, request.Number, request.Version, resent);
            }
        });

    }

    /// <summary>
    /// A support request: the draft the desktop composed (reference, kind, subject, body, reply
    /// address and technical fields); it is kept and acknowledged with its reference. The desktop's
    /// support sender signs in nowhere, so this endpoint takes no token.
    /// </summary>
    private void MapSupport(IEndpointRouteBuilder app)
    {
        app.MapPost("/api/v1/support/requests", (JsonElement request) =>
        {
            string? Text(string name) => request.ValueKind == JsonValueKind.Object
                && request.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
            if (string.IsNullOrWhiteSpace(Text("subject")) || string.IsNullOrWhiteSpace(Text("body")))
            {
                return Problem(StatusCodes.Status400BadRequest, ProblemCodes.ValidationFailed, "Subject and body are required.");
            }

            var reference = Text("reference") ?? "SR-" + Guid.NewGuid().ToString("N")[..8];
            lock (_state) _state.SupportRequests.Add(request.Clone());
            return Results.Created($"/api/v1/support/requests/{reference}", new { reference });
        });
    }

    private static bool IsPersonal(string scope)
        => scope.Equals("Personal", StringComparison.OrdinalIgnoreCase) || scope.Equals("User", StringComparison.OrdinalIgnoreCase);

    private IEnumerable<string> TemplateFiles()
        => _config["OrgTemplates"] is { } folder && Directory.Exists(folder)
            ? Directory.EnumerateFiles(folder).Where(f => !f.EndsWith(".json", StringComparison.OrdinalIgnoreCase)).Order(StringComparer.Ordinal)
            : [];

    // ----- data room -------------------------------------------------------------------------

    private void MapDataRoom(RouteGroupBuilder api)
    {
        api.MapGet("/dataroom/sources", () => DataRoomSources()
            .Select(dir => new DataRoomSourceDto { Id = IdOf(Path.GetFileName(dir)), Name = Path.GetFileName(dir), AllowOffline = true })
            .ToList());

        api.MapGet("/dataroom/sources/{sourceId:guid}/entries", (Guid sourceId, string? path) =>
        {
            if (Resolve(sourceId, path) is not { } resolved || !Directory.Exists(resolved.Full))
            {
                return DataRoomPathRefused();
            }

            var folders = Directory.EnumerateDirectories(resolved.Full).Order(StringComparer.Ordinal).Select(dir => new DataRoomEntryDto
            {
                Name = Path.GetFileName(dir),
                Path = Path.GetRelativePath(resolved.Root, dir).Replace('\\', '/'),
                IsFolder = true,
                ModifiedAt = Directory.GetLastWriteTimeUtc(dir),
            });
            var files = Directory.EnumerateFiles(resolved.Full).Order(StringComparer.Ordinal).Select(file => new DataRoomEntryDto
            {
                Name = Path.GetFileName(file),
                Path = Path.GetRelativePath(resolved.Root, file).Replace('\\', '/'),
                Size = new FileInfo(file).Length,
                ModifiedAt = File.GetLastWriteTimeUtc(file),
                ContentType = ContentTypeOf(file),
            });
            return Results.Ok(folders.Concat(files).ToList());
        });

        api.MapGet("/dataroom/sources/{sourceId:guid}/content", (Guid sourceId, string? path) =>
            Resolve(sourceId, path) is { } resolved && File.Exists(resolved.Full)
                ? Results.File(resolved.Full, ContentTypeOf(resolved.Full))
                : DataRoomPathRefused());
    }

    /// <summary>Each subfolder of the folder "DataRoom" is one source.</summary>
    private IEnumerable<string> DataRoomSources()
        => _config["DataRoom"] is { } folder && Directory.Exists(folder)
            ? Directory.EnumerateDirectories(folder).Order(StringComparer.Ordinal)
            : [];

    /// <summary>The source's root and the path inside it; null for an unknown source or a path leading out of it.</summary>
    private (string Root, string Full)? Resolve(Guid sourceId, string? path)
    {
        if (DataRoomSources().FirstOrDefault(dir => IdOf(Path.GetFileName(dir)) == sourceId) is not { } root)
        {
            return null;
        }

        root = Path.GetFullPath(root);
        var full = Path.GetFullPath(Path.Combine(root, path ?? ""));
        return full == root || full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? (root, full) : null;
    }

    private static IResult DataRoomPathRefused()
        => Problem(StatusCodes.Status404NotFound, DataRoomProblemCodes.InvalidPath, "No such folder or file in the data room.");

    private static string ContentTypeOf(string path)
        => ContentTypes.TryGetContentType(path, out var type) ? type : "application/octet-stream";
}
