using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Text helpers of the case import: normalised lookup keys, cleaned values and the parsers for
/// dates, names, addresses, phone numbers, e-mail addresses, gender and marital status as they
/// appear in German case files.
/// </summary>
public static partial class CaseImportText
{
    private static readonly string[] Placeholders = ["-", "--", "—", "–", "/", "./.", "k.a.", "ka", "keineangabe", "keineangaben", "entfaellt", "na"];

    /// <summary>
    /// Lookup key: lower case, umlauts and ß spelled out (ä → ae, ß → ss), everything but letters
    /// and digits removed. "Geb. am" becomes "gebam".
    /// </summary>
    public static string Key(string? text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        var key = new StringBuilder(text.Length);
        foreach (var c in text.ToLowerInvariant())
        {
            switch (c)
            {
                case 'ä': key.Append("ae"); break;
                case 'ö': key.Append("oe"); break;
                case 'ü': key.Append("ue"); break;
                case 'ß': key.Append("ss"); break;
                default:
                    if (char.IsLetterOrDigit(c)) key.Append(c);
                    break;
            }
        }
        return key.ToString();
    }

    /// <summary>Line breaks and runs of white space become single spaces; the result is trimmed.</summary>
    public static string SingleLine(string? text) =>
        string.IsNullOrEmpty(text) ? string.Empty : Whitespace().Replace(text, " ").Trim();

    /// <summary>
    /// The value on one line without leading or trailing separators (":", "-", "|" …); null when
    /// nothing is left or the value only says that nothing is known ("-", "k. A.", "keine Angabe").
    /// </summary>
    public static string? Clean(string? text)
    {
        var line = SingleLine(text).Trim(' ', ':', ';', ',', '|', '-', '–', '—', '*', '•');
        if (line.Length == 0 || Placeholders.Contains(Key(line)) || Placeholders.Contains(line)) return null;
        return line;
    }

    /// <summary>Only the digits, so differently written numbers compare equal.</summary>
    public static string Digits(string? text) =>
        string.IsNullOrEmpty(text) ? string.Empty : new string(text.Where(char.IsDigit).ToArray());

    /// <summary>The words of a text in lower case (runs of letters and digits).</summary>
    public static IEnumerable<string> Words(string? text) =>
        string.IsNullOrEmpty(text)
            ? []
            : WordRun().Matches(text).Select(m => m.Value.ToLowerInvariant());

