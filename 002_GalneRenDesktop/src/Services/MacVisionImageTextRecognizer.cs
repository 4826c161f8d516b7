// Stands in for the macOS Vision text recognizer (VNRecognizeTextRequest through the Apple
// frameworks), which this build has no binding to. DesktopOcrSupport chooses it only on macOS;
// there it reports recognition as unavailable, so names are typed by hand.
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;

namespace GalneRen.Desktop.Services;

public sealed class MacVisionImageTextRecognizer : IImageTextRecognizer, ITextRecognitionAvailability
{
    public MacVisionImageTextRecognizer()
    {
        if (!OperatingSystem.IsMacOS())
            throw new PlatformNotSupportedException("The Vision text recognizer exists only on macOS.");
    }

    public bool IsAvailable => false;

    public Task<string?> RecognizeAsync(byte[] image, CancellationToken ct = default) =>
        Task.FromResult<string?>(null);
}
