namespace GalneRen.Core.Services.CaseImport;

public static class CaseImportHeuristics
{
    /// <summary>
    /// True when the text names a person block (Kind, Eltern, ...) rather than
    /// a field, so reading it as an import line would be wrong.
    /// </summary>
    public static bool IsSectionHeading(string text)
        => CaseImportLabels.Section(text).HasValue && CaseImportLabels.Field(text) is null;
}
