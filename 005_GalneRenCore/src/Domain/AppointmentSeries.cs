using GalneRen.Scheduling;

namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Terminserie: Regel (Frequenz, Intervall, Wochentage, Ende) und die Vorlage, aus der
/// jeder Serientermin entsteht.
/// </summary>
public sealed class AppointmentSeries : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? MeasureId { get; set; }

    public AppointmentKind Kind { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? CustomKind { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? Location { get; set; }
    public TimeOnly PlannedStart { get; set; }
    public TimeOnly PlannedEnd { get; set; }
    public int? ReminderMinutesBefore { get; set; }
    public int? ExpectedTravelMinutes { get; set; }

    public RecurrenceFrequency Frequency { get; set; }
    public int Interval { get; set; } = 1;
    /// <summary>Wochentage als Bitmaske (Sonntag = Bit 0), nur bei wöchentlicher Serie.</summary>
    public int WeekdaysMask { get; set; }
    public DateOnly StartDate { get; set; }
    /// <summary>Ende nach Datum; null, wenn die Serie nach Anzahl oder gar nicht endet.</summary>
    public DateOnly? EndDate { get; set; }
    /// <summary>Ende nach Anzahl Termine.</summary>
    public int? OccurrenceCount { get; set; }
    /// <summary>Zeitzone, in der die Uhrzeiten der Serie gelten (IANA/Windows-Id).</summary>
    public string? TimeZoneId { get; set; }

    /// <summary>Die Wiederholungsregel für den Planer.</summary>
    public RecurrenceRule ToRule() =>
        new(Frequency, Interval, WeekdaysMask, StartDate, EndDate, OccurrenceCount);
}
