using System.Text.RegularExpressions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

/// <summary>Autocomplete and dedupe for the shared institutions dataset (FA 5.18).</summary>
public static partial class InstitutionAutocomplete
{
    /// <summary>
    /// Returns empty for null or whitespace-only input. Otherwise it trims and collapses every
    /// whitespace run, including tabs and line breaks, to one space: "  Jugend \t amt " becomes
    /// "Jugend amt".
    /// </summary>
    public static string Normalize(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return string.Empty;
        }
        return WhitespaceRegex().Replace(name.Trim(), " ");
    }

    /// <summary>
    /// Key shared by suggestion and duplicate checks. All comparisons on it are ordinal.
    /// </summary>
    public static string CompareKey(string name) => Normalize(name).ToLowerInvariant();

    /// <summary>
    /// Manual suggestions from the dataset — the field must stay free-text (FA 5.17).
    /// Ranks exact, then prefix, then substring matches.
    /// </summary>
    public static IReadOnlyList<InstitutionReference> Suggest(
        IEnumerable<InstitutionReference> all, string query, InstitutionType? type = null, int max = 10)
    {
        ArgumentNullException.ThrowIfNull(all);
        var pool = all.Where(i => i.IsActive);
        if (type is { } t)
        {
            pool = pool.Where(i => i.Types.Contains(t));
        }
        var key = CompareKey(query);
        IEnumerable<InstitutionReference> ranked;
        if (key.Length == 0)
        {
            ranked = pool.OrderBy(i => CompareKey(i.Name), StringComparer.Ordinal);
        }
        else
        {
            // Prefix matches sort before other substring matches because true orders first when
            // descending. An exact match equals the key, and the key sorts ordinally before any
            // longer name that starts with it, so it leads the prefix group.
            ranked = pool
                .Where(i => CompareKey(i.Name).Contains(key, StringComparison.Ordinal))
                .OrderByDescending(i => CompareKey(i.Name).StartsWith(key, StringComparison.Ordinal))
                .ThenBy(i => CompareKey(i.Name), StringComparer.Ordinal);
        }
        // A name may exist under several types; de-duplicate by name.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        var result = new List<InstitutionReference>();
        foreach (var institution in ranked)
        {
            // The first entry in rank order wins, and the limit counts distinct names only.
            if (seen.Add(CompareKey(institution.Name)))
            {
                result.Add(institution);
                if (result.Count >= max)
                {
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>The existing institution with the same normalized name, if any (for duplicate warnings).</summary>
    public static InstitutionReference? FindDuplicate(IEnumerable<InstitutionReference> all, string name)
    {
        ArgumentNullException.ThrowIfNull(all);
        var key = CompareKey(name);
        // Unlike Suggest, this also checks inactive entries, and the first match in input order
        // wins.
        return all.FirstOrDefault(i => CompareKey(i.Name) == key);
    }

    [GeneratedRegex("\\s+")]
    private static partial Regex WhitespaceRegex();
}
