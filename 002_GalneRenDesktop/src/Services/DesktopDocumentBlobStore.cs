using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Security;

namespace GalneRen.Desktop.Services;

/// <summary>Produced exports in the documents folder, each wrapped under the active attachment key.</summary>
public sealed class DesktopDocumentBlobStore : IDocumentBlobStore
{
    private readonly DesktopBlobPaths _paths;
    private readonly AttachmentProtectorProvider _protection;

    public DesktopDocumentBlobStore(DesktopBlobPaths paths, AttachmentProtectorProvider protection)
    {
        _paths = paths;
        _protection = protection;
    }

    public async Task<string> WriteAsync(byte[] bytes, string extension, CancellationToken ct = default)
    {
        // The extension is kept so a decrypted copy opens in the right viewer; "pdf" and ".pdf" give the same name.
        var ext = extension.Trim().TrimStart('.');
        var name = ext.Length == 0 ? Guid.NewGuid().ToString("N") : $"{Guid.NewGuid():N}.{ext}";
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.WriteBytesAsync(_paths.DocumentPath(name), bytes, ct).ConfigureAwait(false);
        return name;
    }

    public async Task<byte[]> ReadAsync(string blobName, CancellationToken ct = default)
    {
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        return await protector.ReadBytesAsync(_paths.DocumentPath(blobName), ct).ConfigureAwait(false);
    }

    public async Task DeleteAsync(string blobName, CancellationToken ct = default)
    {
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.DeleteAsync(_paths.DocumentPath(blobName), ct).ConfigureAwait(false);
    }
}
