namespace GalneRen.Core.Services;

/// <summary>Stable problem codes for recurring series.</summary>
public static class SeriesProblemCodes
{
    /// <summary>
    /// Stable codes: callers match on these strings, so changing one breaks that matching.
    /// </summary>
    public const string TimeZoneInvalid = "recurrence.timezone_invalid";

    public const string SplitBeforeSecondOccurrence = "recurrence.split_invalid";
}
