using GalneRen.Core.Abstractions;

namespace GalneRen.Core.Security;

/// <summary>
/// Builds the shared <see cref="LocalAttachmentProtector"/> once the secure key store is available.
/// </summary>
public sealed class AttachmentProtectorProvider
{
    private readonly ISecureKeyStore _keyStore;
    private readonly SemaphoreSlim _init = new(1, 1);
    private KeyRing? _ring;

    public AttachmentProtectorProvider(ISecureKeyStore keyStore)
        : this(keyStore, new KeyUsageGate(), new FileWriteCoordinator()) { }

    public AttachmentProtectorProvider(ISecureKeyStore keyStore, KeyUsageGate writes, FileWriteCoordinator files)
    {
        ArgumentNullException.ThrowIfNull(keyStore);
        ArgumentNullException.ThrowIfNull(writes);
        ArgumentNullException.ThrowIfNull(files);
        _keyStore = keyStore;
        Writes = writes;
        Files = files;
        // The protector gets a callback rather than a ring, so it keeps working after UseRing
        // swaps the ring.
        _protector = new LocalAttachmentProtector(RequireRing, writes, files);
    }

    /// <summary>
    /// Key-usage gate shared with the attachment protector.
    /// </summary>
    public KeyUsageGate Writes { get; }

    /// <summary>
    /// Per-file write coordinator shared with the attachment protector.
    /// </summary>
    public FileWriteCoordinator Files { get; }

    /// <summary>Returns a protector bound to the current active key, creating the key if needed.</summary>
    public async Task<LocalAttachmentProtector> GetAsync(CancellationToken ct = default)
    {
        // Fast path without the semaphore; once a ring is set it is never cleared, so later calls
        // skip initialisation.
        if (_ring is not null) return _protector;

        await _init.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Re-checked under the semaphore so concurrent first callers fetch and derive the ring
            // only once.
            _ring ??= Derive(await _keyStore.GetOrCreateKeyRingAsync(ct).ConfigureAwait(false));
            return _protector;
        }
        finally
        {
            _init.Release();
        }
    }

    /// <summary>Switches to an already-retrieved ring.</summary>
    public void UseRing(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        // Replaces the ring without taking the init semaphore; the protector reads the new ring on
        // its next RequireRing call.
        _ring = Derive(ring);
    }

    private readonly LocalAttachmentProtector _protector;

    // Purpose label for the HKDF derivation: attachments are protected with derived keys,
    // not with the stored keys themselves.
    private static readonly byte[] Info =
        System.Text.Encoding.UTF8.GetBytes("GalneRen.LocalAttachment.v1");

    // Derives one attachment key per ring entry, keeping the ids and the active key of the ring.
    public static KeyRing Derive(KeyRing ring)
    {
        ArgumentNullException.ThrowIfNull(ring);
        // Ids and order are kept, so an id stored with an attachment still finds its derived key;
        // every derived key is KeySize bytes, as the KeyRing constructor demands.
        return new KeyRing(ring.KeyIds.Select(id => new KeyRingEntry(
            id,
            System.Security.Cryptography.HKDF.DeriveKey(
                System.Security.Cryptography.HashAlgorithmName.SHA256, ring.Require(id), KeyRing.KeySize, null, Info))),
            ring.ActiveKeyId);
    }

    /// <summary>
    /// Thrown if the protector is used before GetAsync or UseRing has supplied a ring.
    /// </summary>
    private KeyRing RequireRing() =>
        _ring ?? throw new InvalidOperationException(
            $"{nameof(AttachmentProtectorProvider)} is not initialised — call {nameof(GetAsync)} first.");
}
