using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Core.Abstractions;
using TesseractOCR;
using TesseractOCR.Enums;
using TesseractPix = TesseractOCR.Pix.Image;

namespace GalneRen.Desktop.Services;

/// <summary>
/// <see cref="IImageTextRecognizer"/> backed by <c>TesseractOCR</c> with German and
/// English traineddata from the <c>tessdata</c> folder beside the application.
///
/// The engine is local and fully offline. When the runtime or the data files can't
/// be loaded, recognition drops to null — the user types the name by hand, no error.
/// </summary>
public sealed class TesseractImageTextRecognizer : IImageTextRecognizer
{
    private const string Languages = "deu+eng";

    private readonly string _dataPath;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private bool _probed;      // try once: a missing engine stays missing
    private bool _available;

    public TesseractImageTextRecognizer()
    {
        _dataPath = Path.Combine(AppContext.BaseDirectory, "tessdata");
    }

    public async Task<string?> RecognizeAsync(byte[] image, CancellationToken ct = default)
    {
        if (image is null || image.Length == 0)
        {
            return null;
        }

        // One page at a time — tesseract isn't safe to drive concurrently through TesseractOCR.
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            if (_probed && !_available)
            {
                return null;
            }

            var text = Recognize(image);
            _probed = true;
            _available = true;
            return string.IsNullOrWhiteSpace(text) ? null : text;
        }
        catch (Exception)
        {
            _probed = true;
            _available = false;
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    private string Recognize(byte[] image)
    {
        using var engine = new Engine(_dataPath, Languages, EngineMode.LstmOnly);
        using var pix = TesseractPix.LoadFromMemory(image);
        using var page = engine.Process(pix);
        return page.Text;
    }
}
