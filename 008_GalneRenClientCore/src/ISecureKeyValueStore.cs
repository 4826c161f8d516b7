namespace GalneRen.Client.Core;

/// <summary>
/// A small, platform-backed key/value store for secret values that must survive app restarts.
/// </summary>
public interface ISecureKeyValueStore
{
    /// <summary>
    /// Returns null when the key has no value; failures throw.
    /// </summary>
    Task<string?> GetAsync(string key, CancellationToken ct = default);

    Task SetAsync(string key, string value, CancellationToken ct = default);

    Task RemoveAsync(string key, CancellationToken ct = default);

    /// <summary>
    /// The key's value, or why it is not available — the one question this store must answer with more
    /// than found / not found.
    /// </summary>
    /// <remarks>
    /// Cancellation is rethrown; an unsupported platform reads as permanently unavailable and any other
    /// failure as temporarily unavailable.
    /// </remarks>
    async Task<SecureStoreReadResult> ReadAsync(string key, CancellationToken ct = default)
    {
        string? value;
        try
        {
            value = await GetAsync(key, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            // Cancellation must surface to the caller rather than be reported as an unavailable
            // store.
            throw;
        }
        catch (PlatformNotSupportedException)
        {
            return new SecureStoreReadResult(SecureStoreReadStatus.PermanentlyUnavailable, null);
        }
        catch
        {
            // Any other failure is treated as transient, so a later read may succeed.
            return new SecureStoreReadResult(SecureStoreReadStatus.TemporarilyUnavailable, null);
        }

        // A null from GetAsync means the lookup worked and no value is stored.
        return value is null ? SecureStoreReadResult.Missing : SecureStoreReadResult.Found(value);
    }
}
