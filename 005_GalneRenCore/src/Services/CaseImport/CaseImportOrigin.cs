namespace GalneRen.Core.Services.CaseImport;

/// <summary>Where an imported value came from.</summary>
public enum CaseImportOrigin
{
    /// <summary>
    /// Values follow declaration order; append new origins at the end.
    /// </summary>
    Document,
    Ai,
    Answer,
}
