namespace GalneRen.Core.Abstractions;

/// <summary>Extracts plain text from document content of a given MIME type.</summary>
public interface IDocumentTextExtractor
{
    /// <summary>
    /// The MIME type decides how the bytes are parsed.
    /// </summary>
    Task<string> ExtractAsync(byte[] content, string mimeType, CancellationToken ct = default);
}
