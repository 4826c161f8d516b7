namespace GalneRen.Desktop.Services;

using System.Diagnostics;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Localization;
using GalneRen.Core.Security;

/// <summary>
/// Stores the workspace master key or keyring under one account. Linux uses a Secret Service
/// backend, macOS uses the Keychain through the security tool, and other platforms use a
/// DPAPI-protected file. A marker file separates first use from key loss.
/// </summary>
public sealed class DesktopSecureKeyStore : ISecureKeyStore
{
    private const string ServiceName = "de.zalvavex.galneren";
    private const string AccountName = "focusfamily_master_key_v1";
    private const string ProbeAccountName = "focusfamily_secret_service_probe";

    private readonly string _keyFile;
    private readonly string _markerFile;
    private readonly ISecretBackend? _backend;

    /// <summary>
    /// A backend is created only on Linux. On other platforms it is null, which selects the macOS
    /// or file branches.
    /// </summary>
    public DesktopSecureKeyStore(string appDataDirectory)
        : this(appDataDirectory, OperatingSystem.IsLinux() ? new LinuxSecretServiceBackend(ServiceName) : null)
    {
    }

    internal DesktopSecureKeyStore(string appDataDirectory, ISecretBackend? backend)
    {
        Directory.CreateDirectory(appDataDirectory);
        _keyFile = Path.Combine(appDataDirectory, "master.key");
        // Tombstone: exists once a workspace has been opened. A missing key with a
        // present workspace means key loss (or a write that never landed), not first use.
        _markerFile = Path.Combine(appDataDirectory, ".workspace");
        _backend = backend;
    }

    /// <summary>Whether an OS secret backend is reachable. Linux Secret-Service interface
    /// probe; macOS/Windows always have one. False means the store cannot be created yet.</summary>
    public static bool SecretServiceAvailable()
    {
        if (!OperatingSystem.IsLinux())
        {
            return true;
        }

        try
        {
            // The lookup result is ignored. A missing entry still counts as available, and only a
            // thrown SecretBackendUnavailableException means unavailable.
            LibSecret.Lookup(ServiceName, ProbeAccountName);
            return true;
        }
        catch (SecretBackendUnavailableException)
        {
            return false;
        }
    }

    /// <summary>
    /// Serialises read-then-create so two concurrent first calls cannot each generate and store a
    /// different key.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public async Task<byte[]> GetOrCreateMasterKeyAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // A stored keyring yields its active key.
            KeyRing? existing = ReadRing();
            // The ring is checked first because a ring and a single key share the same account.
            // Ring text would not decode as a base64 32-byte key.
            if (existing != null)
            {
                // The marker is rewritten on every successful read so that a later missing key
                // reads as loss.
                File.WriteAllText(_markerFile, "1");
                return existing.ActiveKey;
            }

            byte[]? key = ReadKey();
            if (key != null)
            {
                if (key.Length != 32)
                {
                    // Corrupt key file. Failing loudly here is what the
                    // workspace marker is for: overwriting it silently would
                    // strand all existing ciphertext.
                    throw new InvalidOperationException(CoreStrings.Get("KeyStore_InvalidLength"));
                }

                // Legacy workspaces may predate the marker; ensure it from here on.
                File.WriteAllText(_markerFile, "1");
                return key;
            }

            // A marker without a key means the key is gone. Creating a new one here would leave
            // existing ciphertext unreadable.
            if (File.Exists(_markerFile))
            {
                throw new InvalidOperationException(CoreStrings.Get("KeyStore_Missing"));
            }

            // First use: no key, no marker.
            byte[] created = System.Security.Cryptography.RandomNumberGenerator.GetBytes(32);
            // The key is written before the marker. If the write throws, there is no marker, so
            // the next call retries first use instead of reporting loss.
            WriteKey(created);
            File.WriteAllText(_markerFile, "1");
            return created;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<KeyRing> GetOrCreateKeyRingAsync(CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            KeyRing? existing = ReadRing();
            if (existing != null)
            {
                return existing;
            }
        }
        finally
        {
            _gate.Release();
        }

