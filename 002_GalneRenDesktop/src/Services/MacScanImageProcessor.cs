// Stands in for the macOS Core Image scan processor (crop, perspective warp, denoise, contrast),
// which this build has no binding to. DesktopHost registers it only where IsSupported holds,
// that is on macOS; elsewhere no scan processor is registered at all.
using GalneRen.Core.Abstractions.Export;

namespace GalneRen.Desktop.Services;

public sealed class MacScanImageProcessor : IScanImageProcessor
{
    public static bool IsSupported => OperatingSystem.IsMacOS();

    public MacScanImageProcessor()
    {
        if (!IsSupported)
            throw new PlatformNotSupportedException("The Core Image scan processor exists only on macOS.");
    }

    public Task<byte[]> NormalizeAsync(ScannedPage page, ScanImageTarget target, CancellationToken ct = default) =>
        throw new PlatformNotSupportedException("Core Image processing is not part of this build.");
}
