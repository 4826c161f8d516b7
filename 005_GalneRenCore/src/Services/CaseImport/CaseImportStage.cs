namespace GalneRen.Core.Services.CaseImport;

/// <summary>The stage an import is currently in.</summary>
public enum CaseImportStage
{
    /// <summary>
    /// Stages are listed in the order an import passes through them, Done last.
    /// </summary>
    Reading,
    Parsing,
    PreparingAi,
    Analyzing,
    Merging,
    Done,
}
