namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Dokumentationsvorlage für eine <see cref="DocumentationType"/>; ihre Abschnitte liegen als
/// <see cref="TemplateSection"/> vor.
/// </summary>
public sealed class Template : EntityBase
{
    public DocumentationType Type { get; set; }
    /// <summary>Mitgelieferte Vorlage.</summary>
    public bool IsBuiltIn { get; set; }
    public int SortOrder { get; set; }
}
