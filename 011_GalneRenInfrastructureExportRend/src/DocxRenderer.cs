/*
 * Builds a Word package in memory from a DocumentModel, in this order: an organization line, a
 * draft banner, the title, a meta line, the sections and their blocks, the signatures and an
 * identification footer, then the package properties. All visible text passes through Runs, which
 * splits it with TextBlockerRedaction and swaps hidden segments for black placeholder runs. Images
 * become image parts, and BuildDrawing references them by relationship id. AppendSignaturePage
 * reopens finished bytes and appends a signature page. The body's section properties stay its last
 * child.
 */
namespace GalneRen.Infrastructure.Export.Rendering;

using System.Globalization;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Export;

/// <summary>Renders GalneRen documents as accessible Word files (S3.16): real headings, lists and tables. Text blockers are redacted run by run.</summary>
public sealed class DocxRenderer : IDocumentRenderer
{
    /// <summary>
    /// The set holds only Docx, so this renderer accepts no other export format.
    /// </summary>
    public IReadOnlySet<ExportFormat> SupportedFormats { get; } = new HashSet<ExportFormat> { ExportFormat.Docx };

    /// <summary>
    /// Fixed German culture for the dd.MM.yyyy dates in MetaLine, whatever the current thread
    /// culture is.
    /// </summary>
    private static readonly CultureInfo De = CultureInfo.GetCultureInfo("de-DE");

    // Content width in points: A4 210 mm minus 2 × 25,4 mm margins. The tables span the full content
    // width in percent, the ink drawing is scaled to keep its aspect ratio within it.
    private const double ContentWidthPoints = 450;
    /// <summary>
    /// Twips are twentieths of a point. BuildTable splits this width evenly over the columns, and
    /// the footer grid (1300 + 8060) adds up to it.
    /// </summary>
    private const int ContentWidthTwips = 9360;

    // QR for the identification footer: small and uniform.
    private const double IdentificationQrCentimeters = 1.9;

    /// <summary>
    /// The format argument is not read. SupportedFormats already limits calls to Docx.
    /// </summary>
    public byte[] Render(DocumentModel model, ExportFormat format)
    {
        // The package is only complete in the stream once the WordprocessingDocument has been
        // disposed, so the stream must outlive the inner using block.
        using var stream = new MemoryStream();
        using (WordprocessingDocument word = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document, autoSave: true))
        {
            MainDocumentPart main = word.AddMainDocumentPart();
            main.Document = new Document();
            Body body = main.Document.AppendChild(new Body());

            // Skipped when Branding is null or the name is empty.
            if (model.Branding?.OrganizationName is { Length: > 0 } org)
            {
                body.AppendChild(Line(org, size: "22", color: "666666"));
            }

            if (model.Status == DocumentStatusLevel.Draft)
            {
                body.AppendChild(Line(CoreStrings.Get("Doc_DraftBanner"), size: "20", color: "B22222", bold: true));
            }

            body.AppendChild(Heading(model.Title, level: 1));
            // The meta line comes straight after the title, in small grey text.
            body.AppendChild(Line(MetaLine(model), size: "18", color: "666666"));

            foreach (DocumentSection section in model.Sections)
            {
                // A blank or whitespace heading gets no heading paragraph, but the section's
                // blocks are still written.
                if (!string.IsNullOrWhiteSpace(section.Heading))
                {
                    body.AppendChild(Heading(section.Heading!, level: 2));
                }

                foreach (DocumentBlock block in section.Blocks)
                {
                    // The language only picks the text of the image placeholder when an image
                    // cannot be prepared.
                    AppendBlock(body, block, model.Language);
                }
            }

            if (model.Signatures.Count > 0)
            {
                AppendSignatures(main, body, model.Signatures, model.Language);
            }

            // Verification footer on every page (secs. 7.6 and 9.1).
            if (model.Identification is { } identification)
            {
                // Runs after all body content. The footer creates or reuses the body's last
                // section properties, and anything appended afterwards would follow them.
                AppendIdentificationFooter(main, body, identification);
            }

            main.Document.Save();
            // The properties are set after Save, and disposing the package writes them.
            SetCoreProperties(word, model);
        }

