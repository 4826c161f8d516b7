namespace GalneRen.Core.Services.Casework;

/// <summary>The three stages §53.5 draws, in order — source, working and review.</summary>
public enum CaseImportWizardStep
{
    /// <summary>
    /// Declared in wizard order, so comparing steps follows the flow from source to review.
    /// </summary>
    Source,

    Working,

    Review,
}
