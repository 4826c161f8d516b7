/*
 * Imports scanned page images into a case as one PDF document. It first checks the page count,
 * section and image sizes. Then each page goes through the optional image processor and is checked
 * for a JPEG or PNG signature. Text recognition runs per page when requested and available. The
 * pages are composed into an A4-wide PDF, the PDF is written to the blob store, and a stored
 * document with the trimmed, length-limited recognized text is upserted. If the upsert fails, the
 * written blob is deleted again. Progress is reported through the stages Preparing, Recognizing,
 * Composing, Saving and Completed.
 */
using System.Security.Cryptography;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace GalneRen.Infrastructure.Export;

/// <summary>
/// Legt gescannte Seiten als ein PDF-Dokument in der Akte des Falls ab: Seiten aufbereiten,
/// optional Text erkennen, zu einem PDF zusammensetzen (eine Seite je Bild, A4-Breite) und
/// speichern. Der erkannte Text wird am Dokument abgelegt, damit die Suche ihn findet.
/// </summary>
public sealed class CaseFileScanService : ICaseFileScanService
{
    /// <summary>A4 width in points; each page keeps its image's aspect ratio.</summary>
    private const double PageWidth = 595.0;

    private readonly IDataStore _store;
    private readonly IDocumentBlobStore _blobs;
    private readonly IClock _clock;
    private readonly IImageTextRecognizer _recognizer;
    /// <summary>
    /// Optional; without it page images are used exactly as supplied.
    /// </summary>
    private readonly IScanImageProcessor? _processor;

    public CaseFileScanService(IDataStore store, IDocumentBlobStore blobs, IClock clock,
        IImageTextRecognizer recognizer, IScanImageProcessor? processor = null)
    {
        _store = store;
        _blobs = blobs;
        _clock = clock;
        _recognizer = recognizer;
        _processor = processor;
    }

    /// <summary>A recognizer that reports itself unavailable is never asked.</summary>
    public bool IsOcrAvailable => _recognizer is not ITextRecognitionAvailability availability || availability.IsAvailable;

    public IReadOnlyList<CaseFileSection> Sections => CaseFileScanTypes.Sections;

    public async Task<CaseFileScanResult> ImportScanAsync(
        Guid caseId,
        IReadOnlyList<ScannedPage> pages,
        CaseFileScanOptions options,
        IProgress<CaseFileScanProgress>? progress = null,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(pages);
        ArgumentNullException.ThrowIfNull(options);
        // All limits are checked before any image is processed. A null image is reported as too
        // large.
        if (pages.Count == 0) throw Failure(CaseFileErrorCodes.ScanNoPages);
        if (pages.Count > CaseFileScanLimits.MaxPages) throw Failure(CaseFileErrorCodes.ScanTooManyPages);
        if (!CaseFileScanTypes.Supports(options.Section)) throw Failure(CaseFileErrorCodes.ScanSectionUnsupported);
        if (pages.Any(p => p.Image is null || p.Image.LongLength > CaseFileScanLimits.MaxPageBytes))
            throw Failure(CaseFileErrorCodes.ScanImageTooLarge);

        // Preparing: each page is brought to the target size where a processor exists; the
        // rotation is applied while composing.
        var images = new List<byte[]>();
        var target = new ScanImageTarget(CaseFileScanLimits.MaxLongEdgePixels, CaseFileScanLimits.JpegQuality);
        // Progress reports the zero-based page index and the total page count.
        for (var i = 0; i < pages.Count; i++)
        {
            progress?.Report(new CaseFileScanProgress(CaseFileScanStage.Preparing, i, pages.Count));
            var page = pages[i];
            var image = _processor is null
                ? page.Image
                : await _processor.NormalizeAsync(page, target, ct).ConfigureAwait(false);
            // The check runs after normalization, so the processor's output must itself be JPEG or
            // PNG.
            if (!IsJpegOrPng(image)) throw Failure(CaseFileErrorCodes.ScanImageUnsupported);
            images.Add(image);
        }

        // With OCR off the status is Skipped, with no recognizer available it is Unavailable.
        // Otherwise it starts as NoTextFound and becomes Recognized once any page yields text.
        var status = !options.RunOcr ? CaseFileScanOcrStatus.Skipped
            : !IsOcrAvailable ? CaseFileScanOcrStatus.Unavailable
            : CaseFileScanOcrStatus.NoTextFound;
        var texts = new List<string>();
        if (status == CaseFileScanOcrStatus.NoTextFound)
        {
            for (var i = 0; i < images.Count; i++)
            {
                progress?.Report(new CaseFileScanProgress(CaseFileScanStage.Recognizing, i, images.Count));
                var text = await _recognizer.RecognizeAsync(images[i], ct).ConfigureAwait(false);
                // Blank results are dropped, so the text count can be lower than the page count.
                if (!string.IsNullOrWhiteSpace(text)) texts.Add(text.Trim());
            }
            if (texts.Count > 0) status = CaseFileScanOcrStatus.Recognized;
        }

        progress?.Report(new CaseFileScanProgress(CaseFileScanStage.Composing, 0, 1));
        // Rotations are taken from the original pages in the same order as the images.
        var pdf = Compose(images, pages.Select(p => p.RotationDegrees).ToList());

        progress?.Report(new CaseFileScanProgress(CaseFileScanStage.Saving, 0, 1));
        // Without a display name the title is a localized default containing today's short date in
        // the current culture.
        var title = string.IsNullOrWhiteSpace(options.DisplayName)
            ? CoreStrings.Format("CaseFile_ScanDefaultName", _clock.Today.ToString("d", System.Globalization.CultureInfo.CurrentCulture))
            : options.DisplayName.Trim();
        var blob = await _blobs.WriteAsync(pdf, "pdf", ct).ConfigureAwait(false);
        // Page texts are joined by blank lines. Empty text is stored as null and longer text is
        // cut to MaxExtractedLength characters.
        var extracted = string.Join("\n\n", texts);
        var document = new StoredDocument
        {
            CaseId = caseId,
            DocumentTypeId = CaseFileScanTypes.DocumentTypeFor(options.Section),
            ProfileId = CaseFileScanTypes.ProfileId,
            Title = title,
            GeneratedAt = _clock.Now,
            Status = DocumentStatusLevel.Final,
            ExtractedText = extracted.Length == 0 ? null
                : extracted.Length > CaseFileScanLimits.MaxExtractedLength ? extracted[..CaseFileScanLimits.MaxExtractedLength] : extracted,
            Files =
            [
                new StoredDocumentFile
                {
                    Format = ExportFormat.Pdf,
                    FileName = FileNameBuilder.Sanitize(title) + ".pdf",
                    BlobName = blob,
                    MimeType = "application/pdf",
                    SizeBytes = pdf.LongLength,
                    ContentSha256 = Convert.ToHexStringLower(SHA256.HashData(pdf)),
                },
            ],
        };
        // If saving the document fails, the blob is deleted with CancellationToken.None, so the
        // cleanup still runs after a cancellation; the error is then rethrown.
        try
        {
            await _store.StoredDocuments.UpsertAsync(document, ct).ConfigureAwait(false);
        }
        catch
        {
            await _blobs.DeleteAsync(blob, CancellationToken.None).ConfigureAwait(false);
            throw;
        }

        progress?.Report(new CaseFileScanProgress(CaseFileScanStage.Completed, 1, 1));
        return new CaseFileScanResult(document, pages.Count, status, texts.Count);
    }

