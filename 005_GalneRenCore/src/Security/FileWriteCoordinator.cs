namespace GalneRen.Core.Security;

/// <summary>
/// Serialises replacement of one specific protected file. Each writer acquires this per-path lock
/// before it reads or replaces the file; an entry is dropped once nobody holds or awaits it.
/// </summary>
public sealed class FileWriteCoordinator
{
    private sealed class Entry
    {
        public int Users { get; set; }
        public SemaphoreSlim Semaphore { get; } = new(1, 1);
    }

    /// <summary>
    /// Paths compare case-insensitively, so "A.txt" and "a.txt" share one lock.
    /// </summary>
    private readonly Dictionary<string, Entry> _entries = new(StringComparer.OrdinalIgnoreCase);
    private readonly object _sync = new();

    /// <summary>Acquires the path lock; dispose releases it. The returned value is never null.</summary>
    public async Task<IDisposable> LockAsync(string path, CancellationToken ct = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        var key = Normalize(path);
        Entry entry;
        lock (_sync)
        {
            if (!_entries.TryGetValue(key, out entry!))
            {
                entry = new Entry();
                _entries[key] = entry;
            }
            // Counted before waiting, so a concurrent Forget by the current holder cannot drop the
            // entry while this caller waits on its semaphore.
            entry.Users++;
        }

        try
        {
            await entry.Semaphore.WaitAsync(ct).ConfigureAwait(false);
        }
        catch
        {
            // A cancelled or failed wait gives up its count without releasing a semaphore it never
            // got.
            Forget(key);
            throw;
        }
        return new Lease(this, key, entry);
    }

    /// <summary>Number of distinct paths currently held or waiting (test visibility).</summary>
    public int TrackedPaths
    {
        get { lock (_sync) return _entries.Count; }
    }

    private static string Normalize(string path)
    {
        // Full paths let relative and absolute spellings of one file share a lock; paths that
        // cannot be resolved are used as given.
        try { return Path.GetFullPath(path); }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        { return path; }
    }

    private void Forget(string key)
    {
        lock (_sync)
        {
            if (!_entries.TryGetValue(key, out var entry)) return;
            entry.Users--;
            // The entry goes only when no holder or waiter counts on it; a later caller then
            // creates a fresh one.
            if (entry.Users <= 0) _entries.Remove(key);
        }
    }

    private sealed class Lease : IDisposable
    {
        private FileWriteCoordinator? _owner;
        private string? _key;
        private Entry? _entry;
        private int _done;

        public Lease(FileWriteCoordinator owner, string key, Entry entry)
        {
            _owner = owner;
            _key = key;
            _entry = entry;
        }

        public void Dispose()
        {
            // Repeat Dispose calls do nothing, so the semaphore and count are released only once.
            if (Interlocked.Exchange(ref _done, 1) != 0) return;
            _entry!.Semaphore.Release();
            _owner!.Forget(_key!);
        }
    }
}
