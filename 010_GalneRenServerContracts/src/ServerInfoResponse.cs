using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GalneRen.Server.Contracts;

/// <summary>Beschreibung der Server-Instanz und der von ihr unterstützten Sitzung.</summary>
public sealed record ServerInfoResponse
{
    /// <summary>
    /// Defaults to the product name when the server does not set it.
    /// </summary>
    public string Product { get; init; } = "GalneRen";
    /// <summary>
    /// The required members must be set in every object initializer. A missing one is a compile
    /// error.
    /// </summary>
    public required string ServerInstanceId { get; init; }
    public required string OrganizationName { get; init; }
    public required string ApiVersion { get; init; }
    public required string ServerVersion { get; init; }

    /// <summary>Unterstützte Sitzungs-Authentisierung.</summary>
    public IReadOnlyList<AuthenticationCapability> AuthenticationCapabilities { get; init; } = [];
    /// <summary>
    /// These nullable fields are serialized as null when unset. Only Sso is omitted entirely.
    /// </summary>
    public string? MinimumSupportedClientVersion { get; init; }
    public string? MaximumSupportedClientVersion { get; init; }
    public string? PrivacyUrl { get; init; }
    public string? SupportUrl { get; init; }

    /// <summary>Angaben zur SSO-Anmeldung; ohne Wert wird der Block nicht geschrieben.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public SsoSignInInfo? Sso { get; init; }

    /// <summary>Angaben zu den Schlüsseln für Offline-Grants.</summary>
    public IReadOnlyList<OfflineGrantKeyInfo> OfflineGrantKeys { get; init; } = [];
}

/// <summary>Öffentliche Angaben zur SSO-Anmeldung.</summary>
public sealed record SsoSignInInfo
{
    /// <summary>Ist die SSO-Anmeldung verfügbar.</summary>
    public bool Enabled { get; init; }

    /// <summary>Anzeigename.</summary>
    public string? DisplayName { get; init; }

    /// <summary>Ist die SSO-Anmeldung erzwungen.</summary>
    public bool Enforced { get; init; }
}
