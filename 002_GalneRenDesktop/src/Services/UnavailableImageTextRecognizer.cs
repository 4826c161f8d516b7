using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;

namespace GalneRen.Desktop.Services;

/// <summary>
/// The explicit desktop answer where no OCR engine is available:
/// image recognition declined (nothing parsed — the scans and export still
/// work), name entry manual. <see cref="IsAvailable"/> is false, so export code
/// keeps unresolved names blank in handwriting fields rather than signing a guess.
/// </summary>
public sealed class UnavailableImageTextRecognizer : IImageTextRecognizer, ITextRecognitionAvailability
{
    public bool IsAvailable => false;

    public Task<string?> RecognizeAsync(byte[] image, CancellationToken ct = default) =>
        Task.FromResult<string?>(null);
}
