/*
 * Stores the offline-access string under one fixed key in the secure key-value store. On reads, it
 * turns the store's read status into the offline-access status the sync client expects and returns
 * that status together with the raw value. Writes and removal pass straight through to the store
 * with the same key.
 */
using GalneRen.Client.Core;
using GalneRen.Sync.Client;

namespace GalneRen.App.Services.Sync;

/// <summary>
/// Avalonia-apliko de <see cref="IOfflineAccessStorage"/> super la sekura
/// stoko de la rulanta OS-konto, same kiel la inventarruĝa ŝlosilo.
/// </summary>
public sealed class SecureStoreOfflineAccessStorage : IOfflineAccessStorage
{
    private readonly ISecureKeyValueStore _store;
    private const string StorageKey = "ff.sync.offlineaccess";

    public SecureStoreOfflineAccessStorage(ISecureKeyValueStore store)
    {
        _store = store;
    }

    public async Task<OfflineAccessStorageResult> ReadAsync(CancellationToken ct = default)
    {
        var read = await _store.ReadAsync(StorageKey, ct).ConfigureAwait(false);
        // Each listed store status maps to the status of the same name, and any status not listed
        // here is reported as PermanentlyUnavailable instead of throwing.
        var status = read.Status switch
        {
            SecureStoreReadStatus.Found => OfflineAccessStorageStatus.Found,
            SecureStoreReadStatus.Missing => OfflineAccessStorageStatus.Missing,
            SecureStoreReadStatus.Corrupt => OfflineAccessStorageStatus.Corrupt,
            SecureStoreReadStatus.Locked => OfflineAccessStorageStatus.Locked,
            SecureStoreReadStatus.TemporarilyUnavailable => OfflineAccessStorageStatus.TemporarilyUnavailable,
            _ => OfflineAccessStorageStatus.PermanentlyUnavailable,
        };
        // The stored value is passed on whatever the status, so callers must check the status
        // before relying on it.
        return new OfflineAccessStorageResult(status, read.Value);
    }

    public Task SetAsync(string value, CancellationToken ct = default) =>
        _store.SetAsync(StorageKey, value, ct);

    public Task RemoveAsync(CancellationToken ct = default) => _store.RemoveAsync(StorageKey, ct);
}
