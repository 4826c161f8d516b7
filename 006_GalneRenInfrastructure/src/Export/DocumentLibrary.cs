/*
 * Stores exported documents: SaveAsync writes each file's bytes to the document blob store, and
 * each signature image to the signature store when one is configured, otherwise to the document
 * store. It then records format, size and SHA-256 on the document and upserts the record. Opening
 * and reading go through the file list on the record. Deleting removes the record first and then
 * only the blobs that no other record still names. Blobs written during a failed save are removed
 * before the error is rethrown.
 */
using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Services;
using GalneRen.Core.Services.Export;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Die Dokumentablage der Fälle: der Datensatz im Speicher, die Dateien jeder Fassung in der
/// Dokumentablage und die Unterschriftsbilder in ihrer eigenen Ablage (ohne sie in der
/// Dokumentablage). Gelöscht wird eine Datei nur, wenn kein anderes Dokument sie nennt.
/// </summary>
public sealed class DocumentLibrary : IDocumentLibrary
{
    private readonly IDataStore _store;
    private readonly IDocumentBlobStore _blobs;
    private readonly IClock _clock;
    private readonly ISignatureBlobStore? _signatures;

    public DocumentLibrary(IDataStore store, IDocumentBlobStore blobs, IClock clock, ISignatureBlobStore? signatures = null)
    {
        _store = store;
        _blobs = blobs;
        _clock = clock;
        _signatures = signatures;
    }

    public async Task<StoredDocument> SaveAsync(StoredDocument document, IReadOnlyList<ExportFile> files,
        IReadOnlyList<CapturedSignature>? signatures = null, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(document);
        ArgumentNullException.ThrowIfNull(files);
        // Each written blob and the store it went to, so a failure can delete from the right
        // place.
        var written = new List<(string Blob, bool Signature)>();
        try
        {
            foreach (var file in files)
            {
                var content = file.Content;
                // The blob gets the file name's extension, and only a name without one falls back
                // to the extension of the detected format.
                var format = FormatOf(file.FileName, file.MimeType, content);
                var extension = Path.GetExtension(file.FileName).TrimStart('.');
                var blob = await _blobs.WriteAsync(content, extension.Length > 0 ? extension : FileNameBuilder.Extension(format), ct)
                    .ConfigureAwait(false);
                written.Add((blob, false));
                document.Files.Add(new StoredDocumentFile
                {
                    Format = format,
                    FileName = file.FileName,
                    BlobName = blob,
                    MimeType = file.MimeType,
                    SizeBytes = content.LongLength,
                    ContentSha256 = Convert.ToHexStringLower(SHA256.HashData(content)),
                });
            }

            // Settings are read only when there are signatures to stamp with the server user and
            // device ids.
            if (signatures is { Count: > 0 })
            {
                var settings = await _store.GetSettingsAsync(ct).ConfigureAwait(false);
                foreach (var signature in signatures)
                {
                    // Without a signature store the PNG goes to the document store; the flag
                    // recorded next tells cleanup which store to delete from.
                    var blob = _signatures is null
                        ? await _blobs.WriteAsync(signature.ImagePng, "png", ct).ConfigureAwait(false)
                        : await _signatures.WriteAsync(signature.ImagePng, ct).ConfigureAwait(false);
                    written.Add((blob, _signatures is not null));
                    document.Signatures.Add(DocumentSignatureBlock.ToStored(signature, blob, settings.ServerUserId, settings.ServerDeviceId));
                }
            }

            // A caller-set generation time is kept; only an unset one takes the clock's time.
            if (document.GeneratedAt == default) document.GeneratedAt = _clock.Now;
            // The record is upserted last, so it only names blobs once all of them were written.
            await _store.StoredDocuments.UpsertAsync(document, ct).ConfigureAwait(false);
            return document;
        }
        catch
        {
            // Nothing names the files written for this save, so they go again.
            foreach (var (blob, signature) in written)
                await TryDeleteAsync(blob, signature).ConfigureAwait(false);
            // A bare throw rethrows the original exception after cleanup.
            throw;
        }
    }

    public Task<IReadOnlyList<StoredDocument>> GetForCaseAsync(Guid caseId, CancellationToken ct = default)
        => _store.GetStoredDocumentsForCaseAsync(caseId, ct);

    public Task<IReadOnlyList<StoredDocument>> GetForAppointmentAsync(Guid appointmentId, CancellationToken ct = default)
        => _store.GetStoredDocumentsForAppointmentAsync(appointmentId, ct);

    public Task<IReadOnlyList<StoredDocument>> GetAllAsync(CancellationToken ct = default)
        => _store.GetAllStoredDocumentsAsync(ct);

