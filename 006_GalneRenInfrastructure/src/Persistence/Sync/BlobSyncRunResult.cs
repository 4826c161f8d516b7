namespace GalneRen.Infrastructure.Persistence.Sync;

/// <summary>What one attachment sync pass did, in counts a settings sheet can word
/// without ever printing a relative path or an object name. Upload and download are
/// reported separately.</summary>
/// <param name="Rejected">Objects the server rejected as PERMANENT (an authorisation
/// denial); retrying will not clear them.</param>
/// <param name="Deferred">Rows left catalogued but not transferred this pass by policy
/// rather than by an error.</param>
/// <param name="StorageFull">True when the server refused an upload as out of storage.</param>
public sealed record BlobSyncRunResult(
    int Uploaded,
    int Downloaded,
    int Failed,
    int Rejected,
    int Deferred,
    bool StorageFull)
{
    /// <summary>Nothing was transferred and nothing went wrong — the normal answer when
    /// blob sync is not set up, as distinct from <c>!HadTransientFailures</c>, which never
    /// tells those two apart.</summary>
    public static BlobSyncRunResult Empty { get; } = new(0, 0, 0, 0, 0, false);

    /// <summary>Whether anything failed and is worth a retry. A PERMANENT rejection or a
    /// deferral is not this: the first will never clear by retrying, and the second was
    /// chosen by policy rather than by an error.</summary>
    public bool HadTransientFailures => Failed > 0;

    /// <summary>Combine these counts with another result. Every count adds, and
    /// <see cref="StorageFull"/> latches.</summary>
    public BlobSyncRunResult Merge(BlobSyncRunResult other)
        => new(Uploaded + other.Uploaded,
               Downloaded + other.Downloaded,
               Failed + other.Failed,
               Rejected + other.Rejected,
               Deferred + other.Deferred,
               StorageFull || other.StorageFull);
}
