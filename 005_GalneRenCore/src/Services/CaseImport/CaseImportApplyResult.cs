namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// The result of applying an import. Validation errors are keyed by field id.
/// </summary>
public sealed record CaseImportApplyResult(IReadOnlyDictionary<string, string> Errors)
{
    /// <summary>
    /// Any single error marks the whole apply as failed.
    /// </summary>
    public bool Success => Errors.Count == 0;
}
