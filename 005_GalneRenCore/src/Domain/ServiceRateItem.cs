namespace GalneRen.Core.Domain;

/// <summary>
/// Ein einzelnes Leistungsentgelt im Leistungsvertrag. Jedes Entgelt lebt auf dem Vertrag; das Grundgeruest
/// der Fachleistungsstunde nutzt wie bislang eine synthetische Leistungsart, jede weitere Kostenposition
/// ist eine Leistungsart mit Abrechnung nach Leistung.
/// </summary>
public sealed class ServiceRateItem : EntityBase
{
    public Guid RateAgreementId { get; set; }
    public Guid CaseId { get; set; }
    public Guid? ActivityTypeId { get; set; }
    [Classified(DataSensitivity.Operational)]
    public string Name { get; set; } = string.Empty;
    public BillingUnit BillingUnit { get; set; } = BillingUnit.Hour;
    /// <summary>
    /// Null means no price has been entered; zero would be an explicit free rate instead.
    /// </summary>
    public decimal? UnitPrice { get; set; }
    public string Currency { get; set; } = "EUR";
    public RoundingRuleKind RoundingRule { get; set; }
    /// <summary>
    /// Step size in minutes used together with RoundingRule. With the default of 15, a 50-minute
    /// entry spans three full steps and one partial step.
    /// </summary>
    public int IncrementMinutes { get; set; } = 15;
    /// <summary>
    /// Null on either bound means no limit on that side.
    /// </summary>
    public decimal? MinimumUnits { get; set; }
    public decimal? MaximumUnits { get; set; }
    public bool IsBillable { get; set; } = true;
    public DateOnly? StartDate { get; set; }
    public DateOnly? EndDate { get; set; }
    public int SortOrder { get; set; }
    public bool IsActive { get; set; } = true;
}
