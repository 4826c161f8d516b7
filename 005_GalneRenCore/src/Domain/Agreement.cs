namespace GalneRen.Core.Domain;

/// <summary>
/// Vereinbarung mit oder für die Familie — fällt auf einen Fall, optional auf ein konkretes Ziel, einen
/// Termin oder eine Maßnahme gelegt. Beziehungen bewusst ohne DB-FK (ADR 0011).
/// </summary>
public sealed class Agreement : EntityBase
{
    public Guid CaseId { get; set; }

    [Classified(DataSensitivity.HighlySensitive)]
    public string Description { get; set; } = string.Empty;
    /// <summary>
    /// These are plain ids with no database foreign key, so nothing at the database level ensures
    /// the referenced goal, appointment or measure still exists.
    /// </summary>
    public Guid? GoalId { get; set; }
    public Guid? AppointmentId { get; set; }
    public Guid? MeasureId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? ResponsibleParty { get; set; }
    public DateOnly? DueDate { get; set; }
    public AgreementStatus Status { get; set; }
}
