/*
 * Keeps each account's secret as one file, named after the account with a .bin suffix, holding the
 * UTF-8 value encrypted by DPAPI for the current user. Get and Set need Windows and throw
 * SecretBackendUnavailableException elsewhere; Remove only deletes the file.
 */
using System.Security.Cryptography;
using System.Text;

namespace GalneRen.Desktop.Services;

/// <summary>Secrets as DPAPI-protected files (current-user scope) in one folder, one file per account.</summary>
public sealed class DpapiSecretBackend : ISecretBackend
{
    private readonly string _directory;

    public DpapiSecretBackend(string directory) => _directory = directory;

    public string? Get(string account)
    {
        var path = PathOf(account);
        // The missing-file check comes before the platform check, so a secret never stored reads
        // as null even off Windows.
        if (!File.Exists(path)) return null;
        if (!OperatingSystem.IsWindows()) throw new SecretBackendUnavailableException("DPAPI is only available on Windows.", null);
        // A blob that no longer unprotects throws CryptographicException, which callers report as corrupted.
        return Encoding.UTF8.GetString(ProtectedData.Unprotect(File.ReadAllBytes(path), null, DataProtectionScope.CurrentUser));
    }

    public void Set(string account, string value)
    {
        if (!OperatingSystem.IsWindows()) throw new SecretBackendUnavailableException("DPAPI is only available on Windows.", null);
        Directory.CreateDirectory(_directory);
        var path = PathOf(account);
        // Writing a temporary file and then moving it over the target keeps an interrupted write
        // from leaving a half-written secret file.
        var temp = path + ".tmp";
        File.WriteAllBytes(temp, ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
        File.Move(temp, path, overwrite: true);
    }

    public void Remove(string account)
    {
        var path = PathOf(account);
        if (File.Exists(path)) File.Delete(path);
    }

    private string PathOf(string account) => Path.Combine(_directory, account + ".bin");
}
