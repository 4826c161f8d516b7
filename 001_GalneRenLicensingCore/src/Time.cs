using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

// Repeats GraceLevel, built from GraceEvaluator.cs.
#if false
/// <summary>
/// Urgent is declared after Expired, so ordinal comparisons do not follow severity.
/// </summary>
public enum GraceLevel
{
    Valid,
    Warning,
    Expired,
    Urgent,
}
#endif

public static class AssertionAudiences
{
    public const string ProLink = "ffl-pro-link";
}
