namespace GalneRen.Core.Services;

/// <summary>Ein Dokumentationsentwurf: Titel und Abschnitte in Reihenfolge.</summary>
public sealed record DocumentationDraft(string Title, IReadOnlyList<DraftSection> Sections);
