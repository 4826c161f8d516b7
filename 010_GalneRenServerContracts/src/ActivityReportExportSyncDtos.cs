namespace GalneRen.Server.Contracts;

/// <summary>
/// One already-rendered activity report pushed from a registered device to the server,
/// carrying the rendered bytes together with their SHA-256 digests so the server can hold
/// a checkable copy of the exported document.
/// </summary>
public sealed record ActivityReportExportUploadRequest
{
    /// <summary>
    /// The human-readable document number minted on the device.
    /// </summary>
    public required string Number { get; init; }

    /// <summary>
    /// Revision number (1-based): 1 is the original, 2+ are later revisions.
    /// </summary>
    public required int Version { get; init; }

    /// <summary>
    /// The number this revision supersedes (null for the original).
    /// </summary>
    public string? PreviousNumber { get; init; }

    /// <summary>
    /// Exchange format of <c>ContentBase64</c>.
    /// </summary>
    public required string Format { get; init; }

    /// <summary>
    /// The rendered file's name, carried so the server can store the archive copy under it.
    /// </summary>
    public required string FileName { get; init; }

    /// <summary>The rendered content's MIME type.</summary>
    public required string MimeType { get; init; }

    /// <summary>
    /// True when the export was scoped to the caller's own entries rather than the whole roster.
    /// </summary>
    public required bool WorkerScope { get; init; }

    /// <summary>
    /// The single filtered case the export was scoped to (null for a multi-case export).
    /// </summary>
    public Guid? CaseId { get; init; }

    /// <summary>
    /// The single filtered worker the export was scoped to (null for a multi-worker export).
    /// <see cref="EntryIds"/> is the authoritative scope.
    /// </summary>
    public Guid? WorkerId { get; init; }

    /// <summary>
    /// Opaque identifier for the reporting period, derived on the client from
    /// <see cref="PeriodStart"/>/<see cref="PeriodEnd"/>.
    /// </summary>
    public required string PeriodKey { get; init; }

    /// <summary>
    /// Inclusive start of the exported period.
    /// </summary>
    public DateOnly? PeriodStart { get; init; }

    /// <summary>Inclusive end of the exported period; see <see cref="PeriodStart"/>.</summary>
    public DateOnly? PeriodEnd { get; init; }

    /// <summary>
    /// The filtered case IDs the export was scoped to.
    /// </summary>
    public IReadOnlyList<Guid> CaseIds { get; init; } = Array.Empty<Guid>();

    /// <summary>
    /// The IDs of the entries actually printed on the report.
    /// </summary>
    public IReadOnlyList<Guid> EntryIds { get; init; } = Array.Empty<Guid>();

    /// <summary>
    /// SHA-256 (lowercase hex) over the content substance the client used for the document.
    /// </summary>
    public required string ContentSha256 { get; init; }

    /// <summary>
    /// SHA-256 (lowercase hex) over the rendered file bytes (the decoded
    /// <c>ContentBase64</c>). Distinct from <see cref="ContentSha256"/>.
    /// </summary>
    public required string FileSha256 { get; init; }

    /// <summary>Timestamp at which the client produced this export.</summary>
    public required DateTimeOffset ExportedAt { get; init; }

    /// <summary>
    /// True for draft exports.
    /// </summary>
    public bool IsDraft { get; init; }

    /// <summary>
    /// Provenance of the export as declared by the device, carried as an <c>int</c>
    /// value of the device-side source enum.
    /// </summary>
    public required int Source { get; init; }

    /// <summary>
    /// The rendered file bytes, Base64-encoded. <c>FileSha256</c> must match the bytes
    /// this decodes to.
    /// </summary>
    public required string ContentBase64 { get; init; }
}

/// <summary>
/// Verdict a device gets back after uploading one export instance.
/// </summary>
/// <param name="Id">The archived-export row's ID.</param>
/// <param name="Number">The document number, echoed from the request.</param>
/// <param name="Version">The stored revision number, echoed from the request.</param>
/// <param name="AlreadyArchived">
/// True when this <c>(Number, Version)</c> was already recorded before the request.
/// </param>
public sealed record ActivityReportExportUploadResponse(
    Guid Id,
    string Number,
    int Version,
    bool AlreadyArchived);
