namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Row in the Fallmappe read-only list.
/// </summary>
public sealed record CaseFileEvidenceLineRow(string Label, string Value);
