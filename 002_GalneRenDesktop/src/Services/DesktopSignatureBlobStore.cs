/*
 * Keeps signature images in the signatures folder of DesktopBlobPaths. Each write, read and delete
 * goes through the protector that AttachmentProtectorProvider returns at the time of the call.
 * Every path passes through SignaturePath, so a name with a separator, "..", or an invalid
 * file-name character throws ArgumentException before any file is touched.
 */
using GalneRen.App.Services;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Security;

namespace GalneRen.Desktop.Services;

/// <summary>Signature PNGs in the signatures folder, wrapped like every other desktop blob.</summary>
public sealed class DesktopSignatureBlobStore : ISignatureBlobStore
{
    private readonly DesktopBlobPaths _paths;
    private readonly AttachmentProtectorProvider _protection;

    public DesktopSignatureBlobStore(DesktopBlobPaths paths, AttachmentProtectorProvider protection)
    {
        _paths = paths;
        _protection = protection;
    }

    /// <summary>
    /// The returned name is what callers keep to read or delete this blob later.
    /// </summary>
    public async Task<string> WriteAsync(byte[] png, CancellationToken ct = default)
    {
        var name = SignatureStorage.NewPngName();
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.WriteBytesAsync(_paths.SignaturePath(name), png, ct).ConfigureAwait(false);
        return name;
    }

    public async Task<byte[]> ReadAsync(string blobName, CancellationToken ct = default)
    {
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        return await protector.ReadBytesAsync(_paths.SignaturePath(blobName), ct).ConfigureAwait(false);
    }

    public async Task DeleteAsync(string blobName, CancellationToken ct = default)
    {
        var protector = await _protection.GetAsync(ct).ConfigureAwait(false);
        await protector.DeleteAsync(_paths.SignaturePath(blobName), ct).ConfigureAwait(false);
    }
}
