namespace GalneRen.Core.Services;

/// <summary>
/// Why an address is not geocoded and cannot feed navigation. (§56 #7)
/// </summary>
/// <remarks>
/// Distinguishes the reasons so the navigation action can say <i>why</i> it is
/// unavailable rather than just showing it as inert.
/// </remarks>
public enum AddressIssue
{
    /// <summary>The address is acted on normally — no issue.</summary>
    None = 0,

    /// <summary>
    /// Only None is numbered; the rest follow on from 1 in declaration order, so inserting a member
    /// shifts every later value.
    /// </summary>
    PostalCodeInvalid,

    PostalCodeMissing,

    CityMissing,

    StreetMissing,

    CountryInvalid,
}
