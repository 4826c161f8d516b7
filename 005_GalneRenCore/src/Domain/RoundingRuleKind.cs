/*
 * Rounding rules; Exact at 0 is the default, followed by three increment roundings.
 */
namespace GalneRen.Core.Domain;

public enum RoundingRuleKind
{
    Exact = 0,
    RoundUpToIncrement = 1,
    RoundDownToIncrement = 2,
    RoundNearestIncrement = 3
}
