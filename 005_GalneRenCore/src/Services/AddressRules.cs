using System.Text.RegularExpressions;

namespace GalneRen.Core.Services;

/// <summary>
/// Completeness, validity and normalisation rules for shipping addresses.
/// </summary>
public static partial class AddressRules
{
    /// <summary>
    /// Validates a shipping address. Returns <see cref="AddressIssue.None"/> when it is fine.
    /// </summary>
    public static AddressIssue Check(
        string? street,
        string? houseNumber,
        string? postalCode,
        string? city,
        string? countryCode = "DE")
    {
        // An empty or whitespace country skips this check. Otherwise the trimmed value must be
        // exactly two ASCII letters of either case, so " de " passes.
        if (HasValue(countryCode) && !CountryPattern().IsMatch(countryCode!.Trim()))
        {
            return AddressIssue.CountryInvalid;
        }

        // Runs before the completeness checks, so a bad postal code is reported even when the
        // street or city is also missing. Only the first issue found is returned.
        if (!PostalCodes.IsValid(postalCode, countryCode))
        {
            return AddressIssue.PostalCodeInvalid;
        }

        if (HasValue(houseNumber) && !HasValue(street))
        {
            return AddressIssue.StreetMissing;
        }

        // A postal code without a street is allowed, but a street needs one.
        if (HasValue(street) && !HasValue(postalCode))
        {
            return AddressIssue.PostalCodeMissing;
        }

        // A street or a postal code requires the city as well.
        if ((HasValue(street) || HasValue(postalCode)) && !HasValue(city))
        {
            return AddressIssue.CityMissing;
        }

        return AddressIssue.None;
    }

    /// <summary>Maps an issue to a localisation key, for UI surfaces that show a text.</summary>
    public static string MessageKey(AddressIssue issue) => issue switch
    {
        AddressIssue.PostalCodeMissing => "Addr_PostalCodeMissing",
        AddressIssue.CityMissing => "Addr_CityMissing",
        AddressIssue.StreetMissing => "Addr_StreetMissing",
        AddressIssue.CountryInvalid => "Addr_CountryInvalid",
        _ => "Addr_PostalCodeInvalid",
    };

    /// <summary>Maps an issue to a short, stable code for tools that must not depend on text.</summary>
    public static string ErrorCode(AddressIssue issue) => issue switch
    {
        AddressIssue.PostalCodeMissing => "postal_missing",
        AddressIssue.CityMissing => "city_missing",
        AddressIssue.StreetMissing => "street_missing",
        AddressIssue.CountryInvalid => "country_invalid",
        _ => "postal_invalid",
    };

    /// <summary>
    /// Normalises a country to its ISO 3166-1 alpha-2 code, e.g. "de" becomes "DE".
    /// Returns null for an empty input. Validation is left to <see cref="Check"/>.
    /// </summary>
    public static string? NormalizeCountry(string? countryCode)
    {
        // Does no validation, so "Deutschland" becomes "DEUTSCHLAND".
        return string.IsNullOrWhiteSpace(countryCode) ? null : countryCode.Trim().ToUpperInvariant();
    }

    [GeneratedRegex(@"^[A-Za-z]{2}$")]
    private static partial Regex CountryPattern();

    /// <summary>
    /// Whitespace-only input counts as absent throughout.
    /// </summary>
    internal static bool HasValue(string? value) => !string.IsNullOrWhiteSpace(value);
}
