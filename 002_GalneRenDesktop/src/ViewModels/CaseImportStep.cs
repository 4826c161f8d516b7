namespace GalneRen.Desktop.ViewModels;

/// <summary>The three steps of the case import dialog: choose a source, analyse it, review the draft.</summary>
public enum CaseImportStep
{
    Source,
    Working,
    Review,
}
