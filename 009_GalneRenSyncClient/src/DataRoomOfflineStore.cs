using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using GalneRen.Core.Security;
using GalneRen.Server.Contracts;

namespace GalneRen.Sync.Client;

/// <summary>
/// One copy marked for offline use. The key is derived from the source and the path on the
/// server, so the same file always maps to the same copy.
/// </summary>
public sealed record DataRoomOfflineItem(
    Guid SourceId,
    string SourceName,
    string Path,
    string Name,
    long? Size,
    DateTimeOffset? ModifiedAt,
    DateTimeOffset SavedAt)
{
    /// <summary>
    /// Computed from SourceId and Path on every access, so it never disagrees with them.
    /// </summary>
    public string Key => DataRoomOfflineStore.KeyOf(SourceId, Path);

    /// <summary>
    /// Set when the copy could not immediately be deleted off disk. Wiping the index entry
    /// anyway would orphan the file, because nothing else ever learns its name; the flag keeps
    /// the entry alive so the removal can be retried.
    /// </summary>
    public bool PendingDeletion { get; init; }
}

/// <summary>
/// Encrypted copies of data room files that were explicitly marked for offline use, kept with
/// the same protection as attachments. The copies form a separate, finite collection and are
/// not part of the cleanable attachment cache.
/// </summary>
public sealed class DataRoomOfflineStore
{
    const string IndexName = "index.bin";
    const string FilesFolder = "files";

    static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public string Directory { get; }

    AttachmentProtectorProvider protection;

    public DataRoomOfflineStore(string directory, AttachmentProtectorProvider protection)
    {
        Directory = directory;
        this.protection = protection;
    }

    /// <summary>
    /// Lowercase hex of SHA-256 over "&lt;guid without dashes&gt;/&lt;path&gt;", always 64
    /// characters; the copy file is named after it.
    /// </summary>
    public static string KeyOf(Guid sourceId, string path)
    {
        var raw = Encoding.UTF8.GetBytes(sourceId.ToString("N") + "/" + path);
        return Convert.ToHexString(SHA256.HashData(raw)).ToLowerInvariant();
    }

    readonly SemaphoreSlim _lock = new(1, 1);

