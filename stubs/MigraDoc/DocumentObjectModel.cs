// Stands in for MigraDoc's document object model (namespace MigraDoc.DocumentObjectModel): the
// document, its sections, page setup, the Normal style and paragraphs with formatted text, line
// breaks and page fields. Only what the program builds is here; PdfDocumentRenderer lays it out.

using System.Globalization;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel;

/// <summary>A length, held in points.</summary>
public readonly struct Unit
{
    public Unit(double point)
    {
        Point = point;
    }

    public double Point { get; }

    public static Unit FromCentimeter(double value) => new(value * 72 / 2.54);

    public static implicit operator Unit(double point) => new(point);

    /// <summary>Reads "2pt", "1.5cm", "10mm" or "1in"; a bare number is points.</summary>
    public static implicit operator Unit(string text)
    {
        var value = text.Trim();
        (string Suffix, double Factor)[] units = [("pt", 1), ("cm", 72 / 2.54), ("mm", 72 / 25.4), ("in", 72)];
        foreach (var (suffix, factor) in units)
        {
            if (value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return new Unit(double.Parse(value[..^suffix.Length], NumberStyles.Float, CultureInfo.InvariantCulture) * factor);
        }
        return new Unit(double.Parse(value, NumberStyles.Float, CultureInfo.InvariantCulture));
    }
}

public readonly struct Color
{
    public Color(byte r, byte g, byte b)
    {
        R = r;
        G = g;
        B = b;
    }

    public byte R { get; }
    public byte G { get; }
    public byte B { get; }
}

public static class Colors
{
    internal static readonly Color Black = new(0, 0, 0);
    public static readonly Color DimGray = new(105, 105, 105);
    public static readonly Color LightGray = new(211, 211, 211);
}

public enum PageFormat
{
    A4
}

public enum ParagraphAlignment
{
    Left,
    Right
}

public enum TextFormat
{
    Bold
}

public static class StyleNames
{
    public const string Normal = "Normal";
}

/// <summary>Font settings; a value left unset is taken from the enclosing format.</summary>
public sealed class Font
{
    public string? Name { get; set; }
    public double? Size { get; set; }
    public bool? Bold { get; set; }
    public Color? Color { get; set; }

    /// <summary>This font's set values over <paramref name="outer"/>.</summary>
    internal Font Over(Font outer) => new()
    {
        Name = Name ?? outer.Name,
        Size = Size ?? outer.Size,
        Bold = Bold ?? outer.Bold,
        Color = Color ?? outer.Color,
    };
}

/// <summary>One border line; it shows once a width or color is set, unless made invisible.</summary>
public sealed class Border
{
    public Unit? Width { get; set; }
    public Color? Color { get; set; }
    public bool? Visible { get; set; }

    internal Border Over(Border? outer) => new()
    {
        Width = Width ?? outer?.Width,
        Color = Color ?? outer?.Color,
        Visible = Visible ?? outer?.Visible,
    };

    internal bool Shows => Visible != false && (Width is not null || Color is not null);

    internal double Points => Width?.Point ?? 0.5;
}

public sealed class Borders
{
    private Border? _top;
    private Border? _bottom;

    public Border Top
    {
        get => _top ??= new Border();
        set => _top = value;
    }

    public Border Bottom
    {
        get => _bottom ??= new Border();
        set => _bottom = value;
    }

    internal Border? TopOrNull => _top;
    internal Border? BottomOrNull => _bottom;
}

/// <summary>Paragraph settings; a value left unset is taken from the enclosing format.</summary>
public sealed class ParagraphFormat
{
    public Font Font { get; internal set; } = new();
    public Unit? SpaceBefore { get; set; }
    public Unit? SpaceAfter { get; set; }
    public ParagraphAlignment? Alignment { get; set; }
    public Borders Borders { get; internal set; } = new();

    internal ParagraphFormat Over(ParagraphFormat outer) => new()
    {
        Font = Font.Over(outer.Font),
        SpaceBefore = SpaceBefore ?? outer.SpaceBefore,
        SpaceAfter = SpaceAfter ?? outer.SpaceAfter,
        Alignment = Alignment ?? outer.Alignment,
        // Paragraph borders are not inherited.
        Borders = Borders,
    };
}

public sealed class Style
{
    public ParagraphFormat ParagraphFormat { get; } = new()
    {
        Font = new Font { Name = "Arial", Size = 10, Bold = false, Color = Colors.Black },
        SpaceBefore = 0,
        SpaceAfter = 0,
        Alignment = ParagraphAlignment.Left,
    };

    public Font Font => ParagraphFormat.Font;
}

public sealed class Styles
{
    private readonly Dictionary<string, Style> _styles = new(StringComparer.OrdinalIgnoreCase)
    {
        [StyleNames.Normal] = new Style(),
    };

    public Style this[string name] => _styles[name];
}

public sealed class Document
{
    public Styles Styles { get; } = new();

    internal List<Section> Sections { get; } = [];

    public Section AddSection()
    {
        var section = new Section();
        Sections.Add(section);
        return section;
    }
}

public sealed class PageSetup
{
    public PageFormat PageFormat { get; set; } = PageFormat.A4;
    public Unit TopMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit BottomMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit LeftMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit RightMargin { get; set; } = Unit.FromCentimeter(2.5);

    /// <summary>From the bottom edge of the page to the bottom of the footer.</summary>
    public Unit FooterDistance { get; set; } = Unit.FromCentimeter(1.25);
}

public sealed class HeaderFooter
{
    internal List<Paragraph> Paragraphs { get; } = [];

    public Paragraph AddParagraph()
    {
        var paragraph = new Paragraph();
        Paragraphs.Add(paragraph);
        return paragraph;
    }
}

public sealed class HeadersFooters
{
    public HeaderFooter Primary { get; } = new();
}

public sealed class Section
{
    public PageSetup PageSetup { get; } = new();
    public HeadersFooters Footers { get; } = new();

    /// <summary>Paragraphs and tables in reading order.</summary>
    internal List<object> Elements { get; } = [];

    public Paragraph AddParagraph()
    {
        var paragraph = new Paragraph();
        Elements.Add(paragraph);
        return paragraph;
    }

    public Paragraph AddParagraph(string text)
    {
        var paragraph = AddParagraph();
        paragraph.AddText(text);
        return paragraph;
    }

    public Table AddTable()
    {
        var table = new Table();
        Elements.Add(table);
        return table;
    }
}

/// <summary>The pieces a paragraph is made of.</summary>
internal abstract record Inline;
internal sealed record TextInline(string Text, Font? Font) : Inline;
internal sealed record LineBreakInline : Inline;
internal sealed record PageFieldInline : Inline;
internal sealed record NumPagesFieldInline : Inline;

public sealed class Paragraph
{
    public ParagraphFormat Format { get; } = new();

    internal List<Inline> Inlines { get; } = [];

    public void AddText(string text) => Inlines.Add(new TextInline(text, null));

    public void AddFormattedText(string text, TextFormat format) =>
        Inlines.Add(new TextInline(text, format == TextFormat.Bold ? new Font { Bold = true } : null));

    public void AddFormattedText(string text, Font font) => Inlines.Add(new TextInline(text, font));

    public void AddLineBreak() => Inlines.Add(new LineBreakInline());

    public void AddPageField() => Inlines.Add(new PageFieldInline());

    public void AddNumPagesField() => Inlines.Add(new NumPagesFieldInline());
}
