namespace GalneRen.Desktop.Services;

/// <summary>
/// One OS secret store, keyed by account name under a fixed service: the Linux Secret Service
/// (<see cref="LinuxSecretServiceBackend"/>), the macOS Keychain (<see cref="MacSecurityCliSecretBackend"/>)
/// or a DPAPI-protected folder on Windows (<see cref="DpapiSecretBackend"/>).
/// </summary>
public interface ISecretBackend
{
    /// <summary>The stored value, or null when the account holds none.</summary>
    string? Get(string account);

    /// <summary>Stores <paramref name="value"/>, replacing any earlier one.</summary>
    void Set(string account, string value);

    /// <summary>Removes the account's value; a missing one is no error.</summary>
    void Remove(string account);
}

/// <summary>The OS secret store cannot be reached (not installed, not running or locked).</summary>
public sealed class SecretBackendUnavailableException : Exception
{
    public SecretBackendUnavailableException(string message, Exception? innerException)
        : base(message, innerException)
    {
    }
}
