namespace GalneRen.Core.Domain;

/// <summary>
/// Eine Maßnahme (bewilligte Hilfe) eines Falls, mit Rechtsgrundlage, Zeitraum, Kostenträger und
/// Leistungserbringer.
/// </summary>
public sealed class CaseMeasure : EntityBase
{
    public Guid CaseId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string Name { get; set; } = string.Empty;
    public string? Area { get; set; }
    /// <summary>z. B. "§ 31 SGB VIII".</summary>
    public string? LegalBasis { get; set; }
    public MeasureStatus Status { get; set; }
    public DateOnly StartDate { get; set; }
    public DateOnly? EndDate { get; set; }

    public Guid? CostBearerId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? CostBearerName { get; set; }
    public Guid? ServiceProviderId { get; set; }
    [Classified(DataSensitivity.Sensitive)]
    public string? ServiceProviderName { get; set; }

    /// <summary>Bewilligter Umfang in <see cref="ApprovedUnitType"/> (z. B. Fachleistungsstunden).</summary>
    public decimal? ApprovedUnits { get; set; }
    public string? ApprovedUnitType { get; set; }
    [Classified(DataSensitivity.HighlySensitive)]
    public string? Notes { get; set; }
    public int SortOrder { get; set; }

    /// <summary>Laufend (Status Active), wie <c>MeasureService.Active</c> es zählt.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsActive => Status == MeasureStatus.Active;
}