        // Read only after the inner using has closed the package, so ToArray returns the complete
        // file.
        return stream.ToArray();
    }

    /// <summary>Appends a page with the signatures that carry an image to an existing Word file.</summary>
    public static byte[] AppendSignaturePage(byte[] docxBytes, IReadOnlyList<SignatureField> signatures)
    {
        // Signatures without an image are dropped entirely, so they get no line and no caption on
        // this page.
        List<SignatureField> withImage = signatures.Where(s => s.HasImage).ToList();
        if (withImage.Count == 0)
        {
            // With nothing to add, the input array itself is returned and is not copied.
            return docxBytes;
        }

        using var stream = new MemoryStream();
        // The bytes are copied into an expandable MemoryStream so the package can grow when parts
        // are added. The position is reset so the package is read from the start.
        stream.Write(docxBytes);
        stream.Position = 0;

        using (WordprocessingDocument word = WordprocessingDocument.Open(stream, true))
        {
            MainDocumentPart main = word.MainDocumentPart
                ?? throw new InvalidOperationException(CoreStrings.Get("Doc_NoWordBody"));
            main.Document ??= new Document();
            Body body = main.Document.Body ?? main.Document.AppendChild(new Body());

            body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
            body.AppendChild(Heading("Unterschriften", level: 2));
            // A null language is passed on to the placeholder text for images that fail to
            // prepare.
            AppendSignatures(main, body, withImage, null);

            // The section properties stay the last child of the body.
            SectionProperties? section = body.Elements<SectionProperties>().LastOrDefault();
            if (section is not null)
            {
                // Appending moves the element to the end. Otherwise the new paragraphs would
                // follow the section properties.
                section.Remove();
                body.AppendChild(section);
            }

            main.Document.Save();
        }

        return stream.ToArray();
    }

    private static void AppendBlock(Body body, DocumentBlock block, string language)
    {
        // A block type not listed here is skipped without output.
        switch (block)
        {
            case ParagraphBlock paragraph:
                body.AppendChild(Para(Runs(paragraph.Text, italic: paragraph.Emphasis)));
                break;
            case BulletListBlock list:
                foreach (string item in list.Items)
                {
                    // Each item is its own paragraph with a bullet-character prefix and a 360-twip
                    // (quarter-inch) left indent. The prefix also passes through Runs.
                    body.AppendChild(Para(Runs("•  ").Concat(Runs(item)), indent: 360));
                }

                break;
            case KeyValueBlock keyValue:
                foreach (KeyValuePair<string, string> pair in keyValue.Pairs)
                {
                    // Key and separator are bold, the value is plain. For example, the pair
                    // ("Ort", "Berlin") gives a bold "Ort: " followed by "Berlin".
                    body.AppendChild(Para(Runs(pair.Key, bold: true).Concat(Runs(": ", bold: true)).Concat(Runs(pair.Value))));
                }

                break;
            case TableBlock table:
                if (!string.IsNullOrWhiteSpace(table.Caption))
                {
                    // The caption is italic at size 18, which is 9 pt because w:sz counts
                    // half-points.
                    body.AppendChild(Para(Runs(table.Caption!, italic: true, size: "18")));
                }

                body.AppendChild(BuildTable(table));
                // The empty paragraph separates the table from the next element, so two table
                // blocks in a row stay two tables.
                body.AppendChild(new Paragraph());
                break;
            case PageBreakBlock:
                body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
                break;
            case ImageBlock image:
                AppendImageBlock(body, image, language);
                break;
        }
    }

    private static Table BuildTable(TableBlock t)
    {
        var table = new Table();
        // A width of 5000 in Pct units is fiftieths of a percent, so 100 %. A border size of 4 is
        // in eighths of a point, so every border is a half-point grey line.
        table.AppendChild(new TableProperties(
            new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct },
            new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new LeftBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new BottomBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new RightBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new InsideHorizontalBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new InsideVerticalBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" })));

        // A table without columns still gets one column, so the header and every row have at least
        // one cell.
        int columns = Math.Max(1, t.Columns.Count);
        var grid = new TableGrid();

        // Integer division: 3 columns give 3120 twips each. 7 columns give 1337 each, and the
        // 1-twip remainder is dropped.
        string columnWidth = (ContentWidthTwips / columns).ToString(CultureInfo.InvariantCulture);

        for (int i = 0; i < columns; i++)
        {
            grid.AppendChild(new GridColumn { Width = columnWidth });
        }

        table.AppendChild(grid);

        var header = new TableRow();
        for (int c = 0; c < columns; c++)
        {
            header.Append(Cell(c < t.Columns.Count ? t.Columns[c] : string.Empty, bold: true, shade: "F2F2F2"));
        }

        table.Append(header);

        foreach (IReadOnlyList<string> row in t.Rows)
        {
            var line = new TableRow();
            for (int c = 0; c < columns; c++)
            {
                // Short rows are padded with empty cells, long rows are cut to the column count,
                // and null cells become empty text. With 3 columns the row ["a"] gives "a", "",
                // "".
                line.Append(Cell(c < row.Count ? row[c] ?? string.Empty : string.Empty));
            }

            table.Append(line);
        }

        return table;
    }

    private static void AppendSignatures(MainDocumentPart main, Body body, IReadOnlyList<SignatureField> signatures, string? language)
    {
        // The empty paragraph spaces the signatures off from the preceding content.
        body.AppendChild(new Paragraph());

        // The counter only rises for images that are actually embedded, so image ids and file
        // names run 1, 2, 3 … with no gaps.
        int drawings = 0;
        foreach (SignatureField signature in signatures)
        {
            if (signature.HasImage)
            {
                if (DocumentImageSource.TryPrepare(signature.ImagePng, "signature", out DocumentImage inlinePortrait))
                {
                    body.AppendChild(new Paragraph(new Run(InlineImage(main, inlinePortrait.Bytes, ++drawings))));
                }
                else
                {
                    // An image that cannot be prepared is replaced by a grey italic placeholder,
                    // and the signature line still follows.
                    body.AppendChild(Para(Runs(DocumentImageSource.Placeholder(language), italic: true, size: "18", color: "808080")));
                }
            }

            // Every signature gets the line and caption, whether it has an image or not.
            body.AppendChild(Para(Runs("____________________________")));
            string roleLabel = SignatureImageLayout.Caption(signature);

            string? name = signature.Name;
            // The caption is "role – name" when a name is present, otherwise just the role.
            string line = name is { Length: > 0 }
                ? $"{roleLabel} – {name}"
                : roleLabel;
            body.AppendChild(Para(Runs(line, size: "16", color: "666666")));
        }
    }

    /// <summary>
    /// Fits the PNG into a box of 6.5 × 2.2 cm and converts it to EMU. For example, 6.5 cm × 360000
    /// gives 2,340,000 EMU.
    /// </summary>
    private static Drawing InlineImage(MainDocumentPart main, byte[] png, int index)
    {
        (double widthCm, double heightCm) = SignatureImageLayout.Fit(png, 6.5, 2.2);

        // English Metric Units (914400 per inch, 360000 per centimetre).
        return InlineImage(
            main,
            png,
            index,
            $"signature-{index}.png",
            widthCm * 360000d,
            heightCm * 360000d);
    }

    /// <summary>
    /// Ink drawing, fitted to the content width in points (12700 EMU per point).
    /// </summary>
    private static void AppendImageBlock(Body body, ImageBlock image, string? language)
    {
        // The body belongs to the document created in Render().
        MainDocumentPart? main = (body.Parent as Document)?.MainDocumentPart;
        // The body must be attached to a Document that has a main part. Otherwise the image block
        // is skipped without output.
        if (main is null)
        {
            return;
        }

        if (!DocumentImageSource.TryPrepare(image.Png, "ink", out DocumentImage prepared))
        {
            body.AppendChild(Para(Runs(DocumentImageSource.Placeholder(language), italic: true, size: "18", color: "808080")));
            return;
        }

        // Starting at 500 keeps ink ids apart from the signature counter, which starts at 1. With
        // two drawings already present the index is 502, the file is ink-502.png and the
        // DocProperties id is 1502.
        int index = 500 + body.Descendants<Drawing>().Count();
        (double widthPoints, double heightPoints) = image.FitPoints(ContentWidthPoints, 600d);
        // The points returned by FitPoints are bounded by the 450-point content width and 600,
        // then turned into EMU at 12700 per point. For example, 450 pt gives 5,715,000 EMU.
        Drawing drawing = InlineImage(
            main,
            prepared.Bytes,
            index,
            $"ink-{index}.png",
            widthPoints * 12700d,
            heightPoints * 12700d);

        body.AppendChild(new Paragraph(new Run(drawing)));
    }

    /// <summary>Footer with verification QR code, summary, checksum, optional verification URL
    /// and "Page X of Y" as fields (secs. 9.1-9.3).</summary>
    private static void AppendIdentificationFooter(MainDocumentPart main, Body body, DocumentIdentification identification)
    {
        // Each call adds a new footer part. Render calls this at most once per document.
        FooterPart footer = main.AddNewPart<FooterPart>();
        // The QR image belongs to the footer part, not the main part, so its relationship id must
        // come from the footer.
        ImagePart qrPart = footer.AddImagePart(ImagePartType.Png);
        using (var qr = new MemoryStream(IdentificationQr.Png(identification, 4)))
        {
            qrPart.FeedData(qr);
        }

        // 1.9 cm × 360000 gives 684,000 EMU, used for both sides so the QR stays square.
        long qrEmu = (long)Math.Round(IdentificationQrCentimeters * 360000d);

        // QR drawing (secs. 9.1, 13)
        Drawing frame = BuildDrawing(footer.GetIdOfPart(qrPart), 900, "record-qr.png", qrEmu, qrEmu);

        // The summary and checksum lines are always present, and the verification URL only when it
        // is non-empty.
        var textCell = new TableCell(
            new TableCellProperties(new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center }),
            Para(Runs(IdentificationQr.Summary(identification), size: "14", color: "666666")),
            Para(Runs(IdentificationQr.ChecksumLine(identification), size: "14", color: "666666")));
        if (!string.IsNullOrEmpty(identification.VerificationUrl))
        {
            textCell.Append(Para(Runs(identification.VerificationUrl, size: "14", color: "808080")));
        }

        // Only the top border is drawn, as a rule above the footer. The two grid columns add up to
        // the 9360-twip content width.
        var footerTable = new Table(new TableProperties(
            new TableWidth { Width = "5000", Type = TableWidthUnitValues.Pct },
            new TableBorders(
                new TopBorder { Val = BorderValues.Single, Size = 4, Color = "CCCCCC" },
                new LeftBorder { Val = BorderValues.None },
                new BottomBorder { Val = BorderValues.None },
                new RightBorder { Val = BorderValues.None },
                new InsideHorizontalBorder { Val = BorderValues.None },
                new InsideVerticalBorder { Val = BorderValues.None })),
            new TableGrid(new GridColumn { Width = "1300" }, new GridColumn { Width = "8060" }),
            new TableRow(
                new TableCell(
                    new TableCellProperties(new TableCellVerticalAlignment { Val = TableVerticalAlignmentValues.Center }),
                    new Paragraph(new Run(frame))),
                textCell));

        var pageNo = new Paragraph(
            new ParagraphProperties(new Justification { Val = JustificationValues.Center }));
        pageNo.Append(Runs($"{CoreStrings.Get("Doc_Page")} ", size: "14", color: "808080"));
        // PAGE and NUMPAGES are fields. Word replaces the cached "1" with the real page number and
        // page count when it lays out the pages.
        pageNo.AppendChild(new SimpleField(new Run(new Text("1"))) { Instruction = " PAGE " });
        pageNo.Append(Runs($" {CoreStrings.Get("Doc_PageOf")} ", size: "14", color: "808080"));
        pageNo.AppendChild(new SimpleField(new Run(new Text("1"))) { Instruction = " NUMPAGES " });

        footer.Footer = new Footer(footerTable, pageNo);
        footer.Footer.Save();

        // Reuses the body's last section properties, or creates new ones and appends them when
        // there are none.
        SectionProperties section = body.Elements<SectionProperties>().LastOrDefault() ?? new SectionProperties();
        if (body.Elements<SectionProperties>().LastOrDefault() is null)
        {
            body.AppendChild(section);
        }

        // Prepended because the schema puts header and footer references first in the section
        // properties. The Default type applies the footer to every page of the section.
        section.PrependChild(new FooterReference
        {
            Type = HeaderFooterValues.Default,
            Id = main.GetIdOfPart(footer),
        });
    }

    /// <summary>
    /// Each call adds its own image part, so the same PNG used twice is stored twice. The EMU sizes
    /// are rounded to whole numbers.
    /// </summary>
    private static Drawing InlineImage(MainDocumentPart main, byte[] png, int index, string name, double emuWidth, double emuHeight)
    {
        var imagePart = main.AddImagePart(ImagePartType.Png);
        using (var imageStream = new MemoryStream(png))
        {
            imagePart.FeedData(imageStream);
        }

        return BuildDrawing(main.GetIdOfPart(imagePart), index, name, (long)Math.Round(emuWidth), (long)Math.Round(emuHeight));
    }

    /// <summary>
    /// The same cx/cy must appear in both the Extent and the Transform2D Extents. The DocProperties
    /// id is 1000 + index and the picture id is index itself. NoChangeAspect locks the aspect ratio
    /// when the image is resized in Word.
    /// </summary>
    private static Drawing BuildDrawing(string relationshipId, int index, string name, long cx, long cy) =>
        new(
            new DocumentFormat.OpenXml.Drawing.Wordprocessing.Inline(
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent { Cx = cx, Cy = cy },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.EffectExtent { LeftEdge = 0, TopEdge = 0, RightEdge = 0, BottomEdge = 0 },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.DocProperties { Id = (uint)(1000 + index), Name = name },
                new DocumentFormat.OpenXml.Drawing.Wordprocessing.NonVisualGraphicFrameDrawingProperties(
                    new DocumentFormat.OpenXml.Drawing.GraphicFrameLocks { NoChangeAspect = true }),
                new DocumentFormat.OpenXml.Drawing.Graphic(
                    new DocumentFormat.OpenXml.Drawing.GraphicData(
                        new DocumentFormat.OpenXml.Drawing.Pictures.Picture(
                            new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureProperties(
                                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualDrawingProperties { Id = (uint)index, Name = name },
                                new DocumentFormat.OpenXml.Drawing.Pictures.NonVisualPictureDrawingProperties()),
                            new DocumentFormat.OpenXml.Drawing.Pictures.BlipFill(
                                new DocumentFormat.OpenXml.Drawing.Blip { Embed = relationshipId },
                                new DocumentFormat.OpenXml.Drawing.Stretch(new DocumentFormat.OpenXml.Drawing.FillRectangle())),
                            new DocumentFormat.OpenXml.Drawing.Pictures.ShapeProperties(
                                new DocumentFormat.OpenXml.Drawing.Transform2D(
                                    new DocumentFormat.OpenXml.Drawing.Offset { X = 0, Y = 0 },
                                    new DocumentFormat.OpenXml.Drawing.Extents { Cx = cx, Cy = cy }),
                                new DocumentFormat.OpenXml.Drawing.PresetGeometry(new DocumentFormat.OpenXml.Drawing.AdjustValueList())
                                {
                                    Preset = DocumentFormat.OpenXml.Drawing.ShapeTypeValues.Rectangle,
                                })))
                    { Uri = "http://schemas.openxmlformats.org/drawingml/2006/picture" }))
            {
                // Zero distances leave no gap between the inline image and the surrounding text.
                DistanceFromTop = 0U,
                DistanceFromBottom = 0U,
                DistanceFromLeft = 0U,
                DistanceFromRight = 0U,
            });

    private static TableCell Cell(string text, bool bold = false, string? shade = null)
    {
        var props = new TableCellProperties();
        if (shade is not null)
        {
            // Clear shading with a fill colours the cell background. Only header cells pass a
            // shade.
            props.Append(new Shading { Val = ShadingPatternValues.Clear, Fill = shade });
        }

        // Left and right cell padding of 80 twips, which is 4 pt.
        props.Append(new TableCellMargin(
            new LeftMargin { Width = "80", Type = TableWidthUnitValues.Dxa },
            new RightMargin { Width = "80", Type = TableWidthUnitValues.Dxa }));

        return new TableCell(props, Para(Runs(text, bold: bold, size: "18")));
    }

    private static Paragraph Heading(string text, int level)
    {
        // w:sz is measured in half-points: level 1 at 16 pt, level 2 at 13 pt.
        string size = level == 1 ? "32" : "26";
        // KeepNext keeps a heading on the same page as the paragraph after it. Spacing is 10 pt
        // before and 4 pt after, in twips.
        var paragraphProperties = new ParagraphProperties(
            new KeepNext(),
            new SpacingBetweenLines { Before = "200", After = "80" });

        var paragraph = new Paragraph(paragraphProperties);

        foreach (Run run in Runs(text, bold: true, size: size))
        {
            paragraph.AppendChild(run);
        }

        return paragraph;
    }

    private static Paragraph Line(string text, string size, string color, bool bold = false) =>
        Para(Runs(text, bold: bold, size: size, color: color));

    private static Paragraph Para(IEnumerable<Run> runs, int? indent = null)
    {
        var paragraph = new Paragraph();

        // The indent is in twips and written with the invariant culture, so no culture-specific
        // digits or separators get into the XML.
        if (indent is { } left)
        {
            paragraph.AppendChild(new ParagraphProperties(
                new Indentation { Left = left.ToString(CultureInfo.InvariantCulture) }));
        }

        foreach (Run run in runs)
        {
            paragraph.AppendChild(run);
        }

        return paragraph;
    }

    /// <summary>Splits the text into runs; segments hidden by a text blocker become redacted runs.</summary>
    private static IEnumerable<Run> Runs(string text, bool bold = false, bool italic = false, string? size = null, string? color = null)
    {
        IReadOnlyList<TextBlockerRedaction.Segment> segments = TextBlockerRedaction.Split(text);

        // When Split returns no segments, one empty run is still returned, so every paragraph has
        // at least one run.
        if (segments.Count == 0)
        {
            yield return Run(string.Empty, bold, italic, size, color);
            yield break;
        }

        foreach (TextBlockerRedaction.Segment segment in segments)
        {
            // Each segment takes the caller's formatting. A hidden segment's text never reaches
            // the output, and its colour is replaced by black.
            yield return segment.Hidden
                ? RedactedRun(bold, italic, size)
                : Run(segment.Text, bold, italic, size, color);
        }
    }

    private static Run Run(string text, bool bold, bool italic, string? size, string? color)
    {
        // The properties are added in schema order: bold, italic, colour, size. The element is
        // only attached when at least one of them is set.
        var properties = new RunProperties();
        if (bold)
        {
            properties.Append(new Bold());
        }

        if (italic)
        {
            properties.Append(new Italic());
        }

        if (color is not null)
        {
            properties.Append(new Color { Val = color });
        }

        if (size is not null)
        {
            properties.Append(new FontSize { Val = size });
        }

        var run = new Run();
        if (properties.HasChildren)
        {
            run.Append(properties);
        }

        // Preserve keeps leading and trailing spaces, such as those in the bullet prefix and the
        // ": " separator.
        run.Append(new Text(text ?? string.Empty) { Space = SpaceProcessingModeValues.Preserve });
        return run;
    }

    /// <summary>Reiner Schwärzungsblock ohne Klartext im Run.</summary>
    private static Run RedactedRun(bool bold, bool italic, string? size)
    {
        var properties = new RunProperties();
        if (bold)
        {
            properties.Append(new Bold());
        }

        if (italic)
        {
            properties.Append(new Italic());
        }

        // Black text on black highlight and shading, so the block shows as a solid bar.
        properties.Append(new Color { Val = "000000" });

        if (size is not null)
        {
            properties.Append(new FontSize { Val = size });
        }

        properties.Append(new Highlight { Val = HighlightColorValues.Black });
        properties.Append(new Shading
        {
            Val = ShadingPatternValues.Solid,
            Color = "000000",
            Fill = "000000",
        });

        var run = new Run(properties);
        // The same four characters stand in for every hidden segment, so the run carries neither
        // the hidden text nor its length.
        run.Append(new Text("████") { Space = SpaceProcessingModeValues.Preserve });

        return run;
    }

    private static void SetCoreProperties(WordprocessingDocument word, DocumentModel model)
    {
        // Autorenmaske S4.5: keine Klarnamen in OpenXML-Metadaten.
        word.PackageProperties.Creator = TextBlockerRedaction.Mask(model.Metadata.Author ?? model.Metadata.Creator);
        word.PackageProperties.Title = TextBlockerRedaction.Mask(model.Title);
        if (model.Metadata.Subject is { } subject)
        {
            word.PackageProperties.Subject = TextBlockerRedaction.Mask(subject);
        }

        word.PackageProperties.LastModifiedBy = TextBlockerRedaction.Mask(model.Metadata.Creator);
        if (model.Identification is { } identification)
        {
            word.PackageProperties.Identifier = identification.Number;
            // The version is written with the invariant culture. The keywords come from the helper
            // PdfRenderer shares with this renderer, so both formats carry the same keywords.
            word.PackageProperties.Version = identification.Version.ToString(CultureInfo.InvariantCulture);
            word.PackageProperties.Keywords = PdfRenderer.IdentificationKeywords(identification);
        }
    }

    /// <summary>
    /// Builds the line from labelled parts joined by "   ·   ". The date is always present. The
    /// period appears only when both ends are set. The case reference and author are added when
    /// present, and the author only when non-empty.
    /// </summary>
    internal static string MetaLine(DocumentModel model)
    {
        var parts = new List<string>();
        if (model.Metadata.CaseReference is { } caseRef)
        {
            parts.Add(CoreStrings.Get("Rep_Case") + ": " + caseRef);
        }

        parts.Add(CoreStrings.Get("Rep_Date") + ": " + model.Date.ToString("dd.MM.yyyy", De));
        if (model.PeriodFrom is { } from && model.PeriodTo is { } to)
        {
            parts.Add($"{CoreStrings.Get("Rep_Period")}: {from.ToString("dd.MM.yyyy", De)} – {to.ToString("dd.MM.yyyy", De)}");
        }

        if (model.Metadata.Author is { Length: > 0 } author)
        {
            parts.Add(CoreStrings.Get("Rep_Worker") + ": " + author);
        }

        return string.Join("   ·   ", parts);
    }
}
