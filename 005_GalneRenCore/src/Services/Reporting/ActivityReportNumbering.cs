using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// Pure formatting + parsing for activity-report numbers.
///
/// Client-offered format:  TN-YYYY-XXXX-XXXX-NNNN+   (NNNN+ = device-local sequence)
/// Server-issued format:   TN-YYYY-SRV-NNNN+          (NNNN+ = never-reused server sequence)
///
/// Kept free of I/O so it is fully unit-testable.
/// </summary>
public static partial class ActivityReportNumbering
{
    public const string Prefix = "TN";
    public const string ServerCode = "SRV";

    // 32-char alphabet: no ambiguous I, O, L.
    private const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";
    public const int DeviceCodeLength = 8;

    /// <summary>Bounded at 40 chars so an arbitrary string cannot become an oversized key.</summary>
    public const int MaxLength = 40;

    [GeneratedRegex(
        @"^TN-(?<year>\d{4})-(?:(?<server>SRV)|(?<a>[0-9A-HJKMNP-TV-Z]{4})-(?<b>[0-9A-HJKMNP-TV-Z]{4}))-(?<seq>\d{4,9})$",
        RegexOptions.CultureInvariant)]
    private static partial Regex NumberPattern();

    /// <summary>A random 8-char device code for the offline-ID generator.</summary>
    public static string NewDeviceCode()
    {
        Span<char> buffer = stackalloc char[DeviceCodeLength];
        for (var i = 0; i < buffer.Length; i++)
        {
            // Eight picks from 32 symbols give 32^8 = 2^40 possible codes.
            buffer[i] = Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)];
        }
        return new string(buffer);
    }

    /// <summary>
    /// The check is case-sensitive, so lowercase codes are rejected rather than normalised.
    /// </summary>
    public static bool IsValidDeviceCode(string? code)
        => code is not null && code.Length == DeviceCodeLength && code.All(c => Alphabet.Contains(c));

    /// <summary>Best-effort client number. The server assigns the authoritative one.</summary>
    public static string ClientNumber(int year, string deviceCode, int sequence)
    {
        if (!IsValidDeviceCode(deviceCode))
        {
            throw new ArgumentException("Invalid device code.", nameof(deviceCode));
        }

        ValidateParts(year, sequence);
        // D4 pads short values only. For example, (2025, "ABCD1234", 7) gives
        // "TN-2025-ABCD-1234-0007", and sequence 12345 stays five digits.
        return $"{Prefix}-{year.ToString("D4", CultureInfo.InvariantCulture)}-{deviceCode[..4]}-{deviceCode[4..]}-{sequence.ToString("D4", CultureInfo.InvariantCulture)}";
    }

    public static string ServerNumber(int year, int sequence)
    {
        ValidateParts(year, sequence);
        return $"{Prefix}-{year.ToString("D4", CultureInfo.InvariantCulture)}-{ServerCode}-{sequence.ToString("D4", CultureInfo.InvariantCulture)}";
    }

    /// <summary>
    /// Normalisation applied before any comparison:
    /// trim + invariant uppercase only.
    /// </summary>
    public static string Normalize(string? value)
        => (value ?? string.Empty).Trim().ToUpperInvariant();

    /// <summary>
    /// Parses a number. The sequence part accepts 4 to 9 digits and must be at least 1.
    /// </summary>
    public static bool TryParse(string? value, out ActivityReportNumber number)
    {
        number = new ActivityReportNumber(0, null, 0);
        var candidate = Normalize(value);

        // Rejecting overlong input before the regex keeps matching cheap. Whitespace-only input
        // trims to empty and fails here.
        if (candidate.Length is > MaxLength or 0)
        {
            return false;
        }

        var match = NumberPattern().Match(candidate);
        if (!match.Success)
        {
            return false;
        }

        var year = int.Parse(match.Groups["year"].Value, CultureInfo.InvariantCulture);

        // NumberStyles.None rejects signs and spaces. The minimum of four digits still allows
        // "0000", which parses to 0 and is rejected.
        if (!int.TryParse(match.Groups["seq"].Value, NumberStyles.None, CultureInfo.InvariantCulture, out var sequence) || sequence < 1)
        {
            return false;
        }

        // Server numbers carry no device code. Client codes are rejoined without the hyphen,
        // giving the eight characters IsValidDeviceCode expects.
        var deviceCode = match.Groups["server"].Success
            ? null
            : match.Groups["a"].Value + match.Groups["b"].Value;

        number = new ActivityReportNumber(year, deviceCode, sequence);
        return true;
    }

    /// <summary>
    /// True only for server-issued numbers of the given year, and only within <c>[1, int.MaxValue]</c>.
    /// </summary>
    public static bool TryParseSequence(string? value, int year, out int sequence)
    {
        sequence = 0;
        if (!TryParse(value, out var parsed) || !parsed.IsServerIssued || parsed.Year != year)
        {
            return false;
        }
        sequence = parsed.Sequence;
        return true;
    }

    private static void ValidateParts(int year, int sequence)
    {
        // The 2000–9999 range keeps the year exactly four digits, so formatted numbers match the
        // year group.
        if (year is < 2000 or > 9999)
        {
            throw new ArgumentOutOfRangeException(nameof(year));
        }
        if (sequence < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(sequence));
        }
    }
}
