/*
 * Quota periods: Total at 0, then Daily through Yearly, with fixed values.
 */
namespace GalneRen.Core.Domain;

public enum QuotaPeriod
{
    Total = 0,
    Daily = 1,
    Weekly = 2,
    Monthly = 3,
    Yearly = 4
}
