namespace GalneRen.Core.Domain.Export;

/// <summary>
/// Coarse document status, decoupled from any workflow. An export *reflected*
/// the document — it never changed it, so a document is never "closed off" by
/// being exported or printed. (§50.2)
/// </summary>
/// <remarks>
/// Deliberately not named <c>DocumentStatus</c>: the documentation module already has a different
/// <c>DocumentationStatus</c>, and these two would be easy to conflate in a mixed migration.
/// </remarks>
public enum DocumentStatusLevel
{
    /// <summary>
    /// Draft = 0 is the default level; values are explicit, and exporting never moves a document
    /// along them.
    /// </summary>
    Draft = 0,
    Reviewed = 1,
    Final = 2,
    Provisional = 3
}
