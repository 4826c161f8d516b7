using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Desktop.Localization;
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage.Streams;
using WindowsOcrLanguage = Windows.Globalization.Language;

namespace GalneRen.Desktop.Services;

/// <summary>
/// <see cref="IImageTextRecognizer"/> backed by <c>Windows.Media.Ocr</c>, used on a
/// Windows Runtime-capable host instead of TesseractOCR.
///
/// The OCR engine ships with Windows itself; only a recognizer <i>language</i> has to
/// be installed. <see cref="IsAvailable"/> reflects the installed languages; without
/// one, recognition returns null and names are entered by hand.
/// </summary>
public sealed class WindowsMediaOcrImageTextRecognizer : IImageTextRecognizer, ITextRecognitionAvailability
{
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Func<string> _appLanguage;

    public WindowsMediaOcrImageTextRecognizer()
        : this(() => Localizer.Instance.LanguageCode)
    {
    }

    public WindowsMediaOcrImageTextRecognizer(Func<string> appLanguage)
    {
        _appLanguage = appLanguage;
    }

    /// <summary>
    /// Whether this binary was built against the Windows Runtime SDK. <c>Windows.Media.Ocr</c>
    /// compiles only there, and the TFM is what decides it — not <see cref="OperatingSystem.IsWindows"/>.
    /// </summary>
    public static bool IsSupportedBuild =>
#if WINDOWS_MEDIA_OCR
        true;
#else
        false;
#endif

    /// <summary>Whether the Windows-media-OCR recognizer language is installed. Query only, never install.</summary>
    public bool IsAvailable => HasRecognizerLanguage();

    /// <summary>
    /// Whether any <c>Windows.Media.Ocr</c> recognizer language is installed. Pure query:
    /// it never installs a language.
    /// </summary>
    public static bool HasRecognizerLanguage()
    {
        try
        {
            return OcrEngine.AvailableRecognizerLanguages.Count > 0;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public async Task<string?> RecognizeAsync(byte[] image, CancellationToken ct = default)
    {
        if (image is null || image.Length == 0)
        {
            return null;
        }

        // One recognition at a time.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var engine = CreateEngine();
            if (engine is null)
            {
                return null;
            }

            using var stream = new InMemoryRandomAccessStream();
            await stream.WriteAsync(image.AsBuffer()).AsTask(ct).ConfigureAwait(false);
            stream.Seek(0);

            var decoder = await BitmapDecoder.CreateAsync(stream).AsTask(ct).ConfigureAwait(false);

            // Images above the engine's max dimension are scaled down, aspect ratio preserved.
            var transform = new BitmapTransform();
            if (WindowsOcrPlanning.FitWithin(decoder.PixelWidth, decoder.PixelHeight, OcrEngine.MaxImageDimension)
                    is { } fit)
            {
                transform.ScaledWidth = fit.Width;
                transform.ScaledHeight = fit.Height;
                transform.InterpolationMode = BitmapInterpolationMode.Fant;
            }

            // Decode straight into Bgra8, a format Windows.Media.Ocr accepts.
            using var bitmap = await decoder.GetSoftwareBitmapAsync(
                BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Premultiplied,
                transform,
                ExifOrientationMode.RespectExifOrientation,
                ColorManagementMode.DoNotColorManage).AsTask(ct).ConfigureAwait(false);

            var result = await engine.RecognizeAsync(bitmap).AsTask(ct).ConfigureAwait(false);
            var text = string.Join('\n', result.Lines.Select(line => line.Text));
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception)
        {
            // Recognition is an optional input path: absence or failure drops to null
            // and the signature field stays blank for a human.
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// An engine for the installed recognizer language chosen from the user's profile
    /// languages, the application language and the fallbacks; if that language can't be
    /// created, an engine for the user-profile languages. Null when nothing is installed.
    /// </summary>
    private OcrEngine? CreateEngine()
    {
        var available = OcrEngine.AvailableRecognizerLanguages
            .Select(language => language.LanguageTag)
            .ToList();

        var chosen = WindowsOcrPlanning.ChooseLanguage(ProfileLanguages(), _appLanguage(), available);
        if (chosen is null)
        {
            return null;
        }

        return OcrEngine.TryCreateFromLanguage(new WindowsOcrLanguage(chosen))
            ?? OcrEngine.TryCreateFromUserProfileLanguages();
    }

    private static System.Collections.Generic.IReadOnlyList<string> ProfileLanguages()
    {
        try
        {
            return Windows.System.UserProfile.GlobalizationPreferences.Languages.ToList();
        }
        catch (Exception)
        {
            return Array.Empty<string>();
        }
    }
}
