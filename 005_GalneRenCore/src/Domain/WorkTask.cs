using System.Text.Json.Serialization;

namespace GalneRen.Core.Domain;

/// <summary>
/// Einfache Aufgabe — bewusst ohne RRULE/EXDATE/iCal-Serialisierung.
/// </summary>
public sealed class WorkTask : EntityBase
{
    [Classified(DataSensitivity.Sensitive)]
    public string Title { get; set; } = string.Empty;
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Description { get; set; }

    public Guid? CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    /// <summary>
    /// Die Zielvereinbarung, deren Umsetzung die Aufgabe betrifft. Null bei jeder Aufgabe ausserhalb eines Ziels.
    /// </summary>
    public Guid? GoalId { get; set; }
    public TaskPriority Priority { get; set; } = TaskPriority.Normal;
    public DateOnly? DueDate { get; set; }
    public TimeOnly? DueTime { get; set; }
    public WorkTaskStatus Status { get; set; }
    /// <summary>null = keine Faelligkeitserinnerung.</summary>
    public int? ReminderMinutesBefore { get; set; }
    /// <summary>
    /// Set independently of Status. IsDone reads Status alone, so the two can disagree.
    /// </summary>
    public DateTimeOffset? CompletedAt { get; set; }

    public bool IsDone => Status == WorkTaskStatus.Done;
}
