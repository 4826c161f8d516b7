using GalneRen.Core.Security;

namespace GalneRen.Core.Abstractions;

/// <summary>
/// Platform abstraction for persisting the family's master encryption key securely.
/// </summary>
public interface ISecureKeyStore
{
    /// <summary>
    /// Returns the family master key, creating and storing it on first call.
    /// Repeated calls on the same machine return the same bytes.
    /// </summary>
    Task<byte[]> GetOrCreateMasterKeyAsync(CancellationToken ct = default);

    /// <summary>
    /// Removes the stored key. Call only as part of an explicit database reset — all
    /// data encrypted with the removed key becomes permanently unreadable.
    /// </summary>
    Task RemoveMasterKeyAsync(CancellationToken ct = default);

    /// <summary>
    /// Returns the versioned key ring, wrapping any legacy single-key vault entry as version 1.
    /// </summary>
    async Task<KeyRing> GetOrCreateKeyRingAsync(CancellationToken ct = default)
        => KeyRing.Single(await GetOrCreateMasterKeyAsync(ct).ConfigureAwait(false));

    /// <summary>Persists a rotated key ring. Implementations that cannot store versions must override this.</summary>
    Task SaveKeyRingAsync(KeyRing ring, CancellationToken ct = default)
        => throw new NotSupportedException("This key store cannot persist a rotated key ring.");
}