    /// <summary>One PDF page per image, turned by the page's rotation (quarter turns).</summary>
    private static byte[] Compose(IReadOnlyList<byte[]> images, IReadOnlyList<int> rotations)
    {
        using var pdf = new PdfDocument();
        for (var i = 0; i < images.Count; i++)
        {
            using var stream = new MemoryStream(images[i]);
            using var image = XImage.FromStream(stream);
            // Integer division keeps whole quarter turns and maps negatives into 0–3. For example,
            // -90 gives -1, then (-1 + 4) % 4 = 3, and 45 gives 0.
            var turns = ((rotations[i] / 90) % 4 + 4) % 4;
            var sideways = turns % 2 == 1;
            // For a quarter or three-quarter turn, width and height swap, so the page takes the
            // turned image's proportions.
            var (w, h) = sideways ? (image.PointHeight, image.PointWidth) : (image.PointWidth, image.PointHeight);
            var page = pdf.AddPage();
            page.Width = XUnit.FromPoint(PageWidth);
            // The height keeps the aspect ratio. An upright 1000×1414-point image gives a page of
            // 595 × about 841.3 points.
            page.Height = XUnit.FromPoint(PageWidth * h / w);
            using var gfx = XGraphics.FromPdfPage(page);
            var scale = PageWidth / w;
            // Drawing centred on the page's middle after the rotation fills the page exactly. A
            // 1414×1000 image turned once has scale 0.595 and is drawn 841.3×595 before turning.
            gfx.TranslateTransform(page.Width.Point / 2, page.Height.Point / 2);
            gfx.RotateTransform(turns * 90);
            var drawW = image.PointWidth * scale;
            var drawH = image.PointHeight * scale;
            gfx.DrawImage(image, -drawW / 2, -drawH / 2, drawW, drawH);
        }
        using var output = new MemoryStream();
        pdf.Save(output);
        return output.ToArray();
    }

    private static bool IsJpegOrPng(byte[] image)
        => image.Length > 4
           && ((image[0] == 0xFF && image[1] == 0xD8) || (image[0] == 0x89 && image[1] == (byte)'P' && image[2] == (byte)'N' && image[3] == (byte)'G'));

    private static CaseFileOperationException Failure(string code) => new(code, CoreStrings.Get(code));
}
