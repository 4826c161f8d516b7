using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Create and revise a case record. A caller passes its own template and
/// field values and never sees the on-disk record format.
/// </summary>
public interface ICaseFileFormFiller
{
    /// <summary>
    /// Renders a fill <b>without persisting anything</b>: the export
    /// a matching <see cref="FillAsync"/> would produce, as a preview for
    /// the user to read before committing.
    /// </summary>
    Task<ExportFile> PreviewAsync(CaseFileFillRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// Renders and files one request as the case's next revision.
    /// </summary>
    Task<StoredDocument> FillAsync(CaseFileFillRequest request,
        CancellationToken ct = default);

    /// <summary>
    /// The templates a caller can fill.
    /// </summary>
    Task<IReadOnlyList<DocumentTemplate>> GetTemplatesAsync(
        CancellationToken ct = default);

    /// <summary>
    /// The field schema for one template in one case, as the UI should
    /// enumerate it.
    /// </summary>
    Task<CaseFileFormSchema> GetFormAsync(
        Guid caseId, DocumentTemplate template,
        CancellationToken ct = default);

    /// <summary>
    /// The identity of the form this request would produce, in the same
    /// vocabulary <see cref="StoredDocument.ContentFingerprint"/> uses, so
    /// callers can ask "would rendering this give back what we already
    /// have?" before paying for a render.
    /// </summary>
    Task<string> GetContentFingerprintAsync(
        CaseFileFillRequest request, CancellationToken ct = default);

    /// <summary>
    /// <paramref name="existing"/>'s front door, the revision counterpart of
    /// <see cref="FillAsync"/>: hands back its content and its signatures.
    /// Not supported unless an implementation provides it.
    /// </summary>
    Task<CaseFileRevisionDraft> GetRevisionAsync(
        StoredDocument existing, CancellationToken ct = default) =>
        throw new NotSupportedException();

    /// <summary>How much of a would-be revision is already on disk. Renders
    /// nothing. Not supported unless an implementation provides it.</summary>
    Task<CaseFileRevisionCheck> CheckRevisionAsync(
        StoredDocument existing, CaseFileFillRequest request,
        CancellationToken ct = default) =>
        throw new NotSupportedException();

    /// <summary>
    /// What the record would look like after a revision, for the caller to
    /// show before committing; writes nothing. Not supported unless an
    /// implementation provides it.
    /// </summary>
    Task<ExportFile> PreviewRevisionAsync(
        StoredDocument existing, CaseFileFillRequest request,
        CancellationToken ct = default) =>
        throw new NotSupportedException();

    /// <summary>
    /// Revises <paramref name="existing"/> with the caller's corrections.
    /// Not supported unless an implementation provides it.
    /// </summary>
    Task<StoredDocument> ReviseAsync(
        StoredDocument existing, CaseFileFillRequest request,
        CancellationToken ct = default) =>
        throw new NotSupportedException();
}
