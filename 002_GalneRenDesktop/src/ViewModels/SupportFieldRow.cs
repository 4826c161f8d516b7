namespace GalneRen.Desktop.ViewModels;

/// <summary>One cell of the in-app support-field map.</summary>
public sealed record SupportFieldRow(string Key, string Label, string Value);
