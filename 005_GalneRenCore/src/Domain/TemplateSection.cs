namespace GalneRen.Core.Domain;

/// <summary>Ein Abschnitt einer <see cref="Template"/>.</summary>
public sealed class TemplateSection : EntityBase
{
    public Guid TemplateId { get; set; }
    public int SortOrder { get; set; }
}
