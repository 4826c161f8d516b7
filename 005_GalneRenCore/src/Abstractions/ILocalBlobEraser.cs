/*
 * Erases locally stored blobs of several kinds, directly or through a pending queue.
 */
namespace GalneRen.Core.Abstractions;

public interface ILocalBlobEraser
{
    /// <summary>
    /// Returns an IDisposable, so the operation scope lasts until the caller disposes it.
    /// </summary>
    Task<IDisposable> BeginOperationAsync(CancellationToken ct = default);
    Task EnqueueAsync(IReadOnlyCollection<LocalBlobRef> blobs, CancellationToken ct = default);
    Task MarkFullWipeAsync(CancellationToken ct = default);
    Task<BlobEraseOutcome> DeleteAsync(LocalBlobRef blob, CancellationToken ct = default);
    /// <summary>
    /// The caller supplies the check that reports whether a given blob is still referenced.
    /// </summary>
    Task<BlobEraseSummary> ProcessPendingAsync(
        Func<LocalBlobRef, CancellationToken, Task<bool>> isStillReferenced,
        CancellationToken ct = default);
    Task<int> PendingCountAsync(CancellationToken ct = default);
}

public enum LocalBlobKind
{
    Media,
    Audio,
    Sketch,
    Document,
    Signature
}
