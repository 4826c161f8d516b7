/*
 * Turns the bytes of a case document into a CaseImportReadResult that holds paragraphs and tables,
 * or an error code. ReadAsync first rejects empty or oversized input. It then picks a reader by
 * the leading bytes in a fixed order: OLE, PDF, image, ZIP, and last plain text chosen by
 * extension or MIME type. PDFs and images go to the injected text extractor, ZIP packages are
 * probed for a Word or Excel part, and text is decoded and, for CSV, split into one table. Each
 * successful path ends in Result, which turns an empty document into NoText, and the listed parse
 * exceptions become Corrupt.
 */
using System.IO.Compression;
using System.Text;
using ClosedXML.Excel;
using DocumentFormat.OpenXml.Packaging;
using GalneRen.Core.Abstractions;
using GalneRen.Core.Services.CaseImport;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace GalneRen.Infrastructure.Import;

/// <summary>
/// Liest eine Fallunterlage in Absätze und Tabellen: Word (.docx) und Excel (.xlsx) direkt,
/// Text und CSV als Text, PDF und Bilder über die Texterkennung
/// (<see cref="IDocumentTextExtractor"/>). Das Format erkennt der Leser am Inhalt, die Endung
/// hilft nur, wo der Inhalt allein nicht reicht.
/// </summary>
public sealed class CaseImportDocumentReader : ICaseImportDocumentReader
{
    /// <summary>The same bound the import window applies before it hands the bytes over.</summary>
    public const long MaxBytes = 50L * 1024 * 1024;

    /// <summary>
    /// These MIME types are reported with Word and Excel results. They describe what the content
    /// turned out to be, not the type the caller passed in.
    /// </summary>
    private const string DocxMime = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
    private const string XlsxMime = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

    private readonly IDocumentTextExtractor _extractor;

    public CaseImportDocumentReader(IDocumentTextExtractor extractor)
    {
        _extractor = extractor;
    }

    public async Task<CaseImportReadResult> ReadAsync(byte[] content, string fileName, string? mimeType = null, CancellationToken ct = default)
    {
        if (content is null || content.Length == 0) return CaseImportReadResult.Failed(CaseImportReadError.Empty);
        if (content.LongLength > MaxBytes) return CaseImportReadResult.Failed(CaseImportReadError.TooLarge);
        // A null file name gives an empty extension. Lowercasing lets ".DOCX" and ".docx" take the
        // same branches.
        var extension = Path.GetExtension(fileName ?? string.Empty).ToLowerInvariant();

        try
        {
            // The extension is checked before any byte signature, so a file named .pages is
            // refused whatever its bytes contain.
            if (extension == ".pages") return CaseImportReadResult.Failed(CaseImportReadError.PagesNotSupported);
            // The bytes alone do not separate the two cases here, so the extension picks the
            // error: these bytes named report.docx give PasswordProtected, and named report.doc
            // give LegacyWordNotSupported.
            if (StartsWith(content, 0xD0, 0xCF, 0x11, 0xE0))
            {
                // An OLE file: an old Word document, or an Office file encrypted with a password.
                return CaseImportReadResult.Failed(extension is ".docx" or ".xlsx"
                    ? CaseImportReadError.PasswordProtected
                    : CaseImportReadError.LegacyWordNotSupported);
            }
            // PDF and image bytes are not parsed here. RecognizeAsync passes them on with the MIME
            // type found from the signature, not the caller's.
            if (StartsWith(content, (byte)'%', (byte)'P', (byte)'D', (byte)'F'))
                return await RecognizeAsync(content, "application/pdf", ct).ConfigureAwait(false);
            if (ImageMime(content) is { } imageMime)
                return await RecognizeAsync(content, imageMime, ct).ConfigureAwait(false);
            // Any ZIP container goes to ReadOfficeZip, which decides by the entries inside.
            if (StartsWith(content, (byte)'P', (byte)'K'))
                return ReadOfficeZip(content);
            // Plain text has no signature, so only here do extension and MIME type count. CSV
            // parsing applies for a .csv extension or a text/csv type, so notes.txt sent as
            // text/csv is read as CSV.
            if (extension is ".txt" or ".csv" || mimeType?.StartsWith("text/", StringComparison.OrdinalIgnoreCase) == true)
                return ReadText(content, extension == ".csv" || string.Equals(mimeType, "text/csv", StringComparison.OrdinalIgnoreCase));
            return CaseImportReadResult.Failed(CaseImportReadError.Unsupported);
        }
        catch (Exception ex) when (ex is InvalidDataException or OpenXmlPackageException or IOException
                                       or System.Xml.XmlException or FormatException or ArgumentException)
        {
            // Only these parse failures become Corrupt. Other exceptions, such as cancellation
            // raised by the extractor, reach the caller.
            return CaseImportReadResult.Failed(CaseImportReadError.Corrupt);
        }
    }

