using GalneRen.Core.Domain.Export;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// The local archive of generated documents and their signature assets — the
/// storage layer behind the documentation feature.
/// </summary>
public interface IDocumentLibrary
{
    /// <summary>
    /// Commits a finished export under the document archive and returns the stored
    /// record.
    /// </summary>
    /// <param name="document">The record to archive.</param>
    /// <param name="files">Produced representations (one master plus optional rendered copies).</param>
    /// <param name="signatures">Signature bytes to store beside the document.</param>
    Task<StoredDocument> SaveAsync(
        StoredDocument document,
        IReadOnlyList<ExportFile> files,
        IReadOnlyList<CapturedSignature>? signatures = null,
        CancellationToken ct = default);

    /// <summary>
    /// One-call persist for the author's export — the production fill's typed values ride
    /// with the result into the stored record.
    /// </summary>
    Task<StoredDocument> SaveAsync(
        StoredDocument document,
        ExportResult result,
        IReadOnlyList<CapturedSignature>? signatures = null,
        CancellationToken ct = default)
    {
        // The result's typed fill wins over whatever the record already carried; a null fill
        // leaves the record's existing value in place instead of clearing it. The record is
        // mutated before saving, so the caller's instance carries the fill afterwards.
        document.TemplateFill = result.TemplateFill ?? document.TemplateFill;
        // Delegates to the file-list overload, so implementations only need that one; the result's
        // own signatures are not consulted, only the passed list.
        return SaveAsync(document, result.Files, signatures, ct);
    }

    /// <summary>
    /// Both lookups return lists rather than null, so a case or appointment with no documents is
    /// expected to give an empty result.
    /// </summary>
    Task<IReadOnlyList<StoredDocument>> GetForCaseAsync(Guid caseId, CancellationToken ct = default);
    Task<IReadOnlyList<StoredDocument>> GetForAppointmentAsync(Guid appointmentId, CancellationToken ct = default);

    /// <summary>Every archived document — unfiltered archive overview.</summary>
    Task<IReadOnlyList<StoredDocument>> GetAllAsync(CancellationToken ct = default);

    /// <summary>Reads one representation's bytes back from the archive for share/download.</summary>
    Task<ExportFile> OpenAsync(Guid documentId, ExportFormat format, CancellationToken ct = default);

    /// <summary>Reads every representation's bytes back — used when packaging.</summary>
    Task<IReadOnlyList<ExportFile>> OpenAllAsync(Guid documentId, CancellationToken ct = default);

    /// <summary>Reads a signature image's bytes back from the archive.</summary>
    Task<byte[]> ReadSignatureAsync(DocumentSignature signature, CancellationToken ct = default);

    /// <summary>The version number a new upload in this group/category should take.</summary>
    Task<int> GetNextVersionAsync(Guid? caseId, string documentTypeId, CancellationToken ct = default);

    /// <summary>Renames a document's display label.</summary>
    Task<StoredDocument> RenameAsync(Guid documentId, string displayName, CancellationToken ct = default);

    /// <summary>Deletes a document with its representation files and orphaned signature
    /// assets.</summary>
    Task DeleteAsync(Guid documentId, CancellationToken ct = default);

    /// <summary>Removes every record (and orphaned file) attached to a case — called as the
    /// cascading half of case deletion.</summary>
    Task DeleteForCaseAsync(Guid caseId, CancellationToken ct = default);
}
