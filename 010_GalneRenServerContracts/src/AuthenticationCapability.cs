namespace GalneRen.Server.Contracts;

/// <summary>Advertises the authentication scheme the target server supports.</summary>
public sealed record AuthenticationCapability
{
    /// <summary>Authentication scheme identifier, for example entra-oidc-pkce.</summary>
    public required string Scheme { get; init; }

    /// <summary>Issuer URL the device should expect to redirect to. May be null when the server delegates issuer discovery to a control point.</summary>
    public string? Issuer { get; init; }

    /// <summary>Authority URL for OAuth 2.1 metadata discovery (RFC 8414), typically the same as <see cref="Issuer"/>.</summary>
    public string? Authority { get; init; }

    /// <summary>Whether the server requires PKCE for the authorization code grant.</summary>
    public bool RequiresPkce { get; init; } = true;

    /// <summary>Whether the server advertises MFA availability (for service accounts; household members expect MFA from the IdP).</summary>
    public bool MfaAvailable { get; init; }
}
