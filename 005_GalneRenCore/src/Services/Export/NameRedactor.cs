using System.Text.RegularExpressions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// The last line of defence of every service-contact document: even when data minimization is
/// switched off, no notebook entry, budget reason or tax note may reach the outside world naming
/// a family member. The people in the caseload are known precisely, so identifying data is
/// removed consistently by an explicit code replacement, never by a model's judgement.
/// </summary>
/// <remarks>
/// Whole-word, case-insensitive, with possessive endings ('s / ’s / s); special characters are
/// escaped. The first alias given for a term wins, which is why the inputs are the ordered
/// term→alias pairs.
/// </remarks>
public sealed class NameRedactor
{
    /// <summary>
    /// Titles and connectors that appear inside display names ("Frau", "und"). If they became
    /// terms, every such word in any text would be aliased. Single letters are already excluded by
    /// the length check.
    /// </summary>
    private static readonly HashSet<string> NonNameTokens = new(StringComparer.OrdinalIgnoreCase)
    {
        "Frau", "Herr", "Herrn", "Familie", "Fam", "Dr", "Prof", "Dipl", "Mrs", "Mr", "Ms", "Sra",
        "Sr", "Mme", "Mlle", "M", "und", "and", "y", "et", "u", "oder", "or", "ou", "o", "mit",
        "with", "con", "avec", "geb", "verw", "bzw", "sowie", "von", "vom", "van", "de", "der",
        "den", "die", "das", "des", "du", "la", "le", "les", "del", "di", "da", "dos", "zu", "zum",
        "zur", "of", "the", "c/o", "co"
    };

    private readonly Dictionary<string, string> _aliases;
    private readonly Regex? _pattern;

    public NameRedactor(IEnumerable<KeyValuePair<string, string>> termAliases)
    {
        ArgumentNullException.ThrowIfNull(termAliases);

        _aliases = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (term, alias) in termAliases)
        {
            var trimmed = term.Trim();
            if (trimmed.Length == 0)
            {
                continue;
            }
            // TryAdd keeps the first alias for a term, case-insensitively. Later duplicates are
            // ignored, so the order of the input pairs decides which alias wins.
            _aliases.TryAdd(trimmed, alias);

            // Umlauts travel without their diaeresis: a name written with "oe" instead of "ö"
            // must not leak unredacted.
            var transliterated = Transliterate(trimmed);
            // Only add the spelling when it differs. For example, "Jörg" also adds "Joerg", while
            // "Anna" adds nothing.
            if (!string.Equals(transliterated, trimmed, StringComparison.Ordinal))
            {
                _aliases.TryAdd(transliterated, alias);
            }
        }

        // With no terms there is no pattern, and Apply returns its input unchanged.
        if (_aliases.Count == 0)
        {
            return;
        }

