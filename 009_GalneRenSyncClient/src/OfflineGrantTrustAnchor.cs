namespace GalneRen.Sync.Client;

using System.Collections.Generic;

/// <summary>
/// Key the device trusts for offline grants; RetiredAt and ValidFrom are null unless set, and this
/// record applies no checks to them.
/// </summary>
public sealed record OfflineGrantTrustedKey(
    string KeyId,
    // PEM-formatted public key.
    string PublicKeyPem,
    System.DateTimeOffset PinnedAt,
    System.DateTimeOffset? RetiredAt = null,
    System.DateTimeOffset? ValidFrom = null);

// In-memory trust anchor; the type itself does no storage.
public sealed record OfflineGrantTrustAnchor
{
    public required string ServerInstanceId { get; init; }
    /// <summary>
    /// Defaults to an empty list, so an anchor built without keys holds no trusted key.
    /// </summary>
    public IReadOnlyList<OfflineGrantTrustedKey> Keys { get; init; } = [];
    public long KeysetVersion { get; init; }
}
