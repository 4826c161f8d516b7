/*
 * Turns a document model into A4 PDF bytes. Render first masks text blockers and registers the
 * font, then passes every block, top to bottom, through one PageWriter. The writer keeps a
 * vertical cursor on the current page and opens a new page whenever the next line, row or image
 * would cross the bottom limit. Footers are drawn only at the end, by Finish, which reopens each
 * page, because the page count for "Page X of Y" is known only once all content is laid out.
 * Metadata comes from the masked model and is set after layout; the PDF is then saved into memory.
 */
namespace GalneRen.Infrastructure.Export.Rendering;

using System.Globalization;

using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;

using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

/// <summary>
/// Renders GalneRen documents as PDF on A4 with the embedded Open Sans: title block, sections with headings,
/// paragraphs, lists, fields, tables, ink drawings and signatures, and on every page a footer with the
/// verification QR code and "Page X of Y". Text blockers are masked before anything is drawn; a masked run
/// prints as a black bar of fixed width.
/// </summary>
public sealed class PdfRenderer : IDocumentRenderer
{
    public IReadOnlySet<ExportFormat> SupportedFormats { get; } = new HashSet<ExportFormat> { ExportFormat.Pdf };

    /// <summary>
    /// A custom date format takes its ':' from the culture's time separator, so fixing the culture
    /// keeps signature timestamps independent of the server's culture.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    public byte[] Render(DocumentModel source, ExportFormat format)
    {
        // Textsperrung gilt in allen Formaten gleich.
        DocumentModel model = TextBlockerRedaction.MaskDocument(source);
        // This must run before the PageWriter below is constructed, because its font properties
        // create Open Sans XFonts in their initializers.
        OpenSansFontResolver.EnsureRegistered();

        var document = new PdfDocument();
        // Constructing the writer already adds the first page with the cursor at the top margin,
        // so the title block starts on page one.
        using (var writer = new PageWriter(document))
        {
            // The pattern also rejects null, so a missing or empty organization name prints
            // nothing rather than an empty grey line.
            if (model.Branding?.OrganizationName is { Length: > 0 } org)
            {
                writer.Text([(org, writer.Body)], PageWriter.Grey);
            }

            if (model.Status == DocumentStatusLevel.Draft)
            {
                writer.Text([(CoreStrings.Get("Doc_DraftBanner"), writer.Bold)], PageWriter.Red);
            }

            writer.Text([(model.Title, writer.Title)], XBrushes.Black);
            // The meta line comes from the Word renderer, so both formats describe the document in
            // the same words.
            writer.Text([(DocxRenderer.MetaLine(model), writer.Small)], PageWriter.Grey);
            writer.Space(6);

            foreach (DocumentSection section in model.Sections)
            {
                // A section without a heading flows straight on from the previous section's
                // blocks, with no added space.
                if (!string.IsNullOrWhiteSpace(section.Heading))
                {
                    writer.Space(10);
                    // keepWithNext reserves three line heights, so a heading near the page bottom
                    // moves to the next page instead of standing alone.
                    writer.Text([(section.Heading, writer.Heading)], XBrushes.Black, keepWithNext: true);
                    writer.Space(3);
                }

                foreach (DocumentBlock block in section.Blocks)
                {
                    // The language is passed through only for the placeholder text shown when an
                    // image cannot be prepared.
                    WriteBlock(writer, block, model.Language);
                }
            }

            if (model.Signatures.Count > 0)
            {
                WriteSignatures(writer, model.Signatures, model.Language);
            }

            // Finish must follow all content, since it counts the pages, and must precede disposal
            // of the writer, since it draws on every page.
            writer.Finish(model.Identification);
        }

        SetInfo(document, model);
        using var stream = new MemoryStream();
        // The second argument leaves the MemoryStream open, so ToArray can still read it
        // afterwards.
        document.Save(stream, false);
        return stream.ToArray();
    }

    /// <summary>
    /// Number, version and checksum of an identification as one keywords line for file metadata (PDF, Word,
    /// Excel), so a file can be matched to its record without opening it.
    /// </summary>
    public static string IdentificationKeywords(DocumentIdentification identification) =>
        string.Join("; ",
            identification.Number,
            "Version " + identification.Version.ToString(CultureInfo.InvariantCulture),
            "SHA-256 " + identification.ContentSha256);

