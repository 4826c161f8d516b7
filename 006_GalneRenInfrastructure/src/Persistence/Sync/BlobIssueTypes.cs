namespace GalneRen.Infrastructure.Persistence.Sync;

/// <summary>
/// Direction of a blob transfer.
/// </summary>
public enum BlobTransferDirection
{
    Upload,
    Download
}

/// <summary>
/// Local state of a blob.
/// </summary>
public enum BlobLocalState
{
    Available,
    AwaitingRemoteUpload,
    DownloadPending,
    UploadPending
}

/// <summary>
/// Why a blob I/O attempt failed.
/// </summary>
public enum BlobIssueKind
{
    /// <summary>
    /// Only this kind suggests that retrying the same transfer might succeed.
    /// </summary>
    Transient,
    Rejected,
    AccessDenied,
    NotFound
}
