/*
 * Keeps string secrets in one OS secret backend, stored under a SHA-256 hex account name derived
 * from each caller key rather than the key itself. Reads go through an in-memory cache and, only
 * on a backend miss, fall back to a legacy .bin file under "licensing", which is copied into the
 * backend and deleted. Get, Set and Remove all serialize on one semaphore, and ReadAsync wraps
 * GetAsync to turn exceptions into read statuses. Set and Remove update the backend, delete any
 * legacy file and then refresh the cache.
 */
namespace GalneRen.Desktop.Services;

using System.Security.Cryptography;
using System.Text;
using GalneRen.Client.Core;
using GalneRen.Core.Localization;

/// <summary>
/// OS secret store, keyed by hashed names. One backend per platform: DPAPI
/// (Windows user scope), macOS Keychain through the security CLI, Linux Secret
/// Service. Legacy .bin files migrate on first read.
/// </summary>
public sealed class DesktopSecureKeyValueStore : ISecureKeyValueStore
{
    private readonly ISecretBackend _backend;
    private readonly string _legacyDirectory;
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Holds null as well as values, so a key found missing is remembered and the backend is not
    /// asked again until Set changes it.
    /// </summary>
    private readonly Dictionary<string, string?> _cache = new(StringComparer.Ordinal);

    public DesktopSecureKeyValueStore(string appDataDirectory, ISecretBackend? backend = null)
    {
        _legacyDirectory = Path.Combine(appDataDirectory, "licensing");
        // The backend is picked once here; on a platform with none, construction throws
        // SecretBackendUnavailableException.
        _backend = backend ?? CreateBackend(appDataDirectory);
    }

    private static ISecretBackend CreateBackend(string appDataDirectory)
    {
        if (OperatingSystem.IsWindows())
        {
            return new DpapiSecretBackend(Path.Combine(appDataDirectory, "licensing-secure"));
        }

        if (OperatingSystem.IsMacOS())
        {
            return new MacSecurityCliSecretBackend("com.zalvavex.galneren.licensing");
        }

        if (OperatingSystem.IsLinux())
        {
            return new LinuxSecretServiceBackend("com.zalvavex.galneren.licensing");
        }

        throw new SecretBackendUnavailableException("No OS-backed secret store is available on this platform.", null);
    }

    public async Task<string?> GetAsync(string key, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            string account = Account(key);
            // A cached null returns here too, so changes made to the backend by anything outside
            // this instance are not seen after the first read.
            if (_cache.TryGetValue(account, out string? cached))
            {
                return cached;
            }

            // The result, including null, is cached only if both lookups finish; if the
            // migration's backend write throws, nothing is cached and the exception reaches the
            // caller.
            string? value = _backend.Get(account) ?? MigrateLegacy(account);
            _cache[account] = value;
            return value;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<SecureStoreReadResult> ReadAsync(string key, CancellationToken ct = default)
    {
        try
        {
            string? value = await GetAsync(key, ct).ConfigureAwait(false);
            return value == null ? SecureStoreReadResult.Missing : SecureStoreReadResult.Found(value);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown rather than turned into a status, so callers still see it
            // as cancellation.
            throw;
        }
        catch (SecretBackendUnavailableException)
        {
            return new SecureStoreReadResult(SecureStoreReadStatus.PermanentlyUnavailable, null);
        }
        catch (CryptographicException)
        {
            return new SecureStoreReadResult(SecureStoreReadStatus.Corrupt, null);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or TimeoutException)
        {
            // Clauses run in order, so backend-unavailable and cryptographic errors are classified
            // before this general I/O case.
            return new SecureStoreReadResult(SecureStoreReadStatus.TemporarilyUnavailable, null);
        }
        catch (Exception)
        {
            return new SecureStoreReadResult(SecureStoreReadStatus.TemporarilyUnavailable, null);
        }
    }

    public async Task SetAsync(string key, string value, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            string account = Account(key);
            _backend.Set(account, value);
            // Runs only after the backend write succeeds, so a failed Set leaves any legacy file
            // untouched.
            DeleteLegacy(account);
            _cache[account] = value;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task RemoveAsync(string key, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            string account = Account(key);
            _backend.Remove(account);
            // Without this, a later Get would miss in the backend, find the old .bin file and
            // migrate the removed value back.
            DeleteLegacy(account);
            // Sets null instead of dropping the entry, so the next Get answers "missing" without a
            // backend call.
            _cache[account] = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>Moves a legacy .bin value into the active backend and deletes the
    /// file. If the backend write fails, the file stays in place.</summary>
    private string? MigrateLegacy(string account)
    {
        string path = LegacyPath(account);
        if (!File.Exists(path))
        {
            return null;
        }

        // An unreadable file gives null: nothing is written to the backend, but the file is still
        // deleted below.
        string? value = ReadLegacy(path);
        if (value != null)
        {
            // If this throws, DeleteLegacy is skipped and the file remains for the next read to
            // retry.
            _backend.Set(account, value);
        }

        DeleteLegacy(account);
        return value;
    }

    private static string? ReadLegacy(string path)
    {
        try
        {
            byte[] blob = File.ReadAllBytes(path);
            if (OperatingSystem.IsWindows())
            {
                // Legacy files are DPAPI-protected for the current user on Windows and plain UTF-8
                // everywhere else.
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(blob, null, DataProtectionScope.CurrentUser));
            }

            return Encoding.UTF8.GetString(blob);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException)
        {
            return null;
        }
    }

    private void DeleteLegacy(string account)
    {
        string path = LegacyPath(account);
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException)
        {
            // Best-effort.
        }
    }

    private string LegacyPath(string account) => Path.Combine(_legacyDirectory, account + ".bin");

    /// <summary>
    /// Any key maps to 64 uppercase hex characters (32 hash bytes, two characters each), so the
    /// same key always reaches the same account and file name.
    /// </summary>
    private static string Account(string key) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key)));
}
