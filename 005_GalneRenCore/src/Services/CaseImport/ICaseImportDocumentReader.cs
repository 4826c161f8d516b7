namespace GalneRen.Core.Services.CaseImport;

/// <summary>Reads a source document into text blocks for the import.</summary>
public interface ICaseImportDocumentReader
{
    /// <summary>
    /// The file name and optional MIME type help identify the format; failures come back as a read
    /// error in the result.
    /// </summary>
    Task<CaseImportReadResult> ReadAsync(byte[] content, string fileName, string? mimeType = null, CancellationToken ct = default);
}
