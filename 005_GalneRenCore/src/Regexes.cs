using System.Text.RegularExpressions;

namespace GalneRen.Core;

/// <summary>
/// Regex patterns compiled by the <c>GeneratedRegex</c> source generator,
/// so no regex has to be built at runtime on first use.
/// </summary>
internal static partial class Regexes
{
    /// <summary>RFC-5322-ish email pattern, conservative enough to avoid
    /// false hits on plain-text dates or numbers.</summary>
    [GeneratedRegex(@"[\w.+-]+@[\w-]+(\.[\w-]+)+")]
    internal static partial Regex Email();

    /// <summary>Conservative phone matcher: an optional "+", then at least
    /// 8 characters of digits, spaces, slashes or hyphens that start and
    /// end with a digit. The negative lookbehind and lookahead reject
    /// matches that sit inside a longer run of digits.</summary>
    [GeneratedRegex(@"(?<!\d)(\+?\d[\d /-]{6,}\d)(?!\d)")]
    internal static partial Regex Phone();

    /// <summary>DE-style date with optional year.</summary>
    [GeneratedRegex(@"\b\d{1,2}\.\d{1,2}\.(\d{2,4})?")]
    internal static partial Regex Date();

    /// <summary>Session-note section header at the start of the input
    /// (e.g. <c>OBSERVATIONS:</c>, <c>INTERVENTIONS:</c>, <c>ASSESSMENT:</c>,
    /// <c>AGREEMENTS:</c>, <c>NEXT_STEPS:</c>). Optional leading markdown
    /// <c>*</c> / <c>#</c> decoration the model occasionally emits, and
    /// whitespace and asterisks around the colon are tolerated.
    /// Case-insensitive.</summary>
    [GeneratedRegex(
        @"^\**#*\s*(OBSERVATIONS?|INTERVENTIONS?|ASSESSMENT|AGREEMENTS?|NEXT[ _]STEPS?)\s*\**\s*:\s*\**",
        RegexOptions.IgnoreCase)]
    internal static partial Regex SectionHeader();

    /// <summary>
    /// One <c>\p{L}+</c> run — a contiguous sequence of Unicode letters
    /// across all scripts (Latin, Cyrillic, Arabic, CJK, etc.). Digits of
    /// any script are not letters and end the run.
    /// </summary>
    [GeneratedRegex(@"\p{L}+")]
    internal static partial Regex Letters();

    /// <summary>
    /// Leading numeric bullet such as "1." or "2)" together with the
    /// whitespace that follows it, anchored at the start of the input.
    /// </summary>
    [GeneratedRegex(@"^\d+[.)]\s*", RegexOptions.None)]
    internal static partial Regex LeadingNumericBulletPrefix();

    /// <summary>
    /// Capturing variant of <see cref="LeadingNumericBulletPrefix"/>.
    /// <para>
    /// Matches the same prefix and captures:
    /// <list type="bullet">
    /// <item>Group 0: full match</item>
    /// <item>Group 1: the digit run</item>
    /// <item>Group 2: the rest of the line, without the newline</item>
    /// </list>
    /// </para>
    /// </summary>
    [GeneratedRegex(@"^(\d+)[.)]\s*(.*)$")]
    internal static partial Regex LeadingNumericBulletPrefixCapture();
}