    private static void WriteBlock(PageWriter writer, DocumentBlock block, string language)
    {
        // Block types not matched below fall through the switch and leave nothing in the PDF, not
        // even a placeholder.
        switch (block)
        {
            case ParagraphBlock paragraph:
                // Emphasis sets the whole paragraph in italic; there is no mixed styling within
                // one paragraph.
                writer.Text([(paragraph.Text, paragraph.Emphasis ? writer.Italic : writer.Body)], XBrushes.Black);
                writer.Space(4);
                break;
            case BulletListBlock list:
                foreach (string item in list.Items)
                {
                    // With indent 14, the bullet sits at Left + 14/3 (about 4.7 pt) and the text
                    // at Left + 14. Wrap gets a width 14 pt narrower, so continuation lines keep
                    // the indent.
                    writer.Text([(item, writer.Body)], XBrushes.Black, indent: 14, bullet: "•");
                }

                writer.Space(4);
                break;
            case KeyValueBlock keyValue:
                foreach (KeyValuePair<string, string> pair in keyValue.Pairs)
                {
                    // Key and value are two runs in different fonts wrapped as one line. That
                    // line's height comes from the taller of the two fonts.
                    writer.Text([(pair.Key + ": ", writer.Bold), (pair.Value, writer.Body)], XBrushes.Black);
                }

                writer.Space(4);
                break;
            case TableBlock table:
                if (!string.IsNullOrWhiteSpace(table.Caption))
                {
                    writer.Text([(table.Caption!, writer.SmallItalic)], XBrushes.Black, keepWithNext: true);
                }

                writer.Table(table);
                writer.Space(8);
                break;
            case PageBreakBlock:
                // This always opens a fresh page. Unlike KeepTogether, it does not check whether
                // the current page is still empty.
                writer.NewPage();
                break;
            case ImageBlock image:
                // If the PNG cannot be prepared for ink drawings, a grey placeholder line stands
                // in its place and no extra space follows.
                if (DocumentImageSource.TryPrepare(image.Png, DocumentImageSource.InkContext, out DocumentImage prepared))
                {
                    (double width, double height) = image.FitPoints(PageWriter.ContentWidth, ImageBlock.MaxHeightPoints);
                    // FitPoints has already scaled the image to at most the content width and
                    // ImageBlock.MaxHeightPoints, so only a page break can still move it.
                    writer.Image(prepared.Bytes, width, height);
                    writer.Space(4);
                }
                else
                {
                    writer.Text([(DocumentImageSource.Placeholder(language), writer.SmallItalic)], PageWriter.Grey);
                }

                break;
        }
    }

    private static void WriteSignatures(PageWriter writer, IReadOnlyList<SignatureField> signatures, string language)
    {
        writer.Space(16);
        foreach (SignatureField signature in signatures)
        {
            DocumentImage image = default;
            // An image is drawn only when the signature has one and it can be prepared. In every
            // other case width and height stay 0, and KeepTogether then reserves only the 50 pt
            // for the line and caption.
            bool drawn = signature.HasImage && DocumentImageSource.TryPrepare(signature.ImagePng, DocumentImageSource.SignatureContext, out image);
            (double width, double height) = drawn
                ? SignatureImageLayout.Fit(image.Bytes, XUnit.FromCentimeter(6.5).Point, XUnit.FromCentimeter(2.2).Point)
                : (0d, 0d);

            // Image, line and caption stay together on one page.
            writer.KeepTogether(height + 50);
            if (drawn)
            {
                writer.Image(image.Bytes, width, height);
            }
            else if (signature.HasImage)
            {
                // The signature has an image that could not be prepared, so a placeholder is shown
                // instead of blank signing space.
                writer.Text([(DocumentImageSource.Placeholder(language), writer.SmallItalic)], PageWriter.Grey);
            }
            else
            {
                // Room to sign by hand above the line.
                writer.Space(28);
            }

            writer.Text([("____________________________", writer.Body)], XBrushes.Black);
            // The caption is built as caption, then " – " and the name if one is set, then ", "
            // and the timestamp if one is set. Any part that is missing is simply left out.
            string line = SignatureImageLayout.Caption(signature);
            if (signature.Name is { Length: > 0 } name)
            {
                line += " – " + name;
            }

            if (signature.SignedAt is { } signedAt)
            {
                // ToLocalTime uses the time zone of the machine that renders the PDF.
                line += ", " + signedAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm", De);
            }

            writer.Text([(line, writer.Footer)], PageWriter.Grey);
            writer.Space(12);
        }
    }