    /// <summary>
    /// Whatever text the extractor returns becomes one document marked as recognized by OCR. Empty
    /// text ends as NoText through Result.
    /// </summary>
    private async Task<CaseImportReadResult> RecognizeAsync(byte[] content, string mime, CancellationToken ct)
    {
        var text = await _extractor.ExtractAsync(content, mime, ct).ConfigureAwait(false);
        return Result(CaseImportDocument.FromText(text, recognizedByOcr: true), mime);
    }

    private static CaseImportReadResult ReadOfficeZip(byte[] content)
    {
        // The archive is opened only to look up entry names; the chosen reader opens the bytes
        // again on its own stream. If both parts exist, Word wins, and a ZIP with neither is
        // Unsupported.
        using var probe = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
        if (probe.GetEntry("word/document.xml") is not null) return Result(ReadDocx(content), DocxMime);
        if (probe.GetEntry("xl/workbook.xml") is not null) return Result(ReadXlsx(content), XlsxMime);
        return CaseImportReadResult.Failed(CaseImportReadError.Unsupported);
    }

    /// <summary>Top-level paragraphs and tables of the body in reading order.</summary>
    private static CaseImportDocument ReadDocx(byte[] content)
    {
        using var word = WordprocessingDocument.Open(new MemoryStream(content), false);
        var body = word.MainDocumentPart?.Document?.Body;
        var blocks = new List<CaseImportBlock>();
        if (body is null) return new CaseImportDocument(blocks);
        // Only direct children of the body are walked, so paragraphs and tables keep their
        // relative order. Other element kinds fall through the switch and are ignored.
        foreach (var element in body.ChildElements)
        {
            switch (element)
            {
                case W.Paragraph paragraph when !string.IsNullOrWhiteSpace(paragraph.InnerText):
                    blocks.Add(CaseImportBlock.Paragraph(paragraph.InnerText.Trim()));
                    break;
                case W.Table table:
                    // Each cell is its direct paragraphs joined by a space, so paragraphs "Street"
                    // and "12" give "Street 12". Rows whose cells are all empty are dropped, and a
                    // table with no rows left adds no block.
                    var rows = table.Elements<W.TableRow>()
                        .Select(r => (IReadOnlyList<string>)r.Elements<W.TableCell>()
                            .Select(c => string.Join(" ", c.Elements<W.Paragraph>().Select(p => p.InnerText.Trim())).Trim())
                            .ToList())
                        .Where(r => r.Any(c => c.Length > 0))
                        .ToList();
                    if (rows.Count > 0) blocks.Add(CaseImportBlock.FromTable(new CaseImportTable(rows)));
                    break;
            }
        }
        return new CaseImportDocument(blocks);
    }

    /// <summary>One table per worksheet, from its used range, with the cells as shown.</summary>
    private static CaseImportDocument ReadXlsx(byte[] content)
    {
        using var workbook = new XLWorkbook(new MemoryStream(content));
        var blocks = new List<CaseImportBlock>();
        foreach (var sheet in workbook.Worksheets)
        {
            // Sheets are read in workbook order. A sheet with no used cells gives null here and is
            // skipped.
            var used = sheet.RangeUsed();
            if (used is null) continue;
            // Rows span the full width of the used range, so blank cells stay as empty strings and
            // the columns stay aligned. GetFormattedString yields the text as the cell displays
            // it.
            var rows = used.Rows()
                .Select(r => (IReadOnlyList<string>)r.Cells().Select(c => c.GetFormattedString().Trim()).ToList())
                .Where(r => r.Any(c => c.Length > 0))
                .ToList();
            if (rows.Count > 0) blocks.Add(CaseImportBlock.FromTable(new CaseImportTable(rows)));
        }
        return new CaseImportDocument(blocks);
    }

