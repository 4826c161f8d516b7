/*
 * Holds one section of a documentation entry, linked to it by DocumentationId, with a heading,
 * body text and an integer SortOrder among its sibling sections.
 */
namespace GalneRen.Core.Domain;

/// <summary>Ein Abschnitt (Überschrift und Text) eines Dokumentationseintrags.</summary>
public sealed class DocumentationSection : EntityBase
{
    public Guid DocumentationId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string Heading { get; set; } = string.Empty;
    [Classified(DataSensitivity.HighlySensitive)]
    public string Body { get; set; } = string.Empty;
    public int SortOrder { get; set; }
}
