/*
 * Validates and canonicalizes six billing-basis values that arrive as strings, and converts
 * between key/value pairs, a BillingBasis object and JSON. TryNormalize is the single gate:
 * FromValues parses its invariant output again, so anything it accepts must round-trip through
 * invariant decimal.Parse, int.Parse or Enum.Parse. ToValues writes the same canonical forms.
 * Serialize and Deserialize share one options object, and an empty basis becomes null in both
 * directions. Money parsing infers the decimal and thousands separators from the text itself and
 * consults a culture only when a single separator is ambiguous.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// Contract for billing bases transmitted by the server. The keys match the names of the corresponding workspace
/// settings so that the values can be stored under the same keys.
/// </summary>
public static class BillingBasisKeys
{
    public const string HourlyRate = "BillingHourlyRate";
    public const string IncrementMinutes = "BillingIncrementMinutes";
    public const string RoundingRule = "BillingRoundingRule";
    public const string KilometerRate = "BillingKilometerRate";
    public const string TravelTimePercent = "BillingTravelTimePercent";
    public const string TaxMode = "BillingTaxMode";

    /// <summary>
    /// IsBillingKey checks membership here, and ToValues sizes its list from the length.
    /// </summary>
    public static readonly string[] All =
    [
        HourlyRate,
        IncrementMinutes,
        RoundingRule,
        KilometerRate,
        TravelTimePercent,
        TaxMode,
    ];

    /// <summary>
    /// Omits null properties and writes enums as names; because Serialize and Deserialize both use
    /// it, a serialized basis reads back the same.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// Array.IndexOf uses the default string equality, which is ordinal and case-sensitive, so
    /// "billinghourlyrate" is not a billing key.
    /// </summary>
    public static bool IsBillingKey(string key)
        => key is not null && Array.IndexOf(All, key) >= 0;

    /// <summary>
    /// The default arm covers RoundingRule and TaxMode, and also any unknown key.
    /// </summary>
    public static string ValueTypeOf(string key) => key switch
    {
        HourlyRate or KilometerRate => "decimal",
        IncrementMinutes or TravelTimePercent => "int",
        _ => "string",
    };

    public static bool TryNormalize(string key, string? raw, out string normalized)
        => TryNormalize(key, raw, culture: null, out normalized);

    public static bool TryNormalize(string key, string? raw, IFormatProvider? culture, out string normalized)
    {
        // A null culture gives no format hints, so a lone separator is always read as a decimal
        // point.
        var format = culture is null ? null : NumberFormatInfo.GetInstance(culture);
        // Stays empty on every failure path.
        normalized = string.Empty;
        var text = raw?.Trim();
        if (string.IsNullOrEmpty(text)) return false;

        // Each arm parses and range-checks together, so a parse failure, an out-of-range value or
        // an unknown key all yield null. NumberStyles.None rejects signs and separators such as
        // "+15" or "1,000". For the percentage, "25 %" becomes "25 " after TrimEnd, then "25"
        // after Trim.
        var result = key switch
        {
            HourlyRate when TryParseMoney(text, format, out var value)
                && value is > 0m and <= 1_000m => Money(value),
            KilometerRate when TryParseMoney(text, format, out var value)
                && value is >= 0m and <= 5m => Money(value),
            IncrementMinutes when int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                && value is >= 1 and <= 120 => value.ToString(CultureInfo.InvariantCulture),
            TravelTimePercent when int.TryParse(text.TrimEnd('%').Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out var value)
                && value is >= 0 and <= 100 => value.ToString(CultureInfo.InvariantCulture),
            RoundingRule when TryParseEnum<RoundingRuleKind>(text, out var value) => value.ToString(),
            TaxMode when TryParseEnum<EInvoiceTaxMode>(text, out var value) => value.ToString(),
            _ => null,
        };
        if (result is null) return false;
        normalized = result;
        return true;
    }

    /// <summary>
    /// Builds a billing basis from the usable values. Unknown keys or unusable values stay absent; if no value
    /// remains, null is returned.
    /// </summary>
    public static BillingBasis? FromValues(IEnumerable<KeyValuePair<string, string>> values)
    {
        ArgumentNullException.ThrowIfNull(values);
        // Every local starts null, so a key that never appears stays absent in the result.
        decimal? hourly = null; decimal? km = null; int? increment = null; int? trip = null;
        RoundingRuleKind? rounding = null; EInvoiceTaxMode? tax = null;
        foreach (var (key, raw) in values)
        {
            // A later valid duplicate overwrites an earlier one, but a later invalid value is
            // skipped and does not clear it.
            if (!TryNormalize(key, raw, out var normalized)) continue;
            switch (key)
            {
                // These parses do not fail, because TryNormalize emitted invariant text or a
                // defined enum name.
                case HourlyRate: hourly = decimal.Parse(normalized, CultureInfo.InvariantCulture); break;
                case KilometerRate: km = decimal.Parse(normalized, CultureInfo.InvariantCulture); break;
                case IncrementMinutes: increment = int.Parse(normalized, CultureInfo.InvariantCulture); break;
                case TravelTimePercent: trip = int.Parse(normalized, CultureInfo.InvariantCulture); break;
                case RoundingRule: rounding = Enum.Parse<RoundingRuleKind>(normalized); break;
                case TaxMode: tax = Enum.Parse<EInvoiceTaxMode>(normalized); break;
            }
        }

        var result = new BillingBasis
        {
            HourlyRate = hourly,
            IncrementMinutes = increment,
            RoundingRule = rounding,
            KilometerRate = km,
            TravelTimePercent = trip,
            TaxMode = tax,
        };
        // A basis that reports IsEmpty becomes null, matching Serialize and Deserialize.
        return result.IsEmpty ? null : result;
    }

    /// <summary>Serializable storage format; only non-null values are returned.</summary>
    public static IReadOnlyList<KeyValuePair<string, string>> ToValues(BillingBasis basis)
    {
        ArgumentNullException.ThrowIfNull(basis);
        var values = new List<KeyValuePair<string, string>>(All.Length);
        // Pairs come out in this fixed order, using the same canonical formats that TryNormalize
        // produces.
        if (basis.HourlyRate is { } hourly) values.Add(new(HourlyRate, Money(hourly)));
        if (basis.IncrementMinutes is { } increment) values.Add(new(IncrementMinutes, increment.ToString(CultureInfo.InvariantCulture)));
        if (basis.RoundingRule is { } rounding) values.Add(new(RoundingRule, rounding.ToString()));
        if (basis.KilometerRate is { } km) values.Add(new(KilometerRate, Money(km)));
        if (basis.TravelTimePercent is { } trip) values.Add(new(TravelTimePercent, trip.ToString(CultureInfo.InvariantCulture)));
        if (basis.TaxMode is { } tax) values.Add(new(TaxMode, tax.ToString()));
        return values;
    }

    public static string? Serialize(BillingBasis? basis)
        => basis is { IsEmpty: false } ? JsonSerializer.Serialize(basis, Json) : null;

    public static BillingBasis? Deserialize(string? json)
    {
        // Whitespace-only input is treated as no snapshot.
        if (string.IsNullOrWhiteSpace(json)) return null;
        try
        {
            // The JSON literal null deserializes to null and is handled like an empty basis.
            var value = JsonSerializer.Deserialize<BillingBasis>(json, Json);
            return value is null || value.IsEmpty ? null : value;
        }
        // Missing, older or unparsable managed snapshots fall back to the local settings.
        catch (JsonException) { return null; }
        catch (NotSupportedException) { return null; }
    }

    /// <summary>
    /// Converts an IFormatProvider to NumberFormatInfo for the private overload; a null culture
    /// means no grouping hint.
    /// </summary>
    internal static bool TryParseMoney(string value, IFormatProvider? culture, out decimal result)
    {
        var format = culture is null ? null : NumberFormatInfo.GetInstance(culture);
        return TryParseMoney(value, format, out result);
    }

    private static bool TryParseMoney(string value, NumberFormatInfo? format, out decimal result)
    {
        result = default;
        // Spaces are accepted only as thousand separators; they have no significance as decimal separators.
        var text = new string(value.Replace("€", string.Empty, StringComparison.Ordinal)
            .Where(c => c is not (' ' or '\u00A0' or '\u2009' or '\u202F')).ToArray());
        // Currency signs and space characters are stripped first; a minus sign, letters or an
        // empty remainder then fail.
        if (text.Length == 0 || text.Any(c => !char.IsAsciiDigit(c) && c is not ('.' or ',')))
            return false;

        var lastDot = text.LastIndexOf('.');
        var lastComma = text.LastIndexOf(',');
        char? decimalSep = null;
        char? thousandsSep = null;
        if (lastDot >= 0 && lastComma >= 0)
        {
            // When both separators appear, the later one is the decimal separator: "1.234,56"
            // gives decimal ',' and thousands '.'.
            decimalSep = lastDot > lastComma ? '.' : ',';
            thousandsSep = lastDot > lastComma ? ',' : '.';
        }
        else if (lastDot >= 0 || lastComma >= 0)
        {
            // A unique separator is ambiguous without complete culture information: “115.50” would be read as 11,550.
            // In such a case, require exactly the locale-specific thousands separator followed by three digits.
            var separator = lastDot >= 0 ? '.' : ',';
            // A repeated separator means grouping: "1,234,567" reads as 1234567. A single one
            // counts as grouping only under the culture test: "1.500" is 1500 for a culture whose
            // group separator is '.' and decimal separator is ',', but 1.5 without a culture.
            var ambiguousGrouping = text.IndexOf(separator) != text.LastIndexOf(separator) || IsCultureThousandsGroup(text, separator, format);
            decimalSep = ambiguousGrouping ? null : separator;
            thousandsSep = ambiguousGrouping ? separator : null;
        }

        var integer = text;
        var fraction = string.Empty;
        if (decimalSep is char decimalSeparator)
        {
            var index = text.LastIndexOf(decimalSeparator);
            // Guards against a second occurrence of the decimal separator.
            if (text.IndexOf(decimalSeparator) != index) return false;
            integer = text[..index];
            fraction = text[(index + 1)..];
            if (fraction.Contains('.') || fraction.Contains(',')) return false;
        }

        if (thousandsSep is char thousandsSeparator)
        {
            var groups = integer.Split(thousandsSeparator);
            var first = groups[0].Length;
            // Only leading 1‑3 digit groups followed by exact three-digit blocks are accepted; arbitrary separator placement stays invalid.
            if (first is < 1 or > 3 || groups.Skip(1).Any(g => g.Length != 3)) return false;
            integer = string.Concat(groups);
        }

        // A bare "." or "," leaves both parts empty and is rejected; ".5" continues as "0.5".
        if (integer.Length == 0 && fraction.Length == 0) return false;
        var invariant = (integer.Length == 0 ? "0" : integer) + (fraction.Length > 0 ? "." + fraction : string.Empty);
        // More than four decimals fails: 1.23456 rounds to 1.2346, which differs from the parsed
        // value.
        return decimal.TryParse(invariant, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result)
            && decimal.Round(result, 4) == result;
    }

    private static bool IsCultureThousandsGroup(string text, char separator, NumberFormatInfo? format)
    {
        // Without format information, a lone separator is never taken as grouping.
        if (format is null) return false;
        var s = separator.ToString();
        // The separator must be the culture's group separator and must differ from its decimal
        // separator.
        if (format.NumberGroupSeparator != s || format.NumberDecimalSeparator == s) return false;
        var index = text.IndexOf(separator);
        var integer = text[..index];
        // Needs exactly three trailing digits and one to three leading digits without a leading
        // zero, so "0.500" and "1.5000" stay decimals.
        return text.Length - index - 1 == 3 && integer.Length is >= 1 and <= 3 && integer[0] != '0';
    }

    private static bool TryParseEnum<T>(string value, out T result) where T : struct, Enum
    {
        // Numeric serialization is invariant decimal. Never parse numbers according to culture (e.g. "1,1").
        if (int.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out var numeric))
        {
            // Any numeric value is converted, but only a defined member passes, so "99" fails;
            // NumberStyles.None already rejects "-1".
            result = (T)Enum.ToObject(typeof(T), numeric);
            return Enum.IsDefined(result);
        }
        // Names match case-insensitively; text with a comma is rejected because Enum.TryParse
        // would otherwise combine comma-separated names.
        return Enum.TryParse(value, ignoreCase: true, out result) && Enum.IsDefined(result)
               && !value.Contains(',', StringComparison.Ordinal);
    }

    /// <summary>
    /// Emits two to four decimals: 12.5 becomes "12.50" and 0.1234 stays "0.1234"; parsed inputs
    /// never have more than four decimals.
    /// </summary>
    private static string Money(decimal value) => value.ToString("0.00##", CultureInfo.InvariantCulture);
}
