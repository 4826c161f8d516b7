namespace GalneRen.Core.Domain;

/// <summary>Eine Telefonnummer einer Person.</summary>
public sealed class PhoneContact : EntityBase
{
    public Guid PersonId { get; set; }
    public PhoneLabel Label { get; set; }
    /// <summary>Wie eingegeben.</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string RawNumber { get; set; } = string.Empty;
    /// <summary>Für Wählen und Vergleich normalisiert (E.164).</summary>
    [Classified(DataSensitivity.HighlySensitive)]
    public string NormalizedNumber { get; set; } = string.Empty;
    public bool IsPrimary { get; set; }
    public int SortOrder { get; set; }
}
