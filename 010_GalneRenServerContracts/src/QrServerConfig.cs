namespace GalneRen.Server.Contracts;

/// <summary>QR payload encoded in `galneren://connect?...` links that point the mobile onboarding flow at a specific deployment.</summary>
public sealed record QrServerConfig
{
    /// <summary>Base URL of the server, for example https://family.example.com.</summary>
    public required string BaseUrl { get; init; }

    /// <summary>Stable opaque identifier of the logical deployment. Two different URLs can resolve to the same instance (mirrors), and the same URL can host secondary logical databases (sandbox/demo).</summary>
    public required string ServerInstanceId { get; init; }

    /// <summary>Optional human-readable organization name shown on the mobile confirmation screen. Never trusted for business logic.</summary>
    public string? OrganizationDisplayName { get; init; }
}
