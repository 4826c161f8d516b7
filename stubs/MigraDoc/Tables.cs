// Stands in for MigraDoc's tables (namespace MigraDoc.DocumentObjectModel.Tables): columns with
// widths and formats, rows with heading rows, shading and borders, and cells holding paragraphs.
// Borders set on the table apply to every cell, those on a row to its cells, unless a cell says
// otherwise.

namespace MigraDoc.DocumentObjectModel.Tables;

public sealed class Shading
{
    public Color? Color { get; set; }
}

public sealed class Column
{
    internal Column(Unit width)
    {
        Width = width;
    }

    internal Unit Width { get; }
    public ParagraphFormat Format { get; } = new();
}

public sealed class Columns
{
    internal List<Column> Items { get; } = [];

    public Column this[int index] => Items[index];
}

public sealed class Cell
{
    public Borders Borders { get; } = new();

    internal List<Paragraph> Paragraphs { get; } = [];

    public Paragraph AddParagraph()
    {
        var paragraph = new Paragraph();
        Paragraphs.Add(paragraph);
        return paragraph;
    }

    public Paragraph AddParagraph(string text)
    {
        var paragraph = AddParagraph();
        paragraph.AddText(text);
        return paragraph;
    }
}

public sealed class Cells
{
    internal List<Cell> Items { get; } = [];

    public Cell this[int index] => Items[index];
}

public sealed class Row
{
    /// <summary>A heading row is repeated at the top of each page the table runs onto.</summary>
    public bool HeadingFormat { get; set; }

    public ParagraphFormat Format { get; } = new();
    public Shading Shading { get; } = new();
    public Borders Borders { get; } = new();
    public Cells Cells { get; } = new();
}

public sealed class Table
{
    public Borders Borders { get; } = new();
    public Unit TopPadding { get; set; }
    public Unit BottomPadding { get; set; }
    public Columns Columns { get; } = new();

    internal List<Row> Rows { get; } = [];

    public Column AddColumn(Unit width)
    {
        var column = new Column(width);
        Columns.Items.Add(column);
        foreach (var row in Rows) row.Cells.Items.Add(new Cell());
        return column;
    }

    /// <summary>A new row with one cell per column.</summary>
    public Row AddRow()
    {
        var row = new Row();
        foreach (var _ in Columns.Items) row.Cells.Items.Add(new Cell());
        Rows.Add(row);
        return row;
    }
}
