namespace GalneRen.Core.Domain;

/// <summary>
/// Ein importierter Kalender einer Person (ICS-Datei oder -Adresse). Seine Einträge liegen als
/// <see cref="ExternalCommitment"/> vor und blockieren die Terminplanung.
/// </summary>
public sealed class PersonCalendar : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid PersonId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Label { get; set; }

    public CalendarSourceKind SourceKind { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? SourceUrl { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? SourceFileName { get; set; }

    public DateTimeOffset ImportedAt { get; set; }
    /// <summary>Kennung des letzten Imports; die Einträge tragen sie mit.</summary>
    public Guid ImportId { get; set; }
    public int ImportRevision { get; set; }
    public int EventCount { get; set; }
    /// <summary>Zeitraum, den der Kalender abdeckt.</summary>
    public DateOnly? CoveredFrom { get; set; }
    public DateOnly? CoveredUntil { get; set; }
    /// <summary>Erster und letzter Tag, an dem tatsächlich ein Eintrag liegt.</summary>
    public DateOnly? CoversFrom { get; set; }
    public DateOnly? CoversUntil { get; set; }

    /// <summary>0 = keine automatische Aktualisierung.</summary>
    public int AutoRefreshHours { get; set; }
    /// <summary>Die Aktualisierung läuft erst, wenn der Nutzer sie bestätigt hat.</summary>
    public bool AutoRefreshConfirmed { get; set; }
    public DateTimeOffset? LastRefreshAttemptAt { get; set; }
}
