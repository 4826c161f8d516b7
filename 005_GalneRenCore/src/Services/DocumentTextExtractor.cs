using GalneRen.Core.Abstractions;

namespace GalneRen.Core.Services;

/// <summary>
/// Extrahiert lesbaren Text aus hochgeladenen Anhängen (PDF und Bild) lokal, damit der eigentliche
/// Inhalt statt eines nackten Dateinamens weitergegeben werden kann. Ob eine Datei als PDF oder Bild
/// behandelt wird, entscheiden der MIME-Type oder die Signaturbytes. Eine PDF wird seitenweise gerendert
/// (max. <see cref="MaxPdfPages"/>), jede Seite per <see cref="IImageTextRecognizer"/> erkannt, das
/// Ergebnis auf <see cref="MaxExtractedLength"/> gekappt. Fehlende Engine/kaputte Datei → <c>null</c>
/// ('nichts extrahieren'), nie eine Exception in den Aufrufer.
/// </summary>
public sealed class DocumentTextExtractor(IImageTextRecognizer recognizer, IPdfRasterizer rasterizer) : IDocumentTextExtractor
{
    /// <summary>
    /// Caps the joined text from all pages, not each page; the page loop stops once this many
    /// characters are collected.
    /// </summary>
    private const int MaxExtractedLength = 200000;
    private const int MaxPdfPages = 30;

    /// <summary>
    /// Never throws to the caller: empty input, an unknown type or any failure all yield null.
    /// </summary>
    public async Task<string?> ExtractAsync(byte[] content, string mimeType, CancellationToken ct = default)
    {
        try
        {
            if (content == null || content.Length == 0)
                return null;

            // PDF is checked before image, so a file whose MIME type contains "pdf" is never sent
            // straight to the recognizer as an image.
            if (IsPdf(content, mimeType))
                return Cap(await ExtractFromPdfAsync(content, ct).ConfigureAwait(false));

            if (IsImage(content, mimeType))
                return Cap(await SafeRecognizeAsync(content, ct).ConfigureAwait(false));

            return null;
        }
        catch
        {
            return null; // 'nichts extrahieren'
        }
    }

    private async Task<string?> ExtractFromPdfAsync(byte[] pdf, CancellationToken ct)
    {
        IReadOnlyList<byte[]> pages;
        try
        {
            // The page limit is handed to the rasterizer, so a 100-page PDF renders at most 30
            // pages.
            pages = await rasterizer.RenderPagesAsync(pdf, MaxPdfPages, ct).ConfigureAwait(false);
        }
        catch
        {
            return null; // kaputte/mit Passwort geschützte PDF – 'nichts extrahieren'
        }

        if (pages.Count == 0)
            return null;

        var sb = new System.Text.StringBuilder();
        foreach (var page in pages)
        {
            // Cancellation is checked between pages; SafeRecognizeAsync swallows exceptions, so
            // this is where a cancel surfaces, and the outer catch then turns it into null.
            ct.ThrowIfCancellationRequested();
            var text = await SafeRecognizeAsync(page, ct).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Pages whose text is null or whitespace are skipped, so no empty lines appear
                // between recognized pages.
                if (sb.Length > 0)
                    sb.Append('\n');
                sb.Append(text);
            }
            // The check runs after appending, so the buffer may exceed the limit by one page; Cap
            // trims it afterwards.
            if (sb.Length >= MaxExtractedLength)
                break;
        }

        return sb.Length > 0 ? sb.ToString() : null;
    }

    // Erkennungsfehler/nicht verfügbare Engine einer Seite → Seite als 'nicht erkannt' überspringen statt
    // die gesamte Extraktion zu killen.
    private async Task<string?> SafeRecognizeAsync(byte[] image, CancellationToken ct)
    {
        try
        {
            return await recognizer.RecognizeAsync(image, ct).ConfigureAwait(false);
        }
        catch
        {
            return null;
        }
    }

    private static string? Cap(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return null;
        // Example: 250000 characters become the first 200000.
        return text.Length <= MaxExtractedLength ? text : text[..MaxExtractedLength];
    }

    // MIME-Type mit 'pdf' oder '%PDF'-Magic am Dateianfang.
    private static bool IsPdf(byte[] content, string mimeType)
    {
        // Any MIME type containing "pdf" counts, regardless of the bytes.
        if (mimeType?.Contains("pdf", StringComparison.OrdinalIgnoreCase) == true)
            return true;
        return content.Length >= 4 && content[0] == (byte)'%' && content[1] == (byte)'P' && content[2] == (byte)'D' && content[3] == (byte)'F';
    }

    private static bool IsImage(byte[] content, string mimeType)
    {
        if (mimeType?.StartsWith("image/", StringComparison.OrdinalIgnoreCase) == true)
            return true;
        // JPEG (FF D8 FF), PNG (89 50 4E 47), HEIC/HEIF ('ftyp' an Offset 4) — reiner Sniff ohne Library.
        if (content.Length >= 3 && content[0] == 0xFF && content[1] == 0xD8 && content[2] == 0xFF)
            return true;
        if (content.Length >= 8 && content[0] == 0x89 && content[1] == (byte)'P' && content[2] == (byte)'N' && content[3] == (byte)'G')
            return true;
        // Only the 'ftyp' marker at offset 4 is tested, so any file with that layout is treated as
        // an image, not just HEIC/HEIF.
        if (content.Length >= 12 && content[4] == (byte)'f' && content[5] == (byte)'t' && content[6] == (byte)'y' && content[7] == (byte)'p')
            return true;
        return false;
    }
}