    private static void SetInfo(PdfDocument document, DocumentModel model)
    {
        // The model is already masked, so no hidden text reaches the metadata.
        document.Info.Title = model.Title;
        // When no author is set, the creator stands in for it.
        document.Info.Author = model.Metadata.Author ?? model.Metadata.Creator;
        // Subject and Keywords are assigned only when a value exists; otherwise the PdfDocument's
        // own values stay.
        if (model.Metadata.Subject is { } subject)
        {
            document.Info.Subject = subject;
        }

        document.Info.Creator = model.Metadata.Creator;
        if (model.Identification is { } identification)
        {
            document.Info.Keywords = IdentificationKeywords(identification);
        }
    }

    /// <summary>
    /// Lays text, tables and images down the pages: wraps at word boundaries, starts a new page when the next
    /// line, table row or image does not fit, and draws the footers once the page count is known.
    /// </summary>
    private sealed class PageWriter : IDisposable
    {
        // A4 with 2 cm margins; the bottom margin leaves room for the identification footer.
        public const double ContentWidth = 595.28 - 2 * Left;
        /// <summary>
        /// 56.69 pt is 2 cm (1 cm ≈ 28.35 pt). On A4's 595.28 pt width this leaves ContentWidth ≈
        /// 481.9 pt.
        /// </summary>
        private const double Left = 56.69;
        private const double Top = 56.69;
        /// <summary>
        /// Content stops at 731.89 pt. The footer begins 20 pt below that, and the 110 pt band
        /// holds the rule, the 1.9 cm QR code and the page label.
        /// </summary>
        private const double Bottom = 841.89 - 110;
        private const double CellPadding = 4;

        public static readonly XBrush Grey = new XSolidBrush(XColor.FromArgb(0x66, 0x66, 0x66));
        public static readonly XBrush Red = new XSolidBrush(XColor.FromArgb(0xB2, 0x22, 0x22));
        private static readonly XPen Rule = new(XColor.FromArgb(0xCC, 0xCC, 0xCC), 0.5);
        private static readonly XBrush HeaderShade = new XSolidBrush(XColor.FromArgb(0xF2, 0xF2, 0xF2));

        private readonly PdfDocument _document;
        /// <summary>
        /// Every XImage created for drawing is collected here so Dispose can release them together.
        /// </summary>
        private readonly List<XImage> _images = [];
        /// <summary>
        /// This is set by the NewPage call in the constructor, so it is never null while content is
        /// written.
        /// </summary>
        private XGraphics _gfx = null!;
        /// <summary>
        /// Top edge of the next line on the current page, in points from the page top.
        /// </summary>
        private double _y;

        public PageWriter(PdfDocument document)
        {
            _document = document;
            NewPage();
        }

        public XFont Title { get; } = new(OpenSansFontResolver.FamilyName, 16, XFontStyleEx.Bold);
        public XFont Heading { get; } = new(OpenSansFontResolver.FamilyName, 13, XFontStyleEx.Bold);
        public XFont Body { get; } = new(OpenSansFontResolver.FamilyName, 10);
        public XFont Bold { get; } = new(OpenSansFontResolver.FamilyName, 10, XFontStyleEx.Bold);
        public XFont Italic { get; } = new(OpenSansFontResolver.FamilyName, 10, XFontStyleEx.Italic);
        public XFont Small { get; } = new(OpenSansFontResolver.FamilyName, 9);
        public XFont SmallBold { get; } = new(OpenSansFontResolver.FamilyName, 9, XFontStyleEx.Bold);
        public XFont SmallItalic { get; } = new(OpenSansFontResolver.FamilyName, 9, XFontStyleEx.Italic);
        public XFont Footer { get; } = new(OpenSansFontResolver.FamilyName, 7.5);

