using GalneRen.Core.Domain;
using GalneRen.Scheduling;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// The single point that yields a billable entry's charge for the invoice line. Entries whose
/// status <see cref="IsExcluded"/> are not charged through the standard rate.
/// </summary>
public static class EntryBilling
{
    /// <summary>Whether the entry's billing status keeps it from being charged through the
    /// standard rate.</summary>
    public static bool IsExcluded(WorkTimeEntry entry)
    {
        ArgumentNullException.ThrowIfNull(entry);

        return entry.BillingStatus is BillingStatus.NonBillable or BillingStatus.Excluded;
    }

    /// <summary>
    /// The entry's charge for the invoice line. A contract <paramref name="item"/> WINS and is
    /// computed from its own unit, rounding and limits, falling back to <paramref name="basis"/>'s
    /// standard rate only when there is no contract item. <c>null</c> where there is nothing to
    /// charge: no hourly rate, or an excluded status.
    /// </summary>
    public static EntryCharge? Compute(WorkTimeEntry entry, ServiceRateItem? item, BillingBasis? basis, bool isTravel)
    {
        ArgumentNullException.ThrowIfNull(entry);

        // The contract price WINS on the charge path.
        if (item is not null)
        {
            // Status is not checked on this path, so an entry with a contract item is charged even
            // when IsExcluded would be true. Units come only from the item's unit, rounding,
            // increment and min/max limits.
            var units = BillingCalculator.ComputeUnits(
                item.BillingUnit,
                entry.Minutes, 0,
                item.RoundingRule, item.IncrementMinutes,
                item.MinimumUnits, item.MaximumUnits);

            return new EntryCharge(units, BillingCalculator.ComputeAmount(units, item.UnitPrice), false);
        }

        // Both a set hourly rate and a non-excluded status are needed. isTravel reaches only the
        // amount, so travel changes the price but not the billed units.
        if (basis?.HourlyRate is not null && !IsExcluded(entry))
            return new EntryCharge(basis.TimeUnits(entry.Minutes), basis.TimeAmount(entry.Minutes, isTravel), true);

        // Null means nothing to charge, which is different from a zero amount.
        return null;
    }
}
