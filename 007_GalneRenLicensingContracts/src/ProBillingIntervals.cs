/*
 * Holds lowercase text names for the monthly and yearly Pro billing intervals.
 */
namespace GalneRen.Licensing.Contracts;

public static class ProBillingIntervals
{
    public const string Monthly = "monthly";
    public const string Yearly = "yearly";
}