        public void NewPage()
        {
            // The previous page's graphics are closed before the next page opens. The null check
            // covers the first call from the constructor.
            _gfx?.Dispose();
            PdfPage page = _document.AddPage();
            page.Size = PageSize.A4;
            _gfx = XGraphics.FromPdfPage(page);
            _y = Top;
        }

        /// <summary>Vertical space; dropped at the top of a page.</summary>
        public void Space(double points)
        {
            // At the top of a fresh page, spacing is skipped, so a page break never leaves a gap
            // above the first line.
            if (_y > Top)
            {
                _y += points;
            }
        }

        /// <summary>Starts a new page unless <paramref name="height"/> still fits on this one.</summary>
        public void KeepTogether(double height)
        {
            // The `_y > Top` check means an item taller than a whole page is placed on the fresh
            // page as it is, instead of causing one break after another.
            if (_y + height > Bottom && _y > Top)
            {
                NewPage();
            }
        }

        public void Text(IReadOnlyList<(string Text, XFont Font)> runs, XBrush brush, double indent = 0, string? bullet = null, bool keepWithNext = false)
        {
            List<List<(string Text, XFont Font, double X)>> lines = Wrap(runs, ContentWidth - indent);
            for (int i = 0; i < lines.Count; i++)
            {
                // An empty wrapped line (from a blank line in the text) takes the height of the
                // first run's font. This requires runs to hold at least one entry.
                double height = LineHeight(lines[i], runs[0].Font);
                // A heading or caption keeps at least one following line with it.
                KeepTogether(keepWithNext ? height * 3 : height);
                // The bullet goes only on the first wrapped line; later lines just keep the
                // indent.
                if (i == 0 && bullet is not null)
                {
                    // The bullet is placed on the same baseline as the text: the top of the line
                    // plus the font's ascent.
                    _gfx.DrawString(bullet, runs[0].Font, brush, Left + indent / 3, _y + Ascent(runs[0].Font), XStringFormats.BaseLineLeft);
                }

                DrawLine(lines[i], brush, Left + indent, _y);
                _y += height;
            }
        }

        public void Image(byte[] bytes, double width, double height)
        {
            // The read-only MemoryStream wraps the prepared bytes without copying them into a new
            // buffer.
            XImage image = XImage.FromStream(new MemoryStream(bytes, writable: false));
            // The image is kept until the document is written.
            _images.Add(image);
            // The break is checked before drawing, so an image is never split across the bottom
            // limit unless it is taller than a page.
            KeepTogether(height);
            _gfx.DrawImage(image, Left, _y, width, height);
            _y += height;
        }

        /// <summary>
        /// Equal column widths, a shaded header row that repeats on each page, rows padded to the header's
        /// column count or cut to it.
        /// </summary>
        public void Table(TableBlock table)
        {
            // A table without columns still gets one column, which avoids dividing by zero; its
            // header is then a single empty cell.
            int columns = Math.Max(1, table.Columns.Count);
            double columnWidth = ContentWidth / columns;
            List<string> header = Enumerable.Range(0, columns).Select(c => c < table.Columns.Count ? table.Columns[c] : string.Empty).ToList();
            // Room for the header plus about one more row is reserved, so a table never starts
            // with a header alone at the page bottom.
            KeepTogether(RowHeight(header, columnWidth, SmallBold) * 2);
            Row(header, columnWidth, SmallBold, shaded: true);
            foreach (IReadOnlyList<string> source in table.Rows)
            {
                // Rows longer than the header are cut, and shorter ones are padded with empty
                // cells. A null cell prints as empty.
                List<string> cells = Enumerable.Range(0, columns).Select(c => c < source.Count ? source[c] ?? string.Empty : string.Empty).ToList();
                // A row that does not fit moves to a new page, which first repeats the shaded
                // header.
                if (_y + RowHeight(cells, columnWidth, Small) > Bottom)
                {
                    NewPage();
                    Row(header, columnWidth, SmallBold, shaded: true);
                }

                Row(cells, columnWidth, Small, shaded: false);
            }
        }

