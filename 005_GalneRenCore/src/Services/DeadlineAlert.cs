namespace GalneRen.Core.Services;

/// <summary>
/// Ein anstehender Schwellen-/Fälligkeitshinweis zu einem Fall.
/// </summary>
public sealed record DeadlineAlert(
    Guid CaseId,
    string CaseAlias,
    DeadlineKind Kind,
    DeadlineSeverity Severity,
    DateOnly? DueDate,
    int? DaysLeft = null,
    Guid? ReviewId = null,
    int? UsedMinutes = null,
    int? ApprovedMinutes = null,
    DateOnly? ProjectedExhaustion = null);