    /// <summary>
    /// The first date in the text: "21.10.2026", "21.10.26", "2026-10-21" or "21/10/2026". A
    /// two-digit year is taken in the century that keeps it at most one year after
    /// <paramref name="today"/>.
    /// </summary>
    public static DateOnly? ParseDate(string? text, DateOnly today)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        if (IsoDate().Match(text) is { Success: true } iso
            && TryDate(int.Parse(iso.Groups[1].Value, CultureInfo.InvariantCulture), int.Parse(iso.Groups[2].Value, CultureInfo.InvariantCulture),
                int.Parse(iso.Groups[3].Value, CultureInfo.InvariantCulture)) is { } isoDate)
            return isoDate;
        foreach (Match m in GermanDate().Matches(text))
        {
            var day = int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            var month = int.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
            var year = int.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture);
            if (m.Groups[3].Value.Length == 2)
            {
                year += today.Year / 100 * 100;
                if (year > today.Year + 1) year -= 100;
            }
            if (TryDate(year, month, day) is { } date) return date;
        }
        return null;
    }

    private static DateOnly? TryDate(int year, int month, int day) =>
        year is >= 1 and <= 9999 && month is >= 1 and <= 12 && day >= 1 && day <= DateTime.DaysInMonth(year, month)
            ? new DateOnly(year, month, day)
            : null;

    /// <summary>
    /// One name: "Nachname, Vorname" or "Vorname Nachname"; a leading "Frau"/"Herr" gives the
    /// gender and is dropped, as are academic titles.
    /// </summary>
    public static CaseImportParsedName ParseName(string text)
    {
        var line = SingleLine(text);
        var gender = PersonGender.Unspecified;
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();
        while (words.Count > 1)
        {
            var key = Key(words[0]);
            if (key is "frau" or "fr") gender = PersonGender.Female;
            else if (key is "herr" or "herrn" or "hr") gender = PersonGender.Male;
            else if (key is not ("dr" or "prof" or "dipl")) break;
            words.RemoveAt(0);
        }
        line = string.Join(" ", words);

        string given, family;
        var comma = line.IndexOf(',');
        if (comma > 0)
        {
            family = line[..comma].Trim();
            given = line[(comma + 1)..].Trim();
        }
        else
        {
            var last = line.LastIndexOf(' ');
            given = last > 0 ? line[..last].Trim() : string.Empty;
            family = last > 0 ? line[(last + 1)..].Trim() : line;
        }
        var display = string.Join(" ", new[] { given, family }.Where(s => s.Length > 0));
        return new CaseImportParsedName(display, given, family, gender);
    }

    /// <summary>
    /// Several names in one value, split at "und", "&amp;", "/", ";" and line breaks; commas split
    /// only between full names ("Anna Meier, Tom Meier"), not in "Meier, Anna".
    /// </summary>
    public static IReadOnlyList<CaseImportParsedName> ParseNames(string text)
    {
        var result = new List<CaseImportParsedName>();
        foreach (var part in NameSeparator().Split(text ?? string.Empty))
        {
            var piece = SingleLine(part);
            if (piece.Length == 0) continue;
            var commaParts = piece.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (commaParts.Length > 1 && commaParts.All(p => p.Contains(' ')))
                result.AddRange(commaParts.Select(ParseName));
            else
                result.Add(ParseName(piece));
        }
        return result.Where(n => n.DisplayName.Length > 0).ToList();
    }

    /// <summary>
    /// An address: "Straße 12a, 12345 Ort" (also over several lines, with an extra line such as
    /// "c/o …"). Marked unknown for "unbekannt", "unbekannten Aufenthalts" or "ohne festen Wohnsitz".
    /// </summary>
    public static CaseImportParsedAddress ParseAddress(string? text)
    {
        var raw = SingleLine(text?.Replace("\n", ", ").Replace("\r", string.Empty));
        var key = Key(raw);
        if (key.StartsWith("unbekannt", StringComparison.Ordinal) || key.StartsWith("ohnefestenwohnsitz", StringComparison.Ordinal)
            || key is "ofw" or "nichtbekannt")
            return new CaseImportParsedAddress(raw, null, true);
        if (Clean(raw) is null) return new CaseImportParsedAddress(string.Empty, null, false);

        var place = PostalPlace().Match(raw);
        if (!place.Success) return new CaseImportParsedAddress(raw, null, false);
        var before = raw[..place.Index].Trim(' ', ',');
        var parts = before.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
        var streetIndex = parts.FindIndex(p => StreetLine().IsMatch(p));
        if (streetIndex < 0) return new CaseImportParsedAddress(raw, null, false);
        var street = StreetLine().Match(parts[streetIndex]);
        var additional = string.Join(", ", parts.Where((_, i) => i != streetIndex));
        var country = CountryAfter(raw[(place.Index + place.Length)..]);
        var address = new Address
        {
            Street = street.Groups[1].Value.Trim(),
            HouseNumber = Whitespace().Replace(street.Groups[2].Value, string.Empty),
            AdditionalLine = additional.Length > 0 ? additional : null,
            PostalCode = place.Groups[1].Value,
            City = place.Groups[2].Value.Trim(' ', ','),
            CountryCode = country,
        };
        return new CaseImportParsedAddress(raw, address, false);
    }

    private static string CountryAfter(string rest) =>
        Key(rest) is "oesterreich" or "austria" ? "AT" : Key(rest) is "schweiz" or "switzerland" ? "CH" : "DE";

    /// <summary>The phone numbers in a text (at least eight characters of digits and separators).</summary>
    public static IReadOnlyList<string> ParsePhones(string? text) =>
        string.IsNullOrEmpty(text)
            ? []
            : Regexes.Phone().Matches(text).Select(m => m.Value.Trim()).Where(n => Digits(n).Length >= 6).Distinct().ToList();

    /// <summary>The e-mail addresses in a text.</summary>
    public static IReadOnlyList<string> ParseEmails(string? text) =>
        string.IsNullOrEmpty(text)
            ? []
            : Regexes.Email().Matches(text).Select(m => m.Value.Trim('.')).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>w/weiblich → female, m/männlich → male, d/divers → diverse; otherwise unspecified.</summary>
    public static PersonGender ParseGender(string? text) => Key(text) switch
    {
        "w" or "weiblich" or "female" or "f" or "frau" or "maedchen" => PersonGender.Female,
        "m" or "maennlich" or "male" or "mann" or "herr" or "junge" => PersonGender.Male,
        "d" or "divers" or "diverse" or "x" => PersonGender.Diverse,
        _ => PersonGender.Unspecified,
    };

    /// <summary>The marital status named in the text, or null.</summary>
    public static MaritalStatus? ParseMaritalStatus(string? text)
    {
        var key = Key(text);
        if (key.Length == 0) return null;
        if (key.StartsWith("ledig", StringComparison.Ordinal)) return MaritalStatus.Single;
        if (key.Contains("getrennt", StringComparison.Ordinal)) return MaritalStatus.Separated;
        if (key.StartsWith("verheiratet", StringComparison.Ordinal)) return MaritalStatus.Married;
        if (key.StartsWith("geschieden", StringComparison.Ordinal)) return MaritalStatus.Divorced;
        if (key.StartsWith("verwitwet", StringComparison.Ordinal)) return MaritalStatus.Widowed;
        if (key.Contains("lebenspartnerschaft", StringComparison.Ordinal)) return MaritalStatus.RegisteredPartnership;
        return null;
    }

    private static readonly string[] OrganizationWords =
    [
        "gmbh", "ggmbh", "ev", "ag", "kg", "jugendamt", "amt", "asd", "schule", "grundschule", "gesamtschule",
        "gymnasium", "realschule", "kita", "kindergarten", "kindertagesstaette", "verein", "zentrum",
        "beratungsstelle", "klinik", "krankenhaus", "praxis", "stiftung", "dienst", "traeger", "caritas",
        "diakonie", "awo", "drk", "jobcenter", "gericht", "familiengericht", "polizei", "hort", "wohngruppe",
        "einrichtung", "institut", "behoerde", "landkreis", "stadt",
    ];

    /// <summary>True when a word of the text names an institution (GmbH, e. V., Jugendamt, Schule …).</summary>
    public static bool LooksLikeOrganization(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return false;
        if (text.Contains("e.V.", StringComparison.OrdinalIgnoreCase) || text.Contains("e. V.", StringComparison.OrdinalIgnoreCase))
            return true;
        return Words(text).Select(Key).Any(w => OrganizationWords.Contains(w)
            || w.EndsWith("schule", StringComparison.Ordinal) || w.EndsWith("amt", StringComparison.Ordinal)
            || w.EndsWith("dienst", StringComparison.Ordinal) || w.EndsWith("zentrum", StringComparison.Ordinal));
    }

    /// <summary>
    /// Splits "Jugendamt Nord, Frau Meier" or "Kita Sonne (Herr Weber)" into the agency and the
    /// contact person; the contact is null when no part names a person.
    /// </summary>
    public static (string Agency, string? Contact) SplitOrganization(string text)
    {
        var line = SingleLine(text);
        var paren = ParenthesizedContact().Match(line);
        if (paren.Success && !LooksLikeOrganization(paren.Groups[2].Value))
            return (paren.Groups[1].Value.Trim(), paren.Groups[2].Value.Trim());
        var parts = OrganizationSeparator().Split(line).Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
        if (parts.Count > 1)
        {
            var contactIndex = parts.FindLastIndex(p => !LooksLikeOrganization(p) && (Salutation().IsMatch(p) || p.Contains(' ')));
            if (contactIndex > 0)
                return (string.Join(", ", parts.Where((_, i) => i != contactIndex)), parts[contactIndex]);
        }
        var salutation = Salutation().Match(line);
        if (salutation.Success && salutation.Index > 0)
            return (line[..salutation.Index].Trim(' ', ',', '-', '–'), line[salutation.Index..].Trim());
        return (line, null);
    }

    /// <summary>Comparison key of an address: street, number, postal code and city.</summary>
    public static string AddressKey(Address address)
    {
        ArgumentNullException.ThrowIfNull(address);
        return string.Join("|", Key(address.Street), Key(address.HouseNumber), Key(address.PostalCode), Key(address.City));
    }

    [GeneratedRegex(@"\s+")]
    private static partial Regex Whitespace();

    [GeneratedRegex(@"[\p{L}\p{N}]+")]
    private static partial Regex WordRun();

    [GeneratedRegex(@"\b(\d{4})-(\d{1,2})-(\d{1,2})\b")]
    private static partial Regex IsoDate();

    [GeneratedRegex(@"\b(\d{1,2})\s*[./]\s*(\d{1,2})\s*[./]\s*(\d{4}|\d{2})\b")]
    private static partial Regex GermanDate();

    [GeneratedRegex(@"\s+(?:und|u\.|&)\s+|[/;\n]", RegexOptions.IgnoreCase)]
    private static partial Regex NameSeparator();

    [GeneratedRegex(@"(?<![\d])(\d{5})\s+([\p{L}][\p{L}\s.\-/()]*)")]
    private static partial Regex PostalPlace();

    [GeneratedRegex(@"^(\D*?\p{L}\.?)\s*(\d+\s*[a-zA-Z]?(?:\s*[-/]\s*\d+\s*[a-zA-Z]?)?)$")]
    private static partial Regex StreetLine();

    [GeneratedRegex(@"^(.*?)\s*\((.+)\)\s*$")]
    private static partial Regex ParenthesizedContact();

    [GeneratedRegex(@"\s*(?:,|;|\s[-–]\s|z\.\s*Hd\.?|Ansprechpartner(?:in)?:?)\s*", RegexOptions.IgnoreCase)]
    private static partial Regex OrganizationSeparator();

    [GeneratedRegex(@"\b(?:Frau|Herr|Herrn|Fr\.|Hr\.)\s", RegexOptions.IgnoreCase)]
    private static partial Regex Salutation();
}
