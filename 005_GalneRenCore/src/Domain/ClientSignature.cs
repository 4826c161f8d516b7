namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Unterschrift der Klientin/des Klienten unter Zeiteinträgen. Sie hält den unterschriebenen
/// Text und einen Hash über Text und Bild, damit eine spätere Änderung auffällt.
/// </summary>
public sealed class ClientSignature : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    /// <summary>Gesetzt, wenn genau ein Zeiteintrag unterschrieben wurde.</summary>
    public Guid? WorkTimeEntryId { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string SignerName { get; set; } = string.Empty;
    public ParticipantRole? SignerRole { get; set; }
    public DateTimeOffset SignedAt { get; set; }
    /// <summary>Bilddatei der Unterschrift im lokalen Ablageordner.</summary>
    public string FileName { get; set; } = string.Empty;
    [Classified(DataSensitivity.HighlySensitive)]
    public string? SummaryText { get; set; }
    public string? SummaryHash { get; set; }
    /// <summary>Die Zeiteinträge in dem Stand, in dem sie unterschrieben wurden.</summary>
    public List<WorkTimeEntry> AttestedEntries { get; set; } = [];
}
