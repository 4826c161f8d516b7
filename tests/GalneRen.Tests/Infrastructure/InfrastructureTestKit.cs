/*
 * Supplies the fixtures the persistence tests build on: a per-test temporary folder that opens
 * SQLite stores over one database file, an in-memory key ring, a settable clock and an in-memory
 * document blob store. TempStore builds its encryption service and its attachment protector
 * provider from the same key store and key-usage gate, so rows and files written in one test share
 * one key ring. OpenAsync records each store it opens, so CloseAsync can close their connections
 * before a reopen reads the file anew. DisposeAsync closes those stores first and then deletes the
 * folder.
 */
using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;
using GalneRen.Infrastructure.Persistence;
using GalneRen.Infrastructure.Security;

namespace GalneRen.Tests.Infrastructure;

/// <summary>A temporary folder with the store files of one test; removed again afterwards.</summary>
internal sealed class TempStore : IAsyncDisposable
{
    /// <summary>
    /// Runs once for the type, before any store is created, to set up the native SQLite provider
    /// the store connections use.
    /// </summary>
    static TempStore() => SQLitePCL.Batteries_V2.Init();

    /// <summary>
    /// Holds every store OpenAsync has handed out, so CloseAsync can close them; a store built
    /// directly with new is not in this list.
    /// </summary>
    private readonly List<SqliteDataStore> _opened = [];

    public TempStore()
    {
        // Root is set by its initialiser before the constructor body runs, so the folder exists
        // before any database file inside it is opened.
        Directory.CreateDirectory(Root);
        // Keys and Gate are already initialised here, so row encryption and file protection are
        // given the same key store and gate.
        Encryption = new AesGcmEncryptionService(Keys, Gate);
        Attachments = new AttachmentProtectorProvider(Keys, Gate, new FileWriteCoordinator());
    }

    /// <summary>
    /// A new GUID for each instance gives every test its own folder, so two tests never share a
    /// database file.
    /// </summary>
    public string Root { get; } = Path.Combine(Path.GetTempPath(), "galneren-tests", Guid.NewGuid().ToString("N"));
    public string DatabasePath => Path.Combine(Root, "focusfamily.db3");
    public MemoryKeyStore Keys { get; } = new();
    public KeyUsageGate Gate { get; } = new();
    public AesGcmEncryptionService Encryption { get; }
    public AttachmentProtectorProvider Attachments { get; }
    /// <summary>
    /// A fixed instant keeps stored timestamps repeatable; tests move it by setting Now.
    /// </summary>
    public FixedClock Clock { get; } = new(new DateTimeOffset(2024, 3, 4, 12, 0, 0, TimeSpan.FromHours(1)));

    /// <summary>A store over the folder's database file, initialised.</summary>
    public async Task<SqliteDataStore> OpenAsync()
    {
        var store = new SqliteDataStore(DatabasePath, Encryption, Clock);
        // The store is recorded before it is initialised, so its connection is still closed on
        // dispose if InitializeAsync throws.
        _opened.Add(store);
        await store.InitializeAsync();
        return store;
    }

    /// <summary>Closes every connection, so the next open reads the file afresh.</summary>
    public async Task CloseAsync()
    {
        // The connections are closed one after another; the list is then emptied, so stores opened
        // afterwards start a new list.
        foreach (var store in _opened) await store.Connection.CloseAsync();
        _opened.Clear();
    }

    public async ValueTask DisposeAsync()
    {
        await CloseAsync();
        // An IOException from the delete is swallowed, so the folder can remain if a file in it is
        // still held open; other exceptions still propagate.
        try { Directory.Delete(Root, recursive: true); } catch (IOException) { }
    }
}

/// <summary>Holds the key ring in memory, as the desktop keychain holds it on disk.</summary>
internal sealed class MemoryKeyStore : ISecureKeyStore
{
    /// <summary>
    /// Starts with one random key of KeyRing.KeySize bytes, so each instance, and therefore each
    /// TempStore, has its own key.
    /// </summary>
    private KeyRing _ring = KeyRing.Single(RandomNumberGenerator.GetBytes(KeyRing.KeySize));

    public KeyRing Ring => _ring;

    /// <summary>
    /// Returns the active key of whichever ring is current, so after SaveKeyRingAsync it reflects
    /// the saved ring.
    /// </summary>
    public Task<byte[]> GetOrCreateMasterKeyAsync(CancellationToken ct = default) => Task.FromResult(_ring.ActiveKey);

    public Task RemoveMasterKeyAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task<KeyRing> GetOrCreateKeyRingAsync(CancellationToken ct = default) => Task.FromResult(_ring);

    public Task SaveKeyRingAsync(KeyRing ring, CancellationToken ct = default)
    {
        // Replaces the whole ring; from here on Ring and both Get methods return the new one.
        _ring = ring;
        return Task.CompletedTask;
    }
}

internal sealed class FixedClock(DateTimeOffset now) : IClock
{
    public DateTimeOffset Now { get; set; } = now;
    /// <summary>
    /// Takes the date from the clock reading at Now's own offset, not from its UTC value, so the
    /// offset does not shift the day.
    /// </summary>
    public DateOnly Today => DateOnly.FromDateTime(Now.DateTime);
}

/// <summary>Document files in memory, as the desktop keeps them in its encrypted folder.</summary>
internal sealed class MemoryBlobStore : GalneRen.Core.Abstractions.Export.IDocumentBlobStore
{
    public Dictionary<string, byte[]> Files { get; } = new();

    public Task<string> WriteAsync(byte[] bytes, string extension, CancellationToken ct = default)
    {
        // Each write gets a fresh GUID name with the given extension, so two writes of equal bytes
        // become two separate entries.
        var name = $"{Guid.NewGuid():N}.{extension}";
        Files[name] = bytes;
        return Task.FromResult(name);
    }

    /// <summary>
    /// An unknown name throws FileNotFoundException from the call itself instead of returning a
    /// faulted task.
    /// </summary>
    public Task<byte[]> ReadAsync(string blobName, CancellationToken ct = default)
        => Files.TryGetValue(blobName, out var bytes) ? Task.FromResult(bytes) : throw new FileNotFoundException(blobName);

    public Task DeleteAsync(string blobName, CancellationToken ct = default)
    {
        // Removing a name that is not present is not treated as an error.
        Files.Remove(blobName);
        return Task.CompletedTask;
    }
}
