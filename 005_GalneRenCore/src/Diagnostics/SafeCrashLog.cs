using System.Globalization;
using System.Text.RegularExpressions;
using GalneRen.Core.Services;

namespace GalneRen.Core.Diagnostics;

/// <summary>
/// Reads a queued crash log for upload. A log holds "Timestamp:", "Context:" and "Exception:"
/// lines followed by the stack trace; the summary fields are taken from those lines, and the text
/// that leaves the device is masked (contact data, user folders) and cut to a length.
/// </summary>
public static partial class SafeCrashLog
{
    /// <summary>The moment of the crash from the "Timestamp:" line (ISO 8601), or null.</summary>
    public static DateTimeOffset? ExtractTimestamp(string? log) =>
        Field(log, "Timestamp") is { } text
        && DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var at)
            ? at
            : null;

    /// <summary>The type of the exception ("System.InvalidOperationException"), or empty.</summary>
    public static string ExtractExceptionType(string? log)
    {
        var line = Field(log, "Exception") ?? log ?? string.Empty;
        var match = ExceptionType().Match(line);
        return match.Success ? match.Value : string.Empty;
    }

    /// <summary>Where the crash was caught (the "Context:" line), or empty.</summary>
    public static string ExtractContextTag(string? log) => Field(log, "Context") ?? string.Empty;

    /// <summary>
    /// The log as it may be uploaded: e-mail addresses and phone-like numbers masked, the user
    /// part of home folders replaced, cut to <paramref name="maxLength"/> characters.
    /// </summary>
    public static string SanitizeForUpload(string? log, int maxLength)
    {
        var text = UserFolder().Replace(log ?? string.Empty, "${root}~");
        text = LogRedactor.Redact(text);
        return text.Length <= maxLength ? text : text[..maxLength];
    }

    private static string? Field(string? log, string name)
    {
        if (string.IsNullOrEmpty(log)) return null;
        foreach (var line in log.Split('\n'))
        {
            var trimmed = line.Trim();
            if (trimmed.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase))
            {
                var value = trimmed[(name.Length + 1)..].Trim();
                return value.Length > 0 ? value : null;
            }
        }
        return null;
    }

    [GeneratedRegex(@"\b(?:[A-Za-z_][A-Za-z0-9_]*\.)*[A-Za-z_][A-Za-z0-9_]*(?:Exception|Error)\b")]
    private static partial Regex ExceptionType();

    [GeneratedRegex(@"(?<root>/home/|/Users/|[A-Za-z]:\\Users\\)[^/\\\s]+", RegexOptions.IgnoreCase)]
    private static partial Regex UserFolder();
}
