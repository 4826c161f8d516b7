namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Entgeltvereinbarung (Leistungsvertrag) zu einem Fall, optional an eine Maßnahme
/// gebunden. Ihre Entgelte liegen als <see cref="ServiceRateItem"/> vor.
/// </summary>
public sealed class RateAgreement : EntityBase
{
    public Guid CaseId { get; set; }
    public Guid? CaseMeasureId { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string Name { get; set; } = string.Empty;
    [Classified(DataSensitivity.Sensitive)]
    public string? CostBearerName { get; set; }
    public string Currency { get; set; } = "EUR";
    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public bool IsActive { get; set; } = true;
    public int SortOrder { get; set; }
}
