namespace GalneRen.Core.Abstractions;

/// <summary>
/// Encrypts and decrypts individual field values using the platform's secure storage.
/// </summary>
public interface IEncryptionService
{
    /// <summary>Warm up or verify the key is accessible. Safe to call multiple times.</summary>
    Task EnsureReadyAsync(CancellationToken ct = default);

    /// <summary>
    /// Encrypts <paramref name="plaintext"/> and returns the wire-format string.
    /// </summary>
    string EncryptString(string plaintext);

    /// <summary>
    /// Decrypts a wire-format value back to plaintext.
    /// </summary>
    string DecryptString(string storedValue);

    /// <summary>Returns true if <paramref name="value"/> looks like it was encrypted by this service.</summary>
    bool IsEncrypted(string value);

    /// <summary>Acquires a cross-process write lease before opening the database writer.</summary>
    Task<IDisposable> BeginWriteAsync(CancellationToken ct = default)
        => Task.FromResult<IDisposable>(NoWriteLease.Instance);
}

/// <summary>
/// The default lease holds no lock, so writers that rely on it are not serialized across processes.
/// </summary>
internal sealed class NoWriteLease : IDisposable
{
    /// <summary>
    /// A single shared instance is enough because disposing it does nothing and it can be disposed
    /// any number of times.
    /// </summary>
    public static readonly NoWriteLease Instance = new();
    public void Dispose()
    {
    }
}
