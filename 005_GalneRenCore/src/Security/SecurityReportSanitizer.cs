using System.Text.RegularExpressions;
using GalneRen.Core.Services;

namespace GalneRen.Core.Security;

/// <summary>
/// Cleans free text before it may leave the device in a support or security report: contact data
/// is masked, text is cut to a length, and protected terms (names from the workspace) are found.
/// </summary>
public static partial class SecurityReportSanitizer
{
    /// <summary>E-mail addresses and phone-like runs masked (<see cref="LogRedactor"/>); null gives empty.</summary>
    public static string Redact(string? value) => LogRedactor.Redact(value ?? string.Empty);

    /// <summary>Trimmed and cut to at most <paramref name="maxLength"/> characters.</summary>
    public static string Clip(string? value, int maxLength)
    {
        var text = (value ?? string.Empty).Trim();
        return text.Length <= maxLength ? text : text[..maxLength].TrimEnd();
    }

    /// <summary>The first protected term the text contains (ignoring case), or null.</summary>
    public static string? FindProtectedTerm(string? text, IReadOnlyCollection<string> protectedTerms)
    {
        ArgumentNullException.ThrowIfNull(protectedTerms);
        if (string.IsNullOrWhiteSpace(text)) return null;
        return protectedTerms.FirstOrDefault(term =>
            !string.IsNullOrWhiteSpace(term) && text.Contains(term.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A single e-mail address (alias@domain.tld) and nothing else.</summary>
    public static bool LooksLikeContactAddress(string? value) =>
        !string.IsNullOrWhiteSpace(value) && ContactAddress().IsMatch(value.Trim());

    [GeneratedRegex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9\-]+(\.[A-Za-z0-9\-]+)*\.[A-Za-z]{2,}$", RegexOptions.CultureInvariant)]
    private static partial Regex ContactAddress();
}