    public async Task<ExportFile> OpenAsync(Guid documentId, ExportFormat format, CancellationToken ct = default)
    {
        var document = await RequireAsync(documentId, ct).ConfigureAwait(false);
        // The first file of that format is returned; a document without one throws
        // FileNotFoundException.
        var file = document.Files.FirstOrDefault(f => f.Format == format)
            ?? throw new FileNotFoundException($"Document {documentId} has no {format} file.");
        return await ReadAsync(file, ct).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<ExportFile>> OpenAllAsync(Guid documentId, CancellationToken ct = default)
    {
        var document = await RequireAsync(documentId, ct).ConfigureAwait(false);
        var files = new List<ExportFile>();
        // Files are read one after another in the record's order.
        foreach (var file in document.Files) files.Add(await ReadAsync(file, ct).ConfigureAwait(false));
        return files;
    }

    /// <summary>The signature image from its own store, or from the document store when it was kept there.</summary>
    public async Task<byte[]> ReadSignatureAsync(DocumentSignature signature, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(signature);
        // Only an IOException from the signature store falls back to the document store; any other
        // exception propagates.
        if (_signatures is not null)
        {
            try
            {
                return await _signatures.ReadAsync(signature.BlobName, ct).ConfigureAwait(false);
            }
            catch (IOException)
            {
                // Kept in the document store by an earlier save without a signature store.
            }
        }
        return await _blobs.ReadAsync(signature.BlobName, ct).ConfigureAwait(false);
    }

    /// <summary>One more than the highest version of the case's documents of this type; 1 for the first.</summary>
    public async Task<int> GetNextVersionAsync(Guid? caseId, string documentTypeId, CancellationToken ct = default)
    {
        // Without a case id, only documents that have no case are considered, so case documents
        // never raise the shared numbering.
        var documents = caseId is { } id
            ? await _store.GetStoredDocumentsForCaseAsync(id, ct).ConfigureAwait(false)
            : (await _store.GetAllStoredDocumentsAsync(ct).ConfigureAwait(false)).Where(d => d.CaseId is null).ToList();
        // The type match is ordinal and case-sensitive; existing versions 1 and 3 give 4, and no
        // match gives 0 + 1 = 1.
        return documents.Where(d => string.Equals(d.DocumentTypeId, documentTypeId, StringComparison.Ordinal))
            .Select(d => d.Version).DefaultIfEmpty(0).Max() + 1;
    }

    /// <summary>A blank name clears the label, so the title shows again.</summary>
    public async Task<StoredDocument> RenameAsync(Guid documentId, string displayName, CancellationToken ct = default)
    {
        var document = await RequireAsync(documentId, ct).ConfigureAwait(false);
        // The name is trimmed before it is stored.
        document.DisplayName = string.IsNullOrWhiteSpace(displayName) ? null : displayName.Trim();
        await _store.StoredDocuments.UpsertAsync(document, ct).ConfigureAwait(false);
        return document;
    }

    public async Task DeleteAsync(Guid documentId, CancellationToken ct = default)
    {
        // Deleting an unknown id does nothing.
        var document = await _store.StoredDocuments.GetAsync(documentId, ct).ConfigureAwait(false);
        if (document is null) return;
        // The record goes first, so its blobs are no longer named by it when the reference checks
        // run.
        await _store.StoredDocuments.DeleteAsync(documentId, ct).ConfigureAwait(false);
        foreach (var blob in CaseBlobInventory.BlobsOf(document))
        {
            // A file another record still names stays (for example a shared signature image).
            if (await CaseBlobInventory.IsReferencedElsewhereAsync(_store, blob, documentId, ct).ConfigureAwait(false)) continue;
            // A signature blob is deleted from the signature store only when one is configured,
            // mirroring where SaveAsync put it.
            await TryDeleteAsync(blob.FileName, blob.Kind == LocalBlobKind.Signature && _signatures is not null).ConfigureAwait(false);
        }
    }

    public async Task DeleteForCaseAsync(Guid caseId, CancellationToken ct = default)
    {
        // Each document goes through DeleteAsync, so files shared with other records are kept.
        foreach (var document in await _store.GetStoredDocumentsForCaseAsync(caseId, ct).ConfigureAwait(false))
            await DeleteAsync(document.Id, ct).ConfigureAwait(false);
    }

    private async Task<StoredDocument> RequireAsync(Guid documentId, CancellationToken ct)
        => await _store.StoredDocuments.GetAsync(documentId, ct).ConfigureAwait(false)
           ?? throw new KeyNotFoundException($"Document {documentId} does not exist.");

    private async Task<ExportFile> ReadAsync(StoredDocumentFile file, CancellationToken ct)
        => new(file.FileName, await _blobs.ReadAsync(file.BlobName, ct).ConfigureAwait(false), file.MimeType);

    private async Task TryDeleteAsync(string blob, bool signature)
    {
        try
        {
            // The null-forgiving operator relies on callers passing true only when a signature
            // store exists.
            if (signature) await _signatures!.DeleteAsync(blob).ConfigureAwait(false);
            else await _blobs.DeleteAsync(blob).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // An orphaned file is harmless; nothing names it any more.
        }
    }

    /// <summary>The format a stored file counts as: by its extension, else by its type or content.</summary>
    internal static ExportFormat FormatOf(string fileName, string? mimeType, byte[] content)
        => Path.GetExtension(fileName).ToLowerInvariant() switch
        {
            ".pdf" => ExportFormat.Pdf,
            ".docx" => ExportFormat.Docx,
            ".xlsx" => ExportFormat.Xlsx,
            ".csv" => ExportFormat.Csv,
            ".json" => ExportFormat.Json,
            ".xml" => ExportFormat.Xml,
            ".zip" => ExportFormat.Zip,
            ".png" or ".jpg" or ".jpeg" or ".heic" or ".tif" or ".tiff" => ExportFormat.Png,
            _ when content.AsSpan().StartsWith("%PDF"u8) => ExportFormat.Pdf,
            _ when mimeType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true => ExportFormat.Png,
            _ when mimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true => ExportFormat.Csv,
            _ => ExportFormat.Zip,
        };
}
