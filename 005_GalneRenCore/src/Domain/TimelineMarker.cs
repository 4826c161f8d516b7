namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Zeitmarke während eines Termins: Beobachtung, Aussage oder Einschätzung mit Zeitpunkt,
/// aus der der Dokumentationsentwurf entsteht.
/// </summary>
public sealed class TimelineMarker : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid AppointmentId { get; set; }
    public DateTimeOffset At { get; set; }
    public StatementKind Kind { get; set; }
    public ObservationCategory? Category { get; set; }
    /// <summary>Kurzbeschriftung aus der Schnellauswahl; gilt, wenn kein Text erfasst ist.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? QuickLabel { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Text { get; set; }
    public int SortOrder { get; set; }
}
