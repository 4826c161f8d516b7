using System.Text.RegularExpressions;

namespace GalneRen.Core.Services;

/// <summary>
/// Maskiert Betriebs-/Diagnosemeldungen, damit sie PII-frei bleiben:
/// E-Mail-Adressen und telefonnummernartige Folgen in freiem Text werden
/// durch einen einheitlichen Platzhalter ersetzt.
/// </summary>
public static partial class LogRedactor
{
    /// <summary>Einheitlicher Ersatz fuer redigierte Werte.</summary>
    public const string Mask = "[redigiert]";

    // Ungefähr/heuristisch gedacht - keine strenge RFC-Vollgrammatik:
    // einfaches E-Mail-Muster (Alias@Domain.TLD).
    [GeneratedRegex(@"[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}", RegexOptions.CultureInvariant)]
    private static partial Regex EmailRegex();

    // Einfaches, ungefähres Telefonnummernmuster (optionales "+", eine
    // fuehrende Ziffer, mindestens fuenf Ziffern oder Trenner und eine
    // abschliessende Ziffer) - kein exakter internationaler Standard.
    [GeneratedRegex(@"\+?[\d][\d\s/().\-]{5,}\d", RegexOptions.CultureInvariant)]
    private static partial Regex PhoneRegex();

    /// <summary>
    /// Ersetzt jede E-Mail- und Telefonnummer-artige Folge durch
    /// <see cref="Mask"/>. Reine Helper-Methode ohne Zustand.
    /// </summary>
    public static string Redact(string input)
    {
        if (string.IsNullOrEmpty(input)) return string.Empty;

        // Emails are masked first so an address becomes a single marker; the phone pattern cannot
        // match inside the marker, but running it first could mask only the alias digits and leave
        // the domain behind.
        var result = EmailRegex().Replace(input, Mask);
        result = PhoneRegex().Replace(result, Mask);
        return result;
    }

    /// <summary>
    /// Wie <see cref="Redact"/>, kappt zusaetzlich auf hoechstens
    /// <paramref name="maxLength"/> Zeichen. Bei <paramref name="maxLength"/>
    /// kleiner oder gleich 0 wird eine leere Zeichenfolge geliefert.
    /// </summary>
    public static string RedactForDiagnostics(string input, int maxLength = 0)
    {
        var redacted = Redact(input);
        // The default maxLength of 0 returns an empty string, not an uncut one.
        if (maxLength <= 0 || redacted.Length <= maxLength) return maxLength > 0 ? redacted : string.Empty;
        // The ellipsis is added, so the result has maxLength + 1 characters: "abcdefgh" with
        // maxLength 5 gives "abcde…".
        return redacted[..maxLength] + "…";
    }
}
