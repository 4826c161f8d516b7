using System;
using System.Collections.Generic;
using System.Linq;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Pure language selection and sizing for <see cref="WindowsMediaOcrImageTextRecognizer"/>,
/// kept free of the Windows Runtime so it is covered by plain unit tests without Windows.
/// </summary>
public static class WindowsOcrPlanning
{
    /// <summary>Explicit fallbacks, in order, after the user-profile and app languages.</summary>
    private static readonly string[] FallbackLanguages = ["de-DE", "en-US"];

    /// <summary>
    /// The installed recognizer language to use, or null when none is installed.
    /// Candidates are tried in order — user-profile languages, then the application
    /// language, then <see cref="FallbackLanguages"/> — matching exactly first and then
    /// by primary subtag, so a profile of <c>de-DE</c> takes a machine installed with
    /// <c>de</c> (or the reverse) without falling through to an unrelated language.
    /// </summary>
    public static string? ChooseLanguage(
        IEnumerable<string> profileLanguages,
        string appLanguage,
        IReadOnlyList<string> availableLanguages)
    {
        if (availableLanguages.Count == 0)
        {
            return null;
        }

        foreach (var candidate in Candidates(profileLanguages, appLanguage))
        {
            // Exact (case-insensitive) match first — BCP-47 tags are case-insensitive.
            if (availableLanguages.FirstOrDefault(
                    a => string.Equals(a, candidate, StringComparison.OrdinalIgnoreCase)) is { } exact)
            {
                return exact;
            }

            // Then the primary subtag, so de-DE and de-AT both resolve to an installed de.
            var primary = PrimarySubtag(candidate);
            if (availableLanguages.FirstOrDefault(
                    a => string.Equals(PrimarySubtag(a), primary, StringComparison.OrdinalIgnoreCase)) is { } related)
            {
                return related;
            }
        }

        // Nothing matched: use the first installed language rather than none.
        return availableLanguages[0];
    }

    /// <summary>
    /// The size a decoded bitmap must be scaled down to before recognition, preserving
    /// aspect ratio; null when the image already fits.
    /// </summary>
    public static (uint Width, uint Height)? FitWithin(uint width, uint height, uint maxDimension)
    {
        if (width == 0 || height == 0 || maxDimension == 0)
        {
            return null;
        }

        var longest = Math.Max(width, height);
        if (longest <= maxDimension)
        {
            return null;
        }

        var scale = (double)maxDimension / longest;
        return ((uint)Math.Clamp(Math.Floor(width * scale), 1, maxDimension),
                (uint)Math.Clamp(Math.Floor(height * scale), 1, maxDimension));
    }

    private static IEnumerable<string> Candidates(IEnumerable<string> profileLanguages, string appLanguage)
    {
        foreach (var language in profileLanguages)
        {
            if (!string.IsNullOrWhiteSpace(language))
            {
                yield return language.Trim();
            }
        }

        if (!string.IsNullOrWhiteSpace(appLanguage))
        {
            yield return appLanguage.Trim();
        }

        foreach (var language in FallbackLanguages)
        {
            yield return language;
        }
    }

    private static string PrimarySubtag(string tag)
    {
        var separator = tag.IndexOfAny(['-', '_']);
        return separator < 0 ? tag : tag[..separator];
    }
}
