using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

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

public static class AssertionAudiences
{
    public const string ProLink = "ffl-pro-link";
}
