// Stands in for MigraDoc's PDF renderer (namespace MigraDoc.Rendering): lays the document out on
// pages and draws it with PDFsharp. Paragraphs wrap at word boundaries and break between lines,
// tables break between rows and repeat their heading rows, and each page gets the section's
// footer set above the footer distance, with its page fields filled in.

using System.Text.RegularExpressions;
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering;

public sealed class PdfDocumentRenderer
{
    public Document? Document { get; set; }

    public PdfDocument PdfDocument { get; } = new();

    /// <summary>Lays out every section and adds its pages to <see cref="PdfDocument"/>.</summary>
    public void RenderDocument()
    {
        var document = Document ?? throw new InvalidOperationException("No document to render.");
        var normal = document.Styles[StyleNames.Normal].ParagraphFormat;
        var layout = new Layout(normal);
        var pages = new List<(Section Section, List<Op> Ops)>();
        foreach (var section in document.Sections)
            pages.AddRange(layout.Body(section).Select(ops => (section, ops)));

        for (var i = 0; i < pages.Count; i++)
        {
            var (section, ops) = pages[i];
            var size = PageSizeConverter.ToSize(PageSize.A4);
            var page = PdfDocument.AddPage();
            page.Width = XUnit.FromPoint(size.Width);
            page.Height = XUnit.FromPoint(size.Height);
            // Page fields are filled in once the page count is known.
            ops.AddRange(layout.Footer(section, size, i + 1, pages.Count));
            using var gfx = XGraphics.FromPdfPage(page);
            foreach (var op in ops) op.Draw(gfx);
        }
    }
}

/// <summary>One drawing step on a page, in points from the top-left corner.</summary>
internal abstract record Op
{
    public abstract void Draw(XGraphics gfx);
}

internal sealed record TextOp(string Text, XFont Font, XColor Color, double X, double Baseline) : Op
{
    public override void Draw(XGraphics gfx) =>
        gfx.DrawString(Text, Font, new XSolidBrush(Color), X, Baseline, XStringFormats.BaseLineLeft);
}

internal sealed record LineOp(XColor Color, double Width, double X1, double Y1, double X2, double Y2) : Op
{
    public override void Draw(XGraphics gfx) => gfx.DrawLine(new XPen(Color, Width), X1, Y1, X2, Y2);
}

internal sealed record FillOp(XColor Color, double X, double Y, double Width, double Height) : Op
{
    public override void Draw(XGraphics gfx) => gfx.DrawRectangle(new XSolidBrush(Color), X, Y, Width, Height);
}

/// <summary>A word with the space after it; the space counts for the next word, not for fitting.</summary>
internal sealed record Fragment(string Text, XFont Font, XColor Color, double Width, double TrimmedWidth);

internal sealed record Line(List<Fragment> Fragments, double Height, double Ascent)
{
    public double Width => Fragments.Count == 0
        ? 0
        : Fragments.Take(Fragments.Count - 1).Sum(f => f.Width) + Fragments[^1].TrimmedWidth;
}

/// <summary>
/// A horizontal strip of a laid-out paragraph: space (nothing to draw), border or one line. Body
/// text may break to a new page before a drawn strip; cells and footers keep all strips together.
/// </summary>
internal sealed record Strip(double Height, Action<List<Op>, double, double>? Draw);

internal sealed partial class Layout(ParagraphFormat normal)
{
    /// <summary>Cells keep their text 1.2 mm off the left and right cell edges.</summary>
    private static readonly double CellSidePadding = Unit.FromCentimeter(0.12).Point;

    private readonly XGraphics _measure = XGraphics.CreateMeasureContext(new XSize(2000, 2000), XGraphicsUnit.Point, XPageDirection.Downwards);
    private readonly Dictionary<(string, double, bool), XFont> _fonts = [];

    [GeneratedRegex(@"\s*\S+\s*|\s+")]
    private static partial Regex Words();

