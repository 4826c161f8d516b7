using GalneRen.Core.Services.Export;

namespace GalneRen.Desktop.ViewModels;

/// <summary>Sort option for the case-file behördenmappe export.</summary>
public sealed record CaseFileSortOption(CaseFileSort Sort, string Label)
{
    /// <summary>
    /// Controls that show items via ToString display the label, not record text.
    /// </summary>
    public override string ToString() => Label;
}
