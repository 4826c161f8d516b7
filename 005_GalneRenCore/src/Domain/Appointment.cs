using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Ein Termin: geplant mit Datum und Uhrzeiten (Ortszeit), tatsächlich mit Start/Ende als
/// Zeitpunkte. Termine einer Serie tragen die <see cref="SeriesId"/> und ihr Serien-Datum.
/// </summary>
public sealed class Appointment : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? MeasureId { get; set; }

    public AppointmentKind Kind { get; set; }
    /// <summary>Freitext-Art, wenn <see cref="Kind"/> = Other.</summary>
    [Classified(DataSensitivity.Sensitive)]
    public string? CustomKind { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Location { get; set; }

    public DateOnly Date { get; set; }
    public TimeOnly PlannedStart { get; set; }
    public TimeOnly PlannedEnd { get; set; }

    /// <summary>Geplanter Beginn als lokale Uhrzeit (Datum + Beginn).</summary>
    [JsonIgnore]
    public DateTime PlannedStartLocal => Date.ToDateTime(PlannedStart);
    /// <summary>Geplantes Ende als lokale Uhrzeit (Datum + Ende).</summary>
    [JsonIgnore]
    public DateTime PlannedEndLocal => Date.ToDateTime(PlannedEnd);

    public DateTimeOffset? ActualStart { get; set; }
    public DateTimeOffset? ActualEnd { get; set; }

    public AppointmentState State { get; set; }
    public AppointmentOutcome Outcome { get; set; }
    public bool IsDocumented { get; set; }

    /// <summary>null = keine Erinnerung.</summary>
    public int? ReminderMinutesBefore { get; set; }
    /// <summary>Erwartete Fahrzeit zum Termin; verschiebt die Erinnerung nach vorn.</summary>
    public int? ExpectedTravelMinutes { get; set; }

    public Guid? SeriesId { get; set; }
    /// <summary>Das Datum, das die Serie für diesen Termin vorsah (auch nach einer Verschiebung).</summary>
    public DateOnly? SeriesOccurrenceDate { get; set; }
    /// <summary>Einzeln geändert; spätere Serienänderungen überschreiben ihn nicht.</summary>
    public bool IsSeriesException { get; set; }

    /// <summary>Begleiteter Umgang: dokumentiert wird im Umgangsmodus.</summary>
    [JsonIgnore]
    public bool UsesSupervisedContactMode => Kind == AppointmentKind.SupervisedContact;
}
