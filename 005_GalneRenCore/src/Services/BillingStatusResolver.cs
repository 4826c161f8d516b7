using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>
/// Derives a coarse, user-visible read-only <see cref="BillingStatus"/> for a service-rate item
/// from its current <c>IsBillable</c> flag. <c>Billable</c>/<c>NonBillable</c> are not new data —
/// they are derived from <c>IsBillable</c> here (see LIGHT-WORKSPACE.md TIER 2). No events,
/// settlement or coding rules are evaluated — that is MEDIUM/HEAVY.
/// </summary>
public static class BillingStatusResolver
{
    public static BillingStatus Derive(ServiceRateItem? item)
    {
        // A missing item reads as NotEvaluated, kept distinct from NonBillable.
        if (item is null)
        {
            return BillingStatus.NotEvaluated;
        }
        return item.IsBillable ? BillingStatus.Billable : BillingStatus.NonBillable;
    }
}
