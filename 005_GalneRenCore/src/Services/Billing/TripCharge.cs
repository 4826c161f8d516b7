using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// One trip's kilometer charge — priced under a contract item where one applies, otherwise at an
/// allowance rate.
/// </summary>
public sealed record TripCharge(
    Guid TripId,
    Guid CaseId,
    DateOnly Date,
    decimal Kilometers,
    Guid? AnchorEntryId,
    ServiceRateItem? ContractItem,
    decimal? AllowanceRate,
    bool AnchorPinnedKilometer,
    Guid? MeasureId)
{
    /// <summary>The trip's amount; <c>null</c> when there is neither a contract item nor an
    /// allowance rate.</summary>
    public decimal? Amount => ContractItem is not null
        ? BillingCalculator.ComputeAmount(BillingTravel.KilometerUnits(ContractItem, Kilometers),
            ContractItem.UnitPrice)
        : AllowanceRate is { } rate ? BillingCalculator.ComputeAmount(Kilometers, rate) : null;
}