        /// <summary>Draws every page's footer: identification block with QR code, then "Page X of Y".</summary>
        public void Finish(DocumentIdentification? identification)
        {
            // The last page's graphics are closed here because that page is reopened in append
            // mode below.
            _gfx.Dispose();
            XImage? qr = null;
            if (identification is not null
                && DocumentImageSource.TryPrepare(IdentificationQr.Png(identification, 4), "identification", out DocumentImage code))
            {
                qr = XImage.FromStream(new MemoryStream(code.Bytes, writable: false));
                _images.Add(qr);
            }

            for (int i = 0; i < _document.PageCount; i++)
            {
                using XGraphics gfx = XGraphics.FromPdfPage(_document.Pages[i], XGraphicsPdfPageOptions.Append);
                // The footer starts 20 pt below the content limit: first the rule, the QR code and
                // the text beside it, then the page label.
                double y = Bottom + 20;
                if (identification is not null)
                {
                    gfx.DrawLine(Rule, Left, y, Left + ContentWidth, y);
                    // The QR code is a 1.9 cm square, about 53.9 pt.
                    double size = XUnit.FromCentimeter(1.9).Point;
                    if (qr is not null)
                    {
                        gfx.DrawImage(qr, Left, y + 4, size, size);
                    }

                    double textY = y + 8;
                    var lines = new List<string> { IdentificationQr.Summary(identification), IdentificationQr.ChecksumLine(identification) };
                    if (!string.IsNullOrEmpty(identification.VerificationUrl))
                    {
                        lines.Add(identification.VerificationUrl);
                    }

                    foreach (string line in lines)
                    {
                        // The page's own graphics are passed in because _gfx is already disposed.
                        // The text wraps in the width left beside the QR code plus an 8 pt gap.
                        foreach (List<(string Text, XFont Font, double X)> wrapped in Wrap([(line, Footer)], ContentWidth - size - 8, gfx))
                        {
                            DrawLine(wrapped, Grey, Left + size + 8, textY, gfx);
                            textY += Footer.GetHeight();
                        }
                    }

                    // The page label moves below the QR block. With an identification it sits at
                    // Bottom + 20 + 53.9 + 8; without one it sits at Bottom + 20.
                    y += size + 8;
                }

                string page = $"{CoreStrings.Get("Doc_Page")} {i + 1} {CoreStrings.Get("Doc_PageOf")} {_document.PageCount}";
                gfx.DrawString(page, Footer, Grey, new XRect(Left, y, ContentWidth, Footer.GetHeight()), XStringFormats.TopCenter);
            }
        }

        public void Dispose()
        {
            // Finish has already closed the last page's graphics.
            _gfx.Dispose();
            foreach (XImage image in _images)
            {
                image.Dispose();
            }
        }

        /// <summary>
        /// All cells share the height of the tallest one. Each cell's shading is drawn first, then
        /// its text, then its border, so the border stays visible on top of the shading.
        /// </summary>
        private void Row(List<string> cells, double columnWidth, XFont font, bool shaded)
        {
            double height = RowHeight(cells, columnWidth, font);
            for (int c = 0; c < cells.Count; c++)
            {
                double x = Left + c * columnWidth;
                if (shaded)
                {
                    _gfx.DrawRectangle(HeaderShade, x, _y, columnWidth, height);
                }

                double y = _y + CellPadding;
                foreach (List<(string Text, XFont Font, double X)> line in Wrap([(cells[c], font)], columnWidth - 2 * CellPadding))
                {
                    DrawLine(line, XBrushes.Black, x + CellPadding, y);
                    y += font.GetHeight();
                }

                _gfx.DrawRectangle(Rule, x, _y, columnWidth, height);
            }

            _y += height;
        }

        /// <summary>
        /// Example: with cells that wrap to 1 and 3 lines, the row is 3 × the font height + 8 pt of
        /// padding.
        /// </summary>
        private double RowHeight(List<string> cells, double columnWidth, XFont font) =>
            cells.Max(cell => Wrap([(cell, font)], columnWidth - 2 * CellPadding).Count) * font.GetHeight() + 2 * CellPadding;

