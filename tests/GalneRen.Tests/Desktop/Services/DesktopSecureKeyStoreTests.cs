/*
 * Runs DesktopSecureKeyStore over an in-memory ISecretBackend. Two store instances on one folder
 * must return the same master key. Once the backend loses the key while the folder keeps its
 * workspace marker, the store must throw rather than create a new key.
 */
using GalneRen.Desktop.Services;

namespace GalneRen.Tests.Desktop.Services;

public sealed class DesktopSecureKeyStoreTests : IDisposable
{
    private readonly string _appData = Directory.CreateTempSubdirectory("keystore-").FullName;
    private readonly MemoryBackend _backend = new();

    public void Dispose() => Directory.Delete(_appData, true);

    [Fact]
    public async Task The_workspace_key_is_made_once_and_a_lost_key_is_reported_instead_of_replaced()
    {
        var first = await new DesktopSecureKeyStore(_appData, _backend).GetOrCreateMasterKeyAsync();
        var again = await new DesktopSecureKeyStore(_appData, _backend).GetOrCreateMasterKeyAsync();
        Assert.Equal(first, again);

        // The keychain entry is gone while the workspace marker stays: a new key would strand
        // everything encrypted under the old one.
        _backend.Values.Clear();
        await Assert.ThrowsAnyAsync<Exception>(
            () => new DesktopSecureKeyStore(_appData, _backend).GetOrCreateMasterKeyAsync());
        // Throwing is not enough: the failed call must also leave the backend empty, writing no
        // replacement key.
        Assert.Empty(_backend.Values);
    }
}

/// <summary>The keychain's entries in memory.</summary>
internal sealed class MemoryBackend : ISecretBackend
{
    /// <summary>
    /// Keyed by account; Get returns null for an account that has no entry.
    /// </summary>
    public Dictionary<string, string> Values { get; } = [];
    public string? Get(string account) => Values.GetValueOrDefault(account);
    public void Set(string account, string value) => Values[account] = value;
    public void Remove(string account) => Values.Remove(account);
}
