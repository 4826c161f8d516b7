namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Application-private file storage for produced exports.
/// </summary>
public interface IDocumentBlobStore
{
    /// <summary>Persists produced bytes; returns the blob name.</summary>
    Task<string> WriteAsync(byte[] bytes, string extension, CancellationToken ct = default);

    /// <summary>
    /// Reads back bytes stored under a name returned by WriteAsync.
    /// </summary>
    Task<byte[]> ReadAsync(string blobName, CancellationToken ct = default);

    /// <summary>
    /// Removes the stored bytes for that blob name.
    /// </summary>
    Task DeleteAsync(string blobName, CancellationToken ct = default);
}
