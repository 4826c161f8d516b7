namespace GalneRen.Core.Security;

/// <summary>
/// Normalises candidate terms: trims them, drops blank ones and those shorter than three characters,
/// and removes case-insensitive duplicates.
/// </summary>
public static class ProtectedTerms
{
    public static IReadOnlyCollection<string> From(IEnumerable<string?> candidates)
    {
        // Case-insensitive set: of "Anna" and "anna" only the first seen is kept.
        HashSet<string> terms = new(StringComparer.OrdinalIgnoreCase);
        foreach (var candidate in candidates)
        {
            if (string.IsNullOrWhiteSpace(candidate)) continue;
            var term = candidate.Trim();
            // Length is checked after trimming, so "  ab " (two characters) is dropped.
            if (term.Length >= 3) terms.Add(term);
        }
        return terms;
    }
}
