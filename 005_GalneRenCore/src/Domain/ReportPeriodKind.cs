/*
 * Report period kinds: Month (0, default), Year or Total.
 */
namespace GalneRen.Core.Domain;

public enum ReportPeriodKind
{
    Month = 0,
    Year = 1,
    Total = 2
}
