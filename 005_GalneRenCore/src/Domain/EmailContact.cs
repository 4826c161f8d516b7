/*
 * Stores one e-mail address of a person as its own row, linked by PersonId, with a label, primary
 * flag and sort position.
 */
namespace GalneRen.Core.Domain;

/// <summary>Eine E-Mail-Adresse einer Person.</summary>
public sealed class EmailContact : EntityBase
{
    public Guid PersonId { get; set; }
    public EmailLabel Label { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string Address { get; set; } = string.Empty;
    public bool IsPrimary { get; set; }
    public int SortOrder { get; set; }
}
