using System.Text.Json;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Security;

namespace GalneRen.Infrastructure.Security;

/// <summary>
/// Die Ordner der verschlüsselten lokalen Dateien je Art und der Ordner der Löschwarteschlange.
/// </summary>
public sealed class LocalBlobRoots
{
    public LocalBlobRoots(string media, string audio, string sketches, string documents, string signatures, string deletionQueue)
    {
        Media = media;
        Audio = audio;
        Sketches = sketches;
        Documents = documents;
        Signatures = signatures;
        DeletionQueue = deletionQueue;
    }

    public string Media { get; }
    public string Audio { get; }
    public string Sketches { get; }
    public string Documents { get; }
    public string Signatures { get; }
    public string DeletionQueue { get; }

    public IReadOnlyList<string> All => [Media, Audio, Sketches, Documents, Signatures];

    public string RootOf(LocalBlobKind kind) => kind switch
    {
        LocalBlobKind.Media => Media,
        LocalBlobKind.Audio => Audio,
        LocalBlobKind.Sketch => Sketches,
        LocalBlobKind.Document => Documents,
        LocalBlobKind.Signature => Signatures,
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };

    /// <summary>
    /// The file of a blob reference. Only a bare file name is accepted, so a reference can never
    /// reach outside its folder.
    /// </summary>
    public string PathOf(LocalBlobRef blob)
    {
        ArgumentNullException.ThrowIfNull(blob);
        if (string.IsNullOrWhiteSpace(blob.FileName) || blob.FileName != Path.GetFileName(blob.FileName)
            || blob.FileName is "." or "..")
            throw new ArgumentException("A blob reference must name a file without a folder.", nameof(blob));
        return Path.Combine(RootOf(blob.Kind), blob.FileName);
    }
}

/// <summary>
/// Löscht lokale verschlüsselte Dateien: sofort oder über eine dauerhafte Warteschlange, die eine
/// unterbrochene Löschung beim nächsten Lauf fortsetzt. Die Warteschlange selbst liegt
/// verschlüsselt, weil Dateinamen auf Personen verweisen können.
/// </summary>
public sealed class ProtectedLocalBlobEraser : ILocalBlobEraser
{
    private const string QueueFileName = "queue.ffq";
    private const string FullWipeFileName = "full-wipe";

    private readonly AttachmentProtectorProvider _protection;
    private readonly LocalBlobRoots _roots;
    /// <summary>One erasing operation at a time: queue changes and processing never interleave.</summary>
    private readonly SemaphoreSlim _operation = new(1, 1);
    /// <summary>Every read-modify-write of the queue file runs under this gate.</summary>
    private readonly SemaphoreSlim _queue = new(1, 1);

    public ProtectedLocalBlobEraser(AttachmentProtectorProvider protection, LocalBlobRoots roots)
    {
        _protection = protection;
        _roots = roots;
    }

    private string QueuePath => Path.Combine(_roots.DeletionQueue, QueueFileName);
    private string FullWipePath => Path.Combine(_roots.DeletionQueue, FullWipeFileName);

    public async Task<IDisposable> BeginOperationAsync(CancellationToken ct = default)
    {
        await _operation.WaitAsync(ct).ConfigureAwait(false);
        return new Release(_operation);
    }

    public async Task EnqueueAsync(IReadOnlyCollection<LocalBlobRef> blobs, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(blobs);
        if (blobs.Count == 0) return;
        await _queue.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var queue = await ReadQueueAsync(ct).ConfigureAwait(false);
            foreach (var blob in blobs)
                if (!queue.Contains(blob)) queue.Add(blob);
            await WriteQueueAsync(queue, ct).ConfigureAwait(false);
        }
        finally
        {
            _queue.Release();
        }
    }

    /// <summary>Marks every local file for erasure; the mark survives a restart until processed.</summary>
    public Task MarkFullWipeAsync(CancellationToken ct = default)
    {
        Directory.CreateDirectory(_roots.DeletionQueue);
        return File.WriteAllTextAsync(FullWipePath, "1", ct);
    }

    public async Task<BlobEraseOutcome> DeleteAsync(LocalBlobRef blob, CancellationToken ct = default)
    {
        var path = _roots.PathOf(blob);
        if (!File.Exists(path)) return BlobEraseOutcome.Missing;
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.DeleteAsync(path, ct).ConfigureAwait(false);
        return File.Exists(path) ? BlobEraseOutcome.Failed : BlobEraseOutcome.Deleted;
    }

    /// <summary>
    /// Runs a pending full wipe, then every queued blob: still referenced ones leave the queue
    /// untouched, erased and missing ones leave it, failed ones stay for the next pass.
    /// </summary>
    public async Task<BlobEraseSummary> ProcessPendingAsync(
        Func<LocalBlobRef, CancellationToken, Task<bool>> isStillReferenced,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(isStillReferenced);
        await _queue.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            return await ProcessAsync(isStillReferenced, ct).ConfigureAwait(false);
        }
        finally
        {
            _queue.Release();
        }
    }

    private async Task<BlobEraseSummary> ProcessAsync(
        Func<LocalBlobRef, CancellationToken, Task<bool>> isStillReferenced, CancellationToken ct)
    {
        int erased = 0, kept = 0, failed = 0;

        if (File.Exists(FullWipePath))
        {
            var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
            foreach (var root in _roots.All.Where(Directory.Exists))
            {
                foreach (var file in Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories).ToList())
                {
                    ct.ThrowIfCancellationRequested();
                    await protector.DeleteAsync(file, ct).ConfigureAwait(false);
                    if (File.Exists(file)) failed++;
                    else erased++;
                }
            }
            if (failed == 0) File.Delete(FullWipePath);
        }

        var queue = await ReadQueueAsync(ct).ConfigureAwait(false);
        var remaining = new List<LocalBlobRef>();
        foreach (var blob in queue)
        {
            ct.ThrowIfCancellationRequested();
            if (await isStillReferenced(blob, ct).ConfigureAwait(false))
            {
                kept++;
                continue;
            }
            switch (await DeleteAsync(blob, ct).ConfigureAwait(false))
            {
                case BlobEraseOutcome.Failed:
                    failed++;
                    remaining.Add(blob);
                    break;
                case BlobEraseOutcome.Deleted:
                    erased++;
                    break;
            }
        }
        if (queue.Count > 0) await WriteQueueAsync(remaining, ct).ConfigureAwait(false);
        return new BlobEraseSummary(erased, kept, failed);
    }

    public async Task<int> PendingCountAsync(CancellationToken ct = default)
        => (await ReadQueueAsync(ct).ConfigureAwait(false)).Count;

    private async Task<List<LocalBlobRef>> ReadQueueAsync(CancellationToken ct)
    {
        if (!File.Exists(QueuePath)) return [];
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        return JsonSerializer.Deserialize<List<LocalBlobRef>>(await protector.ReadBytesAsync(QueuePath, ct).ConfigureAwait(false)) ?? [];
    }

    private async Task WriteQueueAsync(List<LocalBlobRef> queue, CancellationToken ct)
    {
        Directory.CreateDirectory(_roots.DeletionQueue);
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.WriteBytesAsync(QueuePath, JsonSerializer.SerializeToUtf8Bytes(queue), ct).ConfigureAwait(false);
    }

    private sealed class Release(SemaphoreSlim gate) : IDisposable
    {
        private int _done;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _done, 1) == 0) gate.Release();
        }
    }
}