    private static CaseImportReadResult ReadText(byte[] content, bool csv)
    {
        var text = Decode(content);
        if (!csv) return Result(CaseImportDocument.FromText(text), "text/plain");

        // Blank lines are removed before the separator is chosen, so the first non-blank line
        // decides. On a tie ';' wins: "a;b,c" counts 1 against 1 and picks ';', while "a,b,c"
        // picks ','.
        var lines = text.Replace("\r\n", "\n").Split('\n').Where(l => !string.IsNullOrWhiteSpace(l)).ToList();
        // The separator is the one the first line uses most: ';' in German spreadsheets, ',' elsewhere.
        var separator = lines.Count > 0 && lines[0].Count(c => c == ';') >= lines[0].Count(c => c == ',') ? ';' : ',';
        var rows = lines.Select(l => (IReadOnlyList<string>)SplitCsv(l, separator)).ToList();
        // With no lines there is no block, and Result reports that as NoText.
        return Result(new CaseImportDocument(rows.Count > 0 ? [CaseImportBlock.FromTable(new CaseImportTable(rows))] : []), "text/csv");
    }

    private static List<string> SplitCsv(string line, char separator)
    {
        var cells = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        // A quote toggles quoted mode, a doubled quote inside quotes is a literal quote, and a
        // separator splits only outside quotes. With ',', the line "a ""x""",b gives the cells a
        // "x" and b. Every cell is trimmed, quoted or not.
        for (var i = 0; i < line.Length; i++)
        {
            var c = line[i];
            if (c == '"' && quoted && i + 1 < line.Length && line[i + 1] == '"') { cell.Append('"'); i++; }
            else if (c == '"') quoted = !quoted;
            else if (c == separator && !quoted) { cells.Add(cell.ToString().Trim()); cell.Clear(); }
            else cell.Append(c);
        }
        // The last cell has no trailing separator, so it is added after the loop. This means an
        // empty line still yields one empty cell.
        cells.Add(cell.ToString().Trim());
        return cells;
    }

    /// <summary>UTF-8 unless the bytes are not valid UTF-8; then Latin-1, as older exports write it.</summary>
    private static string Decode(byte[] content)
    {
        try
        {
            // Invalid bytes throw instead of becoming replacement characters, and that throw
            // triggers the fallback. A leading BOM character is removed.
            return new UTF8Encoding(false, throwOnInvalidBytes: true).GetString(content).TrimStart('\uFEFF');
        }
        catch (DecoderFallbackException)
        {
            // Latin-1 maps every byte to a character, so this path cannot fail.
            return Encoding.Latin1.GetString(content);
        }
    }

    /// <summary>
    /// The MIME type is kept even with NoText, so the caller still learns what kind of content was
    /// read.
    /// </summary>
    private static CaseImportReadResult Result(CaseImportDocument document, string mime)
        => document.IsEmpty
            ? new CaseImportReadResult(null, CaseImportReadError.NoText, mime)
            : new CaseImportReadResult(document, CaseImportReadError.None, mime);

    private static string? ImageMime(byte[] c)
        => StartsWith(c, 0xFF, 0xD8, 0xFF) ? "image/jpeg"
            : StartsWith(c, 0x89, (byte)'P', (byte)'N', (byte)'G') ? "image/png"
            : StartsWith(c, (byte)'I', (byte)'I', 42, 0) || StartsWith(c, (byte)'M', (byte)'M', 0, 42) ? "image/tiff"
            : null;

    /// <summary>
    /// Content shorter than the signature never matches, so a one-byte file falls through every
    /// check without an index error.
    /// </summary>
    private static bool StartsWith(byte[] content, params byte[] magic)
        => content.Length >= magic.Length && content.AsSpan(0, magic.Length).SequenceEqual(magic);
}
