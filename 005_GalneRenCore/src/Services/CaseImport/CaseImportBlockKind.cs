namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Whether a block is ordinary flowing text or a table read out of the document.
/// </summary>
/// <remarks>
/// A table's rows are <i>not</i> joined into one string first: doing so merges cells into
/// that string (a paragraph reading <c>| Name | Maria |</c>), and the parser then extracts
/// a value from a string that still contains the separator — which is exactly the kind of
/// leaked source syntax this pipeline exists to keep out of an imported record.
/// </remarks>
public enum CaseImportBlockKind
{
    /// <summary>
    /// Paragraph = 0 in declaration order; a table keeps its rows as rows rather than joined text.
    /// </summary>
    Paragraph,
    Table,
}
