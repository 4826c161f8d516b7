/*
 * Records one help-plan review of a case, optionally tied to an appointment through AppointmentId,
 * with its kind, status, date, title and summary.
 */
namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Hilfeplan-Überprüfung (Hilfeplangespräch, Zwischen- oder Abschlussüberprüfung) eines Falls.
/// </summary>
public sealed class HelpPlanReview : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? AppointmentId { get; set; }
    public HelpPlanReviewKind Kind { get; set; }
    public HelpPlanReviewStatus Status { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string Title { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    /// <summary>
    /// Null when no follow-up review date has been set.
    /// </summary>
    public DateOnly? NextReviewDate { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Summary { get; set; }
    public int SortOrder { get; set; }
}
