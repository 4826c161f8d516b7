using System.Globalization;

namespace GalneRen.Core.Services.Billing;

/// <summary>
/// How invoice numbers are composed, in one place.
/// </summary>
public static class InvoiceNumbering
{
    public const string DefaultPrefix = "RE-{yyyy}-";

    /// <summary>
    /// An empty prefix means the default; in any prefix {yyyy} and {mm} are replaced with
    /// the date's year and month.
    /// </summary>
    public static string ResolvePrefix(string? prefix, DateOnly date)
    {
        var pattern = string.IsNullOrWhiteSpace(prefix) ? DefaultPrefix : prefix;
        // {mm} is zero-padded, so March becomes "03"; placeholders are matched case-sensitively,
        // so {YYYY} is left as written.
        return pattern
            .Replace("{yyyy}", date.Year.ToString("0000", CultureInfo.InvariantCulture), StringComparison.Ordinal)
            .Replace("{mm}", date.Month.ToString("00", CultureInfo.InvariantCulture), StringComparison.Ordinal);
    }

    /// <summary>
    /// The number a draft takes: the resolved prefix followed by the counter, at least 1,
    /// written with four digits.
    /// </summary>
    public static string Format(string? prefix, int number, DateOnly date)
        => ResolvePrefix(prefix, date) + Math.Max(1, number).ToString("0000", CultureInfo.InvariantCulture);

    /// <summary>
    /// Whether a number belongs to <paramref name="prefix"/>'s series - what it starts with -
    /// and carries a counter: at least four digits, not all of them zero.
    /// </summary>
    public static bool MatchesSeries(string? number, string? prefix, DateOnly date)
    {
        if (string.IsNullOrWhiteSpace(number))
        {
            return false;
        }
        var series = ResolvePrefix(prefix, date);
        var candidate = number.Trim();
        // The series is matched case-sensitively and after trimming, so a prefix that differs only
        // in case is treated as another series.
        if (!candidate.StartsWith(series, StringComparison.Ordinal))
        {
            return false;
        }
        var counter = candidate[series.Length..];
        // Four digits is the minimum, not a fixed width, so RE-2025-12345 still matches, while
        // RE-2025-0000 and RE-2025-12 do not.
        return counter.Length >= 4
            && counter.All(char.IsAsciiDigit)
            && counter.Any(c => c != '0');
    }

    /// <summary>
    /// The counter of a number - its trailing digits - or 0 when none is recognised.
    /// </summary>
    public static int CounterOf(string number)
    {
        var candidate = number.Trim();
        var start = candidate.Length;
        // Only trailing ASCII digits are taken, so for "RE-2025-0042" this gives 42; the digits of
        // the year are cut off by the hyphen.
        while (start > 0 && char.IsAsciiDigit(candidate[start - 1]))
        {
            start--;
        }
        // Too many digits to fit in an int fail TryParse and yield 0, as does a number that does
        // not end in a digit.
        return start < candidate.Length
            && int.TryParse(candidate[start..], NumberStyles.None, CultureInfo.InvariantCulture, out var parsed)
            ? parsed : 0;
    }
}

/// <summary>
/// The invoice numbers handed out during one session, per recipient, so a recipient keeps
/// the number it was given and a number is not given to two. Nothing here persists.
/// </summary>
public sealed class InvoiceNumberSession
{
    /// <summary>
    /// Recipient keys are compared case-sensitively, while exported numbers are compared ignoring
    /// case.
    /// </summary>
    private readonly Dictionary<string, string> _byRecipient = new(StringComparer.Ordinal);
    private readonly Dictionary<string, string> _exported = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>The number a recipient took earlier this session, or null.</summary>
    public string? AssignedTo(string recipientKey)
        => _byRecipient.TryGetValue(recipientKey, out var number) ? number : null;

    /// <summary>
    /// The number this recipient will be given: its own if one was assigned already this
    /// session, otherwise the next one the series offers.
    /// </summary>
    public string Suggest(string recipientKey, string prefix, int nextNumber, DateOnly date)
        => AssignedTo(recipientKey) ?? InvoiceNumbering.Format(prefix, nextNumber, date);

    /// <summary>
    /// Whether the number is already taken this session by another recipient. The same
    /// recipient using it again is not a collision.
    /// </summary>
    public bool IsUsedByOther(string recipientKey, string number)
        => _exported.TryGetValue(number.Trim(), out var owner) && !string.Equals(owner, recipientKey, StringComparison.Ordinal);

    /// <summary>Records a number given to a recipient and returns the next counter.</summary>
    public int Commit(string recipientKey, string number, string prefix, int nextNumber, DateOnly date)
    {
        var trimmed = number.Trim();
        // A recipient's earlier number is replaced, but the old one stays in the exported set and
        // still blocks other recipients.
        _byRecipient[recipientKey] = trimmed;
        // TryAdd keeps the first owner of a number, so a later commit of the same number by
        // another recipient does not take it over.
        _exported.TryAdd(trimmed, recipientKey);
        // A number other than the one the series offered leaves the counter where it was.
        var advance = string.Equals(trimmed, InvoiceNumbering.Format(prefix, nextNumber, date), StringComparison.OrdinalIgnoreCase);
        // A counter of 0 or below is treated as 1, so committing RE-2025-0001 from nextNumber 0
        // returns 2.
        return advance ? Math.Max(1, nextNumber) + 1 : nextNumber;
    }
}