        // Longer terms first: a full name must not be split into two partial matches.
        var union = string.Join(
            "|",
            _aliases.Keys
                .OrderByDescending(k => k.Length)
                .ThenBy(k => k, StringComparer.Ordinal)
                .Select(Regex.Escape));
        // The lookarounds stop a name matching inside a longer word, so "Anna" is left alone in
        // "Annaberg". Each alternative is optionally followed by 's, ’s or a bare s, and that
        // ending is kept: "Annas" becomes alias + "s". Matching that runs past two seconds throws
        // RegexMatchTimeoutException.
        _pattern = new Regex(
            @"(?<![\p{L}\p{N}])(?<name>" + union + @")(?<suffix>[’']s?|s)?(?![\p{L}\p{N}])",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant,
            TimeSpan.FromSeconds(2));
    }

    /// <summary>
    /// The caseload as redaction terms: each person's full names and, as a fallback for a call
    /// partner's first name alone, each person's name tokens — but only where exactly one person
    /// owns the token. Two people sharing a first name would otherwise be either falsely redacted
    /// or, worse, falsely passed through; the shared token gets the deliberately ambiguous alias
    /// instead.
    /// </summary>
    public static NameRedactor ForPeople(
        IEnumerable<KeyValuePair<Person, string>> peopleWithAliases,
        string ambiguousAlias)
    {
        ArgumentNullException.ThrowIfNull(peopleWithAliases);

        var terms = new List<KeyValuePair<string, string>>();
        var tokenOwners = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var (person, alias) in peopleWithAliases)
        {
            foreach (var fullName in FullNames(person))
            {
                terms.Add(new KeyValuePair<string, string>(fullName, alias));
            }

            foreach (var token in NameTokens(person))
            {
                // The first person to name a token owns it. A second person with a different alias
                // turns it ambiguous. The same alias seen again, such as a token in both the
                // display name and the given name, changes nothing.
                if (!tokenOwners.TryGetValue(token, out var owner))
                {
                    tokenOwners[token] = alias;
                }
                else if (!string.Equals(owner, alias, StringComparison.Ordinal))
                {
                    tokenOwners[token] = ambiguousAlias;
                }
            }
        }

        // Full names come before single tokens. Because the first alias wins, a full name keeps
        // its person's alias even if the same string is also a token.
        return new NameRedactor(terms.Concat(tokenOwners));
    }

    /// <summary>A person's names as they are commonly written: the display name and given and family name joined; no duplicates.</summary>
    public static IEnumerable<string> FullNames(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        var given = new[] { person.GivenName, person.FamilyName }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim());
        var fromParts = string.Join(" ", given);

        return new[] { person.DisplayName, fromParts }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim())
            .Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A person's individual name tokens (first and last name alike), with hyphenated names also split into their parts.</summary>
    public static IEnumerable<string> NameTokens(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        var tokens = new List<string>();
        foreach (var source in new[] { person.DisplayName, person.GivenName, person.FamilyName })
        {
            if (string.IsNullOrWhiteSpace(source))
            {
                continue;
            }
            foreach (var raw in source.Split(
                         new[] { ' ', ',', ';', '/', '(', ')', '\t' },
                         StringSplitOptions.RemoveEmptyEntries))
            {
                // Strips surrounding punctuation so "Dr." reduces to "Dr" and is then rejected as
                // a title.
                var token = raw.Trim('.', '-', '\'', '"');
                if (!IsNameToken(token))
                {
                    continue;
                }
                tokens.Add(token);
                // A double name yields both the whole and its parts. "Müller-Schmidt" gives
                // "Müller-Schmidt", "Müller" and "Schmidt", so either half written alone is still
                // caught.
                if (token.Contains('-'))
                {
                    tokens.AddRange(token.Split('-', StringSplitOptions.RemoveEmptyEntries).Where(IsNameToken));
                }
            }
        }

        return tokens.Distinct(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>A real name token: at least two characters starting with a letter, not a title or connector ("Frau", "und").</summary>
    private static bool IsNameToken(string token) =>
        token.Length >= 2
        && char.IsLetter(token[0])
        && !NonNameTokens.Contains(token);

    /// <summary>Whether the redactor has any terms to apply; when false, <see cref="Apply"/> returns the input unchanged.</summary>
    public bool IsEmpty => _pattern is null;

    /// <summary>Whether <paramref name="text"/> still contains any redaction term.</summary>
    public bool Matches(string text) => _pattern is not null && !string.IsNullOrEmpty(text) && _pattern.IsMatch(text);

    /// <summary>
    /// Replaces every known name by its alias, keeping a matched possessive ending. Unknown words
    /// are never touched — in particular compounds that start with a name stay intact.
    /// </summary>
    public string Apply(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text ?? string.Empty;
        }
        if (_pattern is null)
        {
            return text;
        }

        return _pattern.Replace(
            text,
            match =>
            {
                var name = match.Groups["name"].Value;
                // The lookup ignores case, so a match in any casing finds its alias. A match with
                // no entry is returned as it was.
                return _aliases.TryGetValue(name, out var alias)
                    ? alias + match.Groups["suffix"].Value
                    : match.Value;
            });
    }

    /// <summary>
    /// Only German umlauts and ß are mapped. For example, "Jürgen Weiß" becomes "Juergen Weiss".
    /// </summary>
    private static string Transliterate(string value) =>
        value.Replace("ä", "ae", StringComparison.Ordinal)
            .Replace("ö", "oe", StringComparison.Ordinal)
            .Replace("ü", "ue", StringComparison.Ordinal)
            .Replace("Ä", "Ae", StringComparison.Ordinal)
            .Replace("Ö", "Oe", StringComparison.Ordinal)
            .Replace("Ü", "Ue", StringComparison.Ordinal)
            .Replace("ß", "ss", StringComparison.Ordinal);
}
