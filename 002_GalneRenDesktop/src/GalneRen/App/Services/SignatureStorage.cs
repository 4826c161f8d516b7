using GalneRen.Core.Security;
using GalneRen.Desktop.Services;

namespace GalneRen.App.Services;

/// <summary>The signature PNG layer of the desktop blob store, wrapped under the active attachment key.</summary>
/// <remarks>A signature PNG carries a handwritten signature; the whole PII argument against
/// plaintext attachments applies. Wrapped like every other desktop blob.</remarks>
public static class SignatureStorage
{
    private static DesktopBlobPaths? _paths;
    private static AttachmentProtectorProvider? _protection;

    /// <summary>Wires the signature folder and its protector provider once the store is hydrated.</summary>
    public static void Initialize(DesktopBlobPaths paths, AttachmentProtectorProvider protection)
    {
        // Calling again replaces both; writes always use the latest pair.
        _paths = paths;
        _protection = protection;
    }

    /// <summary>A fresh PNG name — the id the desktop store records for a new signature.</summary>
    public static string NewPngName() => $"{Guid.NewGuid():N}.png";

    public static async Task<string> WriteAsync(byte[] png, CancellationToken ct = default)
    {
        // Initialize must run before any write; either missing field throws before a name is made.
        var paths = _paths ?? throw new InvalidOperationException("SignatureStorage is not initialised.");
        var protection = _protection ?? throw new InvalidOperationException("SignatureStorage is not initialised.");
        var name = NewPngName();
        // The protector is fetched on every write, so each signature is wrapped under whatever key
        // is active then.
        var protector = await protection.GetAsync(ct).ConfigureAwait(false);
        await protector.WriteBytesAsync(paths.SignaturePath(name), png, ct).ConfigureAwait(false);
        return name;
    }
}