        // Absent or legacy single key → a single-key ring.
        return KeyRing.Single(await GetOrCreateMasterKeyAsync(ct).ConfigureAwait(false));
    }

    public async Task SaveKeyRingAsync(KeyRing ring, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // The serialised ring replaces whatever the account held, including a legacy single
            // key.
            WriteRaw(KeyRingSerializer.Serialize(ring));
            File.WriteAllText(_markerFile, "1");
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>The stored keyring, or null if the raw stored value is not one.</summary>
    private KeyRing? ReadRing()
    {
        string? raw = ReadRaw();
        return raw != null && KeyRingSerializer.LooksLikeRing(raw) ? KeyRingSerializer.Parse(raw) : null;
    }

    /// <summary>Last-resort recovery only — after this, encrypted data is unreadable.</summary>
    public Task RemoveMasterKeyAsync(CancellationToken ct = default)
    {
        // With the marker removed as well, the next GetOrCreateMasterKeyAsync treats this as first
        // use and creates a fresh key.
        DeleteKey();
        try
        {
            if (File.Exists(_markerFile))
            {
                File.Delete(_markerFile);
            }
        }
        catch
        {
            // Best-effort.
        }

        return Task.CompletedTask;
    }

    private string? ReadRaw()
    {
        if (_backend != null)
        {
            // The plain-file fallback migrates into the backend.
            return _backend.Get(AccountName) ?? MigrateLegacyPlainFile();
        }

        if (OperatingSystem.IsMacOS())
        {
            return MacKeychainFind();
        }

        if (!File.Exists(_keyFile))
        {
            return null;
        }

        // A blob that cannot be unprotected reads as missing. With the marker present, that
        // surfaces as KeyStore_Missing rather than a new key.
        byte[]? bytes = ProtectedDataUnprotect(File.ReadAllBytes(_keyFile));
        return bytes == null ? null : System.Text.Encoding.UTF8.GetString(bytes);
    }

    private void WriteRaw(string value)
    {
        if (_backend != null)
        {
            _backend.Set(AccountName, value);
        }
        else if (OperatingSystem.IsMacOS())
        {
            MacKeychainStore(value);
        }
        else
        {
            File.WriteAllBytes(_keyFile, ProtectedDataProtect(System.Text.Encoding.UTF8.GetBytes(value)));
        }
    }

    private byte[]? ReadKey()
    {
        if (_backend != null)
        {
            string? raw = _backend.Get(AccountName) ?? MigrateLegacyPlainFile();
            return raw == null ? null : Convert.FromBase64String(raw);
        }

        if (OperatingSystem.IsMacOS())
        {
            string? b = MacKeychainFind();
            return b == null ? null : Convert.FromBase64String(b);
        }

        if (!File.Exists(_keyFile))
        {
            return null;
        }

        return ProtectedDataUnprotect(File.ReadAllBytes(_keyFile));
    }

    private void WriteKey(byte[] key)
    {
        if (_backend != null)
        {
            _backend.Set(AccountName, Convert.ToBase64String(key));
        }
        else if (OperatingSystem.IsMacOS())
        {
            MacKeychainStore(Convert.ToBase64String(key));
        }
        else
        {
            File.WriteAllBytes(_keyFile, ProtectedDataProtect(key));
        }
    }

    private void DeleteKey()
    {
        if (_backend != null)
        {
            _backend.Remove(AccountName);
            // The plain file is removed too, so a later read cannot migrate an old key back into
            // the backend.
            TryDeleteFile(_keyFile);
        }
        else if (OperatingSystem.IsMacOS())
        {
            MacKeychainDelete();
        }
        else
        {
            TryDeleteFile(_keyFile);
        }
    }

    /// <summary>Moves a plain-file key/keyring into the secret-service backend. Leaves the file in place if the backend write fails (next launch retries).</summary>
    private string? MigrateLegacyPlainFile()
    {
        if (_backend == null || !File.Exists(_keyFile))
        {
            return null;
        }

        byte[] bytes = File.ReadAllBytes(_keyFile);

        // Legacy plain files: raw 32-byte key, or keyring text.
        string raw = bytes.Length == 32 ? Convert.ToBase64String(bytes) : System.Text.Encoding.UTF8.GetString(bytes);

        _backend.Set(AccountName, raw);
        // The file is deleted only after Set returns. If Set throws, this line is skipped.
        TryDeleteFile(_keyFile);
        return raw;
    }

    private static string? MacKeychainFind()
    {
        (int code, string stdout, string _) = Run("security", new[] { "find-generic-password", "-s", "de.zalvavex.galneren", "-a", AccountName, "-w" });
        // With -w, stdout holds only the stored value, so trimming drops the trailing newline.
        return code == 0 ? stdout.Trim() : null;
    }

    private static void MacKeychainStore(string value)
    {
        // Delete first (best-effort), then add.
        Run("security", new[] { "delete-generic-password", "-s", "de.zalvavex.galneren", "-a", AccountName });
        (int code, string _, string stderr) = Run("security", new[] { "add-generic-password", "-s", "de.zalvavex.galneren", "-a", AccountName, "-w", value, "-U" });
        if (code != 0)
        {
            throw new InvalidOperationException(CoreStrings.Format("KeyStore_KeychainStoreFailed", stderr.Trim()));
        }
    }

    private static void MacKeychainDelete() => Run("security", new[] { "delete-generic-password", "-s", "de.zalvavex.galneren", "-a", AccountName });

    private static byte[] ProtectedDataProtect(byte[] data) =>
        System.Security.Cryptography.ProtectedData.Protect(data, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);

    private static byte[]? ProtectedDataUnprotect(byte[] blob)
    {
        try
        {
            return System.Security.Cryptography.ProtectedData.Unprotect(blob, null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
        }
        catch
        {
            return null;
        }
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch
        {
            // Best-effort.
        }
    }

    private static (int Code, string Stdout, string Stderr) Run(string file, string[] args)
    {
        var info = new ProcessStartInfo(file)
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        foreach (string arg in args)
        {
            info.ArgumentList.Add(arg);
        }

        using Process process = Process.Start(info) ?? throw new InvalidOperationException(CoreStrings.Format("KeyStore_ToolStartFailed", file));
        string stdout = process.StandardOutput.ReadToEnd();
        string stderr = process.StandardError.ReadToEnd();

        // No stdin in this flow (the key is a CLI argument); a timeout rather than
        // an unbounded block if a helper ever does wait on input.
        _ = process.WaitForExit(5000);
        return (process.ExitCode, stdout, stderr);
    }
}
