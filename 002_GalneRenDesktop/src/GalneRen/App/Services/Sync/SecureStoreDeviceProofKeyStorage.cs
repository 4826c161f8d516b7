/*
 * Keeps one device-proof private key string in the secure key-value store, passing reads and
 * writes straight through under a fixed key.
 */
using GalneRen.Client.Core;
using GalneRen.Sync.Client;

namespace GalneRen.App.Services.Sync;

public sealed class SecureStoreDeviceProofKeyStorage : IDeviceProofKeyStorage
{
    private readonly ISecureKeyValueStore _store;
    /// <summary>
    /// All instances of this class share this single entry.
    /// </summary>
    private const string StorageKey = "ff.sync.deviceproof.privatekey";

    public SecureStoreDeviceProofKeyStorage(ISecureKeyValueStore store)
    {
        _store = store;
    }

    public Task<string?> GetAsync(CancellationToken ct = default) => _store.GetAsync(StorageKey, ct);

    public Task SetAsync(string value, CancellationToken ct = default) =>
        _store.SetAsync(StorageKey, value, ct);
}
