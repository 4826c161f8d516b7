namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// A source document read for the import: its paragraphs and tables in order, and whether the
/// text came from character recognition.
/// </summary>
public sealed record CaseImportDocument(IReadOnlyList<CaseImportBlock> Blocks, bool RecognizedByOcr = false)
{
    public static CaseImportDocument Empty { get; } = new([]);

    /// <summary>No block holds any text.</summary>
    public bool IsEmpty => Blocks.All(b => b.Kind == CaseImportBlockKind.Table
        ? b.Table is null || b.Table.Rows.All(r => r.All(string.IsNullOrWhiteSpace))
        : string.IsNullOrWhiteSpace(b.Text));

    /// <summary>A document of plain text: one paragraph per non-empty line.</summary>
    public static CaseImportDocument FromText(string? text, bool recognizedByOcr = false) =>
        new((text ?? string.Empty).Replace("\r\n", "\n").Split('\n')
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Select(l => CaseImportBlock.Paragraph(l.TrimEnd()))
            .ToList(), recognizedByOcr);

    /// <summary>The text as read: paragraphs as lines, table rows with their cells separated by tabs.</summary>
    public string ToPlainText() => string.Join("\n", Lines("\t"));

    /// <summary>The text without empty lines or runs of white space, table cells separated by " | ".</summary>
    public string ToCompactText() =>
        string.Join("\n", Lines(" | ").Select(CaseImportText.SingleLine).Where(l => l.Length > 0));

    private IEnumerable<string> Lines(string cellSeparator)
    {
        foreach (var block in Blocks)
        {
            if (block.Kind == CaseImportBlockKind.Table && block.Table is { } table)
            {
                foreach (var row in table.Rows)
                    yield return string.Join(cellSeparator, row.Select(c => c.Trim()));
            }
            else if (block.Text is { } text)
            {
                yield return text;
            }
        }
    }
}
