using System.Text.RegularExpressions;

namespace GalneRen.Core.Services;

/// <summary>
/// Lightweight, country-aware postal-code validation for the parent
/// profile. Germany is the primary locale (5 digits); other locales
/// get a loose match so the parent isn't blocked from saving an
/// address they typed in. We don't ship a full postal-code database —
/// the goal is "no obvious typos like 'ASDF' in the Plz column", not
/// authoritative geolocation.
/// </summary>
public static partial class PostalCodes
{
    /// <summary>
    /// Returns true when the supplied <paramref name="postalCode"/> is
    /// blank (the parent hasn't filled it in yet — that's still valid
    /// since the column is nullable) or matches the country-specific
    /// pattern. Unknown / unsupported country codes fall through to the
    /// loose generic match.
    /// </summary>
    public static bool IsValid(string? postalCode, string? countryCode = "DE")
    {
        // Trimming first lets " 12345 " pass and makes whitespace-only input count as blank.
        var trimmed = (postalCode ?? string.Empty).Trim();
        if (trimmed.Length == 0)
        {
            return true;
        }

        // A null or blank country code counts as Germany, so it gets the strict five-digit check,
        // not the loose one.
        if (!string.IsNullOrWhiteSpace(countryCode)
            && !string.Equals(countryCode.Trim(), "DE", StringComparison.OrdinalIgnoreCase))
        {
            return OtherPattern().IsMatch(trimmed);
        }

        return GermanPattern().IsMatch(trimmed);
    }

    [GeneratedRegex("^[0-9]{5}$")]
    private static partial Regex GermanPattern();

    /// <summary>
    /// Two to ten characters, the first a letter or digit; "A" fails, "SW1A 1AA" passes.
    /// </summary>
    [GeneratedRegex("^[A-Za-z0-9][A-Za-z0-9 -]{1,9}$")]
    private static partial Regex OtherPattern();
}
