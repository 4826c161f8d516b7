/*
 * Billing status values; NotApplicable at 0 is what an unset field holds.
 */
namespace GalneRen.Core.Domain;

public enum BillingStatus
{
    NotApplicable = 0,
    NotEvaluated = 1,
    Billable = 2,
    NonBillable = 3,
    Excluded = 4
}
