namespace GalneRen.Server.Contracts;

/// <summary>
/// Describes the authenticated caller's resolved identity and permission state.
/// </summary>
public sealed record MeResponse
{
    /// <summary>Person-grain GUID of the caller.</summary>
    public required Guid UserId { get; init; }

    /// <summary>Display name of the caller.</summary>
    public required string DisplayName { get; init; }

    /// <summary>Email of the caller. Null when none is known.</summary>
    public string? Email { get; init; }

    /// <summary>
    /// Server-side caller kind.
    /// </summary>
    public required string Kind { get; init; }

    /// <summary>
    /// System role assignments for this user. Empty list when the user has no system roles.
    /// </summary>
    public IReadOnlyList<string> SystemRoles { get; init; } = [];

    /// <summary>
    /// 64-bit permission bitmask.
    /// </summary>
    public long Permissions { get; init; }

    /// <summary>
    /// Names of the permission bits set in <see cref="Permissions"/>.
    /// </summary>
    public IReadOnlyList<string> PermissionNames { get; init; } = [];

    /// <summary>
    /// Teams the user is assigned to.
    /// </summary>
    public IReadOnlyList<Guid> TeamIds { get; init; } = [];

    /// <summary>Display name of the caller's organization.</summary>
    public required string OrganizationName { get; init; }

    /// <summary>
    /// GUID of the caller's organization.
    /// </summary>
    public Guid OrganizationId { get; init; }

    /// <summary>
    /// Current policy version for the caller.
    /// </summary>
    public int PolicyVersion { get; init; }

    /// <summary>
    /// True once the caller has multi-factor authentication enabled.
    /// </summary>
    public bool MfaEnabled { get; init; }
}