    /// <summary>Every entry whose copy is on disk. Copies missing from disk are skipped.</summary>
    public async Task<IReadOnlyList<DataRoomOfflineItem>> ListAsync(CancellationToken ct = default)
    {
        // Every index read and write goes through this one-slot lock, so a save and a prune never
        // interleave.
        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var result = new List<DataRoomOfflineItem>();
            // A null index (unreadable) lists as empty instead of failing.
            result.AddRange((await ReadIndexAsync(ct).ConfigureAwait(false) ?? new List<DataRoomOfflineItem>())
                .Where(i => !i.PendingDeletion && Path.Exists(FileOf(i.Key))));
            return result;
        }
        finally { _lock.Release(); }
    }

    public async Task<bool> ContainsAsync(Guid sourceId, string path, CancellationToken ct = default)
        => (await ListAsync(ct).ConfigureAwait(false))
            .Any(i => i.SourceId == sourceId && i.Path == path);

    /// <summary>
    /// Stores the content encrypted as an offline copy. Existing entries for the same file are
    /// replaced so re-downloading updates ModifiedAt and the local copy instead of growing the
    /// index indefinitely. <paramref name="now"/> records when the copy was saved.
    /// </summary>
    public async Task<DataRoomOfflineItem> SaveAsync(
        DataRoomSourceDto source,
        DataRoomEntryDto entry,
        Stream content,
        DateTimeOffset now,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(entry);
        if (!source.AllowOffline)
            throw new InvalidOperationException("The source does not allow offline copies.");

        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Saving against an unreadable index would overwrite it with a single entry and lose
            // every other copy, so the save fails instead.
            var index = await ReadIndexAsync(ct).ConfigureAwait(false)
                ?? throw new IOException("The offline index cannot be read right now.");

            System.IO.Directory.CreateDirectory(Path.Combine(Directory, FilesFolder));

            var item = new DataRoomOfflineItem(
                source.Id, source.Name, entry.Path, entry.Name, entry.Size, entry.ModifiedAt, now);

            var protector = await protection.GetAsync(ct).ConfigureAwait(false);
            // The encrypted file is written before the index, so an interruption leaves at worst a
            // file without an entry, which orphan cleanup removes.
            await protector.WriteEncryptedAsync(FileOf(item.Key), content, ct).ConfigureAwait(false);

            // Drops any earlier entry with the same key, so one file has at most one index entry.
            var updated = index.Where(i => i.Key != item.Key).Append(item).ToList();
            await WriteIndexAsync(updated, ct).ConfigureAwait(false);
            return item;
        }
        finally { _lock.Release(); }
    }

    /// <summary>
    /// Decrypts an offline copy to a temporary location for external viewing. Each call gets
    /// its own folder, because two concurrent decryptions of the same item would otherwise
    /// write to the same target.
    /// </summary>
    public async Task<string> DecryptToTempAsync(
        DataRoomOfflineItem item, string tempDirectory, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(item);
        // A cleanup already holds this item for deletion; decrypting it now would fail, or
        // worse produce a new plaintext temp copy of data that is being removed.
        if (item.PendingDeletion)
            throw new FileNotFoundException("The offline copy is being removed.");
        // A fresh random folder per call keeps concurrent decryptions of one item apart.
        var folder = Path.Combine(tempDirectory, Guid.NewGuid().ToString("N"));
        System.IO.Directory.CreateDirectory(folder);
        // The server-provided name is sanitized so it cannot leave the folder or be an invalid
        // file name.
        var target = Path.Combine(folder, SafeFileName(item.Name));

        try
        {
            var protector = await protection.GetAsync(ct).ConfigureAwait(false);
            await using (var output = File.Create(target))
            {
                await protector.CopyPlaintextToAsync(FileOf(item.Key), output, ct).ConfigureAwait(false);
            }
            // Cancellation after the copy still discards the plaintext file through the catch
            // below.
            ct.ThrowIfCancellationRequested();
            return target;
        }
        catch
        {
            // Removes the partial plaintext; cleanup failures are swallowed so the original
            // exception is rethrown.
            try { System.IO.Directory.Delete(folder, recursive: true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
            throw;
        }
    }

    public Task RemoveAsync(DataRoomOfflineItem item, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(item);
        return RemoveWhereAsync(i => i.Key == item.Key, ct);
    }

    /// <summary>
    /// Removes offline copies whose source is no longer usable according to the latest read:
    /// deleted, released, or the offline flag withdrawn. A copy must never outlive the access
    /// grant under which it was downloaded.
    /// </summary>
    public Task<int> PruneAsync(
        IReadOnlyCollection<DataRoomSourceDto> visibleSources, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(visibleSources);
        // Sources absent from the list, or present but with offline use withdrawn, are both
        // treated as not allowed.
        var allowed = visibleSources.Where(s => s.AllowOffline).Select(s => s.Id).ToHashSet();
        return RemoveWhereAsync(i => !allowed.Contains(i.SourceId), ct);
    }

    /// <summary>Local data reset: drops every copy and the whole folder.</summary>
    public async Task ClearAsync(CancellationToken ct = default)
    {
        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Deletes the index and every copy at once; nothing is kept as pending.
            if (System.IO.Directory.Exists(Directory))
                System.IO.Directory.Delete(Directory, recursive: true);
        }
        finally { _lock.Release(); }
    }

    static readonly HashSet<char> ReservedFileNameChars = new(
        Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':' }));

    public static string SafeFileName(string name)
    {
        // Reserved and control characters become underscores; leading dots are trimmed so the
        // result is not a hidden or relative name, e.g. "..\a:b" becomes "_a_b".
        var safe = new string(name.Select(c => ReservedFileNameChars.Contains(c) || char.IsControl(c) ? '_' : c).ToArray())
            .Trim().TrimStart('.');
        // Falls back to a fixed name when nothing is left, e.g. for "..." or whitespace.
        return safe.Length > 0 ? safe : "document";
    }

    async Task<int> RemoveWhereAsync(Func<DataRoomOfflineItem, bool> predicate, CancellationToken ct)
    {
        await _lock.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // No folder means nothing was ever saved or it was cleared.
            if (!System.IO.Directory.Exists(Directory))
                return 0;

            var index = await ReadIndexAsync(ct).ConfigureAwait(false);
            // An unreadable index is left untouched rather than rewritten, so no entries are lost.
            if (index is null)
                return 0;

            var protector = await protection.GetAsync(ct).ConfigureAwait(false);
            var kept = new List<DataRoomOfflineItem>();
            var removed = 0;
            foreach (var item in index)
            {
                // Entries already marked for deletion in an earlier run get retried here, no
                // matter whether the current predicate would select them.
                if (!item.PendingDeletion && !predicate(item))
                {
                    kept.Add(item);
                    continue;
                }
                if (!item.PendingDeletion)
                    removed++;

                // A file that is still present afterwards keeps its entry, flagged so the next run
                // retries it.
                if (!await DeleteFileAsync(protector, FileOf(item.Key), ct).ConfigureAwait(false))
                    kept.Add(item with { PendingDeletion = true });
            }

            // Writes only when something changed or pending flags are involved, avoiding a rewrite
            // on every prune.
            if (kept.Count != index.Count || kept.Any(k => k.PendingDeletion)
                || index.Any(i => i.PendingDeletion))
            {
                await WriteIndexAsync(kept, ct).ConfigureAwait(false);
            }

            // A copy file without a matching index entry, from an interrupted cleanup.
            await DeleteOrphansAsync(protector, kept, ct).ConfigureAwait(false);
            return removed;
        }
        finally { _lock.Release(); }
    }

    static async Task<bool> DeleteFileAsync(LocalAttachmentProtector protector, string path, CancellationToken ct)
    {
        await protector.DeleteAsync(path, ct).ConfigureAwait(false);
        // Success is judged by the file being gone, not by the delete call returning.
        return !Path.Exists(path);
    }

    async Task DeleteOrphansAsync(
        LocalAttachmentProtector protector, IReadOnlyCollection<DataRoomOfflineItem> known, CancellationToken ct)
    {
        var files = Path.Combine(Directory, FilesFolder);
        if (!System.IO.Directory.Exists(files))
            return;

        // Matched case-insensitively, as hex keys may differ in case on disk.
        var keys = known.Select(k => k.Key + ".bin").ToHashSet(StringComparer.OrdinalIgnoreCase);
        List<string> candidates;
        try { candidates = System.IO.Directory.EnumerateFiles(files).ToList(); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { return; }

        foreach (var file in candidates)
        {
            // Only files named after a known key survive; the index file lives outside this
            // folder.
            if (!keys.Contains(Path.GetFileName(file)))
                await DeleteFileAsync(protector, file, ct).ConfigureAwait(false);
        }
    }

    string FileOf(string key) => Path.Combine(Directory, FilesFolder, key + ".bin");

    async Task<List<DataRoomOfflineItem>?> ReadIndexAsync(CancellationToken ct)
    {
        var path = Path.Combine(Directory, IndexName);
        // A missing index means an empty store, distinct from the null returned for an unreadable
        // one.
        if (!File.Exists(path))
            return new List<DataRoomOfflineItem>();

        try
        {
            var protector = await protection.GetAsync(ct).ConfigureAwait(false);
            var bytes = await protector.ReadBytesAsync(path, ct).ConfigureAwait(false);
            return JsonSerializer.Deserialize<List<DataRoomOfflineItem>>(bytes, Json)
                ?? new List<DataRoomOfflineItem>();
        }
        catch (Exception e) when (e is CryptographicException or JsonException or IOException or UnauthorizedAccessException)
        {
            // Unreadable index: report it as unknown rather than wiping it, those files might
            // only be unavailable right now (e.g. permission denied).
            return null;
        }
    }

    async Task WriteIndexAsync(IReadOnlyList<DataRoomOfflineItem> items, CancellationToken ct)
    {
        System.IO.Directory.CreateDirectory(Directory);
        var protector = await protection.GetAsync(ct).ConfigureAwait(false);
        var bytes = JsonSerializer.SerializeToUtf8Bytes(items, Json);
        // The index is stored encrypted with the same protector as the copies.
        await protector.WriteBytesAsync(Path.Combine(Directory, IndexName), bytes, ct).ConfigureAwait(false);
    }
}
