// Stands in for the organisation server's storage: what it holds about sign-ins, devices, the
// sync change log, files, cases, the directory, reports and its own signing key. Kept in memory;
// with the setting "State" (a folder) it is also written to state.json there after every change
// and read back at start.
using System.Text.Json;
using GalneRen.Server.Contracts;

namespace GalneRen.Stubs.Servers;

/// <summary>A user of the organisation, taken from the settings.</summary>
public sealed class StandInUser
{
    public Guid Id { get; set; }
    public string Email { get; set; } = "";
    public string Password { get; set; } = "";
    public string DisplayName { get; set; } = "";
}

public sealed record AuthCode(Guid UserId, string RedirectUri, string Challenge, DateTimeOffset ExpiresAt);

public sealed record AccessGrant(Guid UserId, DateTimeOffset ExpiresAt);

public sealed record DeviceChallenge(Guid UserId, string Nonce, DateTimeOffset ExpiresAt);

public sealed class StandInDevice
{
    public Guid Id { get; set; }
    public Guid UserId { get; set; }
    public string Platform { get; set; } = "";
    public string AppVersion { get; set; } = "";
    public string? Name { get; set; }
    public Guid? LicensingDeviceId { get; set; }
    public string? PublicKeyPem { get; set; }
}

/// <summary>The latest state of one synced entity.</summary>
public sealed class SyncedEntity
{
    public string EntityType { get; set; } = "";
    public long Revision { get; set; }
    public string? Payload { get; set; }
    public bool Deleted { get; set; }
    public Guid? CaseId { get; set; }
    public Guid? OwnerId { get; set; }
    public VisibilityScope? Visibility { get; set; }
}

/// <summary>
/// One entry of the change log, with the device (or session) it came from; an entry meant for one
/// user only (a revoked access) names that user.
/// </summary>
public sealed record LoggedChange(string Origin, SyncChangeItem Item, Guid? ForUser = null);

/// <summary>Who owns a case and with whom it is shared.</summary>
public sealed class CaseAccess
{
    public Guid OwnerId { get; set; }
    public bool IsPrivate { get; set; }
    public HashSet<Guid> SharedWith { get; set; } = [];
    public List<CaseDelegationDto> Delegations { get; set; } = [];
    /// <summary>The absent colleague a delegation stands in for, by delegation id.</summary>
    public Dictionary<Guid, Guid> AbsentUsers { get; set; } = [];
}

public sealed class UploadSession
{
    public Guid? CaseId { get; set; }
    public string ContentType { get; set; } = "";
    public string FileName { get; set; } = "";
    public long TotalSize { get; set; }
    public byte[] Received { get; set; } = [];
}

public sealed record StoredBlob(string ContentType, string FileName, Guid? CaseId, byte[] Content);

public sealed class OrgState
{
    public Dictionary<string, Guid> Sessions { get; set; } = [];
    public Dictionary<string, AuthCode> Codes { get; set; } = [];
    public Dictionary<string, AccessGrant> AccessTokens { get; set; } = [];
    public Dictionary<string, Guid> RefreshTokens { get; set; } = [];
    public Dictionary<Guid, DeviceChallenge> Challenges { get; set; } = [];
    public Dictionary<Guid, StandInDevice> Devices { get; set; } = [];
    public List<LoggedChange> Changes { get; set; } = [];
    public Dictionary<Guid, SyncedEntity> Entities { get; set; } = [];
    public Dictionary<Guid, SyncOperationResultDto> Results { get; set; } = [];
    public Dictionary<Guid, CaseAccess> Cases { get; set; } = [];
    public Dictionary<Guid, UploadSession> Uploads { get; set; } = [];
    public Dictionary<Guid, StoredBlob> Blobs { get; set; } = [];
    public Dictionary<Guid, StaffContactCardDto> ContactCards { get; set; } = [];
    public Dictionary<Guid, TextSnippetDto> TextSnippets { get; set; } = [];
    public List<CrashReportRequest> CrashReports { get; set; } = [];
    public List<JsonElement> SupportRequests { get; set; } = [];
    /// <summary>Reported activity-type aliases: the server's id for a device's local id.</summary>
    public Dictionary<Guid, Guid> ActivityTypeAliases { get; set; } = [];
    public Dictionary<Guid, ActivityReportExportUploadRequest> ActivityReportExports { get; set; } = [];
    /// <summary>The server's own signing key (PKCS#8 PEM).</summary>
    public string? SigningKeyPem { get; set; }

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Reads state.json from the folder, or starts empty.</summary>
    public static OrgState Load(string? folder)
    {
        var path = folder is null ? null : Path.Combine(folder, "state.json");
        return path is not null && File.Exists(path)
            ? JsonSerializer.Deserialize<OrgState>(File.ReadAllText(path), Json) ?? new OrgState()
            : new OrgState();
    }

    /// <summary>Writes the whole state to state.json in the folder; without a folder it stays in memory.</summary>
    public void Save(string? folder)
    {
        if (folder is null)
        {
            return;
        }

        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, "state.json");
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(this, Json));
        File.Move(path + ".tmp", path, overwrite: true);
    }
}