        /// <summary>
        /// Greedy word wrap over runs of different fonts; a line break in the text starts a new line, and a word
        /// wider than the line stands on a line of its own.
        /// </summary>
        private List<List<(string Text, XFont Font, double X)>> Wrap(IReadOnlyList<(string Text, XFont Font)> runs, double width, XGraphics? gfx = null)
        {
            gfx ??= _gfx;
            // The result starts with one empty line, so empty or null text still yields one line
            // and Text advances the cursor by one line height.
            var lines = new List<List<(string Text, XFont Font, double X)>> { new() };
            double x = 0;
            foreach ((string text, XFont font) in runs)
            {
                // Each line break in the text starts a new line at x = 0, even inside a single
                // run.
                string[] paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Split('\n');
                for (int p = 0; p < paragraphs.Length; p++)
                {
                    if (p > 0)
                    {
                        lines.Add([]);
                        x = 0;
                    }

                    double space = Measure(gfx, " ", font);
                    string[] words = paragraphs[p].Split(' ');
                    for (int w = 0; w < words.Length; w++)
                    {
                        // Example: ("Name: ", Bold) followed by ("Value", Body). The trailing
                        // empty word makes "Name:" add a space after its width, so "Value" starts
                        // one space further on. A doubled space between words adds no extra width.
                        if (words[w].Length == 0)
                        {
                            // Runs of spaces collapse; a run starting with a space keeps it apart from the one before.
                            x += w == 0 && x > 0 ? space : 0;
                            continue;
                        }

                        double wordWidth = Measure(gfx, words[w], font);
                        // The `x > 0` check keeps a word wider than the whole line on an empty
                        // line instead of starting yet another line.
                        if (x > 0 && x + wordWidth > width)
                        {
                            lines.Add([]);
                            x = 0;
                        }

                        // Each word keeps its x offset from the line start; DrawLine adds the left
                        // edge when drawing.
                        lines[^1].Add((words[w], font, x));
                        x += wordWidth + (w < words.Length - 1 ? space : 0);
                    }
                }
            }

            return lines;
        }

        /// <summary>A masked run ("████") is measured and drawn as a bar as wide as "MMMM".</summary>
        private static double Measure(XGraphics gfx, string word, XFont font) =>
            gfx.MeasureString(word.Replace(TextBlockerRedaction.Placeholder, "MMMM"), font).Width;

        private void DrawLine(List<(string Text, XFont Font, double X)> line, XBrush brush, double left, double top, XGraphics? gfx = null)
        {
            gfx ??= _gfx;
            // One baseline is used for the whole line, set by the largest ascent among its runs,
            // so mixed fonts line up on it.
            double baseline = top + (line.Count == 0 ? 0 : line.Max(w => Ascent(w.Font)));
            foreach ((string text, XFont font, double x) in line)
            {
                double cursor = left + x;
                // Splitting on the masking placeholder leaves the visible text between masks. Each
                // gap between pieces is drawn as a black bar.
                string[] segments = text.Split(TextBlockerRedaction.Placeholder);
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i].Length > 0)
                    {
                        gfx.DrawString(segments[i], font, brush, cursor, baseline, XStringFormats.BaseLineLeft);
                        cursor += gfx.MeasureString(segments[i], font).Width;
                    }

                    if (i < segments.Length - 1)
                    {
                        // The bar uses the same "MMMM" width as Measure, so the drawn width
                        // matches the width Wrap reserved for it.
                        double bar = gfx.MeasureString("MMMM", font).Width;
                        // The bar starts at the font's ascent above the baseline and is 80% of the
                        // line height tall.
                        gfx.DrawRectangle(XBrushes.Black, cursor, baseline - Ascent(font), bar, font.GetHeight() * 0.8);
                        cursor += bar;
                    }
                }
            }
        }

        private static double LineHeight(List<(string Text, XFont Font, double X)> line, XFont fallback) =>
            line.Count == 0 ? fallback.GetHeight() : line.Max(w => w.Font.GetHeight());

        /// <summary>
        /// Font units are scaled to points. For example, an ascent of 800 of 1000 units in a 10 pt
        /// font rises 8 pt above the baseline.
        /// </summary>
        private static double Ascent(XFont font) => font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm;
    }
}
