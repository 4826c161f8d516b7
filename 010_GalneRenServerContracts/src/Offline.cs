/*
 * Data shapes for offline grants: a grant response pairs a token with a PEM public key and an
 * expiry, and a keyset payload lists keys by id under one server instance id and keyset version.
 */
namespace GalneRen.Server.Contracts;

public sealed record OfflineGrantResponse
{
    public required string Token { get; init; }
    public required string PublicKeyPem { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
    public int PolicyVersion { get; init; }
    public string? KeyId { get; init; }
}

public sealed record OfflineGrantKeyInfo
{
    public required string KeyId { get; init; }
    public required string PublicKeyPem { get; init; }
}

public sealed record OfflineGrantKeysetEntry
{
    public required string KeyId { get; init; }
    public required string PublicKeyPem { get; init; }
    /// <summary>
    /// Both window bounds are nullable, so an entry may omit either one.
    /// </summary>
    public DateTimeOffset? ValidFrom { get; init; }
    public DateTimeOffset? RetireAt { get; init; }
    /// <summary>
    /// Status is "Active" unless set at init.
    /// </summary>
    public string Status { get; init; } = "Active";
}

public sealed record OfflineGrantKeysetPayload(
    string ServerInstanceId,
    long KeysetVersion,
    IReadOnlyList<OfflineGrantKeysetEntry> Keys);
