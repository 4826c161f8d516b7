namespace GalneRen.Core.Abstractions.Export;

/// <summary>Stores signature images as named blobs.</summary>
public interface ISignatureBlobStore
{
    /// <summary>Writes the PNG and returns the blob name.</summary>
    Task<string> WriteAsync(byte[] png, CancellationToken ct = default);

    Task<byte[]> ReadAsync(string blobName, CancellationToken ct = default);

    Task DeleteAsync(string blobName, CancellationToken ct = default);
}