    public IEnumerable<List<Op>> Body(Section section)
    {
        var setup = section.PageSetup;
        var size = PageSizeConverter.ToSize(PageSize.A4);
        var left = setup.LeftMargin.Point;
        var width = size.Width - left - setup.RightMargin.Point;
        var top = setup.TopMargin.Point;
        var bottom = size.Height - setup.BottomMargin.Point;
        var pages = new List<List<Op>> { new() };
        var y = top;

        void NewPage()
        {
            pages.Add([]);
            y = top;
        }

        // A strip that does not fit starts a new page, unless the page is still empty.
        void Place(double height, Action<List<Op>, double, double>? draw)
        {
            if (y + height > bottom && y > top) NewPage();
            draw?.Invoke(pages[^1], left, y);
            y += height;
        }

        foreach (var element in section.Elements)
        {
            if (element is Paragraph paragraph)
            {
                foreach (var strip in Strips(paragraph, normal, width, 0, 0))
                {
                    if (strip.Draw is null)
                    {
                        // Space at the top of a page is dropped.
                        if (y > top) y += strip.Height;
                        continue;
                    }
                    Place(strip.Height, strip.Draw);
                }
            }
            else if (element is Table table)
            {
                var headings = table.Rows.Where(r => r.HeadingFormat).Select(r => Row(table, r)).ToList();
                foreach (var row in table.Rows)
                {
                    var (height, draw) = Row(table, row);
                    if (y + height > bottom && y > top)
                    {
                        NewPage();
                        if (!row.HeadingFormat)
                        {
                            foreach (var (headingHeight, drawHeading) in headings)
                            {
                                drawHeading(pages[^1], left, y);
                                y += headingHeight;
                            }
                        }
                    }
                    draw(pages[^1], left, y);
                    y += height;
                }
            }
        }
        return pages;
    }

    public IEnumerable<Op> Footer(Section section, XSize size, int page, int pages)
    {
        var setup = section.PageSetup;
        var left = setup.LeftMargin.Point;
        var width = size.Width - left - setup.RightMargin.Point;
        var strips = section.Footers.Primary.Paragraphs.SelectMany(p => Strips(p, normal, width, page, pages)).ToList();
        var y = size.Height - setup.FooterDistance.Point - strips.Sum(s => s.Height);
        var ops = new List<Op>();
        foreach (var strip in strips)
        {
            strip.Draw?.Invoke(ops, left, y);
            y += strip.Height;
        }
        return ops;
    }

    /// <summary>A table row: its height and how to draw it at a given top-left corner.</summary>
    private (double Height, Action<List<Op>, double, double> Draw) Row(Table table, Row row)
    {
        var columns = table.Columns.Items;
        var contents = new List<List<Strip>>();
        for (var i = 0; i < columns.Count; i++)
        {
            var format = row.Format.Over(columns[i].Format.Over(normal));
            var inner = Math.Max(1, columns[i].Width.Point - 2 * CellSidePadding);
            contents.Add(row.Cells[i].Paragraphs.SelectMany(p => Strips(p, format, inner, 0, 0)).ToList());
        }
        var height = table.TopPadding.Point + table.BottomPadding.Point
            + (contents.Count == 0 ? 0 : contents.Max(c => c.Sum(s => s.Height)));

        void Draw(List<Op> ops, double x, double y)
        {
            for (var i = 0; i < columns.Count; i++)
            {
                var cellWidth = columns[i].Width.Point;
                if (row.Shading.Color is { } shade) ops.Add(new FillOp(ToX(shade), x, y, cellWidth, height));
                var cy = y + table.TopPadding.Point;
                foreach (var strip in contents[i])
                {
                    strip.Draw?.Invoke(ops, x + CellSidePadding, cy);
                    cy += strip.Height;
                }
                var cell = row.Cells[i].Borders;
                var topBorder = Effective(cell.TopOrNull, row.Borders.TopOrNull, table.Borders.TopOrNull);
                var bottomBorder = Effective(cell.BottomOrNull, row.Borders.BottomOrNull, table.Borders.BottomOrNull);
                if (topBorder.Shows) ops.Add(new LineOp(ToX(topBorder.Color ?? Colors.Black), topBorder.Points, x, y, x + cellWidth, y));
                if (bottomBorder.Shows) ops.Add(new LineOp(ToX(bottomBorder.Color ?? Colors.Black), bottomBorder.Points, x, y + height, x + cellWidth, y + height));
                x += cellWidth;
            }
        }

        return (height, Draw);
    }

