using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Verpflichtung einer Person außerhalb der eigenen Termine (von Hand erfasst oder aus einem
/// <see cref="PersonCalendar"/> importiert); blockiert die Terminplanung.
/// </summary>
public sealed class ExternalCommitment : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid PersonId { get; set; }
    public Guid? CalendarId { get; set; }
    public Guid? ImportId { get; set; }
    public int ImportRevision { get; set; }
    /// <summary>UID des Kalendereintrags.</summary>
    public string? ExternalUid { get; set; }
    public ExternalCommitmentSource Source { get; set; }

    [Classified(DataSensitivity.Sensitive)]
    public string? Title { get; set; }
    public DateOnly Date { get; set; }
    public TimeOnly StartTime { get; set; }
    public TimeOnly EndTime { get; set; }
    public bool IsAllDay { get; set; }
    public bool BlocksScheduling { get; set; } = true;

    /// <summary>Beginn als lokale Uhrzeit; ganztägig ab Mitternacht.</summary>
    [JsonIgnore]
    public DateTime StartLocal => Date.ToDateTime(IsAllDay ? TimeOnly.MinValue : StartTime);
    /// <summary>Ende als lokale Uhrzeit; ganztägig bis Mitternacht des Folgetags.</summary>
    [JsonIgnore]
    public DateTime EndLocal => IsAllDay ? Date.AddDays(1).ToDateTime(TimeOnly.MinValue) : Date.ToDateTime(EndTime);
}