    private static Border Effective(Border? cell, Border? row, Border? table) =>
        (cell ?? new Border()).Over((row ?? new Border()).Over(table));

    /// <summary>
    /// A paragraph as strips: space before, top border, one strip per line, space after. Page
    /// fields read <paramref name="page"/> and <paramref name="pages"/>.
    /// </summary>
    private List<Strip> Strips(Paragraph paragraph, ParagraphFormat inherited, double width, int page, int pages)
    {
        var format = paragraph.Format.Over(inherited);
        var strips = new List<Strip> { new(format.SpaceBefore?.Point ?? 0, null) };
        if (format.Borders.TopOrNull is { Shows: true } border)
        {
            var color = ToX(border.Color ?? Colors.Black);
            strips.Add(new Strip(border.Points + 1.5,
                (ops, x, y) => ops.Add(new LineOp(color, border.Points, x, y + border.Points / 2, x + width, y + border.Points / 2))));
        }

        var alignRight = format.Alignment == ParagraphAlignment.Right;
        foreach (var line in Lines(paragraph, format, width, page, pages))
        {
            strips.Add(new Strip(line.Height, (ops, x, y) =>
            {
                var cx = alignRight ? x + width - line.Width : x;
                foreach (var fragment in line.Fragments)
                {
                    if (!string.IsNullOrWhiteSpace(fragment.Text))
                        ops.Add(new TextOp(fragment.Text.Trim(), fragment.Font, fragment.Color, cx + LeadingSpaceWidth(fragment), y + line.Ascent));
                    cx += fragment.Width;
                }
            }));
        }
        strips.Add(new Strip(format.SpaceAfter?.Point ?? 0, null));
        return strips;
    }

    private double LeadingSpaceWidth(Fragment fragment)
    {
        var lead = fragment.Text.Length - fragment.Text.TrimStart().Length;
        return lead == 0 ? 0 : _measure.MeasureString(fragment.Text[..lead], fragment.Font).Width;
    }

    /// <summary>Greedy word wrap; a word wider than the line stands on a line of its own.</summary>
    private List<Line> Lines(Paragraph paragraph, ParagraphFormat format, double width, int page, int pages)
    {
        var lines = new List<Line>();
        var current = new List<Fragment>();
        var x = 0d;
        var baseFont = Font(format.Font);

        void Flush()
        {
            var fonts = current.Count == 0 ? [baseFont] : current.Select(f => f.Font).ToList();
            lines.Add(new Line(current, fonts.Max(f => f.GetHeight()), fonts.Max(Ascent)));
            current = [];
            x = 0;
        }

        foreach (var inline in paragraph.Inlines)
        {
            if (inline is LineBreakInline)
            {
                Flush();
                continue;
            }
            var (text, font) = inline switch
            {
                TextInline t => (t.Text, t.Font?.Over(format.Font) ?? format.Font),
                PageFieldInline => (page.ToString(), format.Font),
                NumPagesFieldInline => (pages.ToString(), format.Font),
                _ => (string.Empty, format.Font),
            };
            var xfont = Font(font);
            var color = ToX(font.Color ?? Colors.Black);
            foreach (Match word in Words().Matches(text))
            {
                var fragmentWidth = _measure.MeasureString(word.Value, xfont).Width;
                var trimmed = _measure.MeasureString(word.Value.TrimEnd(), xfont).Width;
                if (current.Count > 0 && x + trimmed > width) Flush();
                current.Add(new Fragment(word.Value, xfont, color, fragmentWidth, trimmed));
                x += fragmentWidth;
            }
        }
        Flush();
        return lines;
    }

    private XFont Font(Font font)
    {
        var key = (font.Name ?? "Arial", font.Size ?? 10, font.Bold ?? false);
        if (!_fonts.TryGetValue(key, out var xfont))
        {
            xfont = new XFont(key.Item1, key.Item2, key.Item3 ? XFontStyleEx.Bold : XFontStyleEx.Regular);
            _fonts[key] = xfont;
        }
        return xfont;
    }

    private static double Ascent(XFont font) => font.Size * font.Metrics.Ascent / font.Metrics.UnitsPerEm;

    private static XColor ToX(Color color) => XColor.FromArgb(color.R, color.G, color.B);
}
