using System.Globalization;
using System.Text;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Sharing;

/// <summary>
/// Builds the vCard 3.0 of a colleague or the own card: clean escaping,
/// maximum 75 octets per line, CRLF terminators, split N/FN — with a CHARSET
/// parameter where UTF-8 matters. What an employee shares is their *personal*
/// professional data, not server data.
/// </summary>
public static class VCardBuilder
{
    /// <summary>
    /// Public so callers can label the exported file with the same media type the content follows.
    /// </summary>
    public const string MimeType = "text/vcard";
    private const string LineBreak = "\r\n";
    private const int MaxOctetsPerLine = 75;
    private const string TextCharset = ";CHARSET=UTF-8";

    public static string Build(StaffContactCard card, DateTimeOffset revision)
    {
        // Later property accesses assume a card, so a null card fails here instead of midway
        // through a half-built string.
        ArgumentNullException.ThrowIfNull(card);
        var builder = new StringBuilder();
        builder.Append("BEGIN:VCARD").Append(LineBreak);
        builder.Append("VERSION:3.0").Append(LineBreak);

        // Split name: N with surname + given name (we only hold FN; last token is heuristically
        // the surname — good enough for an export).
        var (family, given) = SplitName(card.DisplayName);
        // Raw because each component is escaped separately; escaping the whole value would also
        // escape the separating semicolons.
        AppendLine(builder, "N" + TextCharset, $"{Escape(family)};{Escape(given)};;;", raw: true);
        AppendLine(builder, "FN" + TextCharset, card.DisplayName);

        // Empty organisation parts are dropped, so a lone department does not produce a leading
        // empty ORG component.
        var org = new[] { card.OrganizationName, card.Department }
            .Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => Escape(value.Trim())).ToArray();
        if (org.Length > 0)
            AppendLine(builder, "ORG" + TextCharset, string.Join(';', org), raw: true);
        if (!string.IsNullOrWhiteSpace(card.JobTitle))
            AppendLine(builder, "TITLE" + TextCharset, card.JobTitle.Trim());

        // Phone numbers are normalised to a dialable form (German numbers by default);
        // the type becomes a parameter.
        if (!string.IsNullOrWhiteSpace(card.OfficePhone))
            AppendLine(builder, "TEL;TYPE=WORK,VOICE", ContactUri.NormalizePhone(card.OfficePhone, "+49"));
        if (!string.IsNullOrWhiteSpace(card.MobilePhone))
            AppendLine(builder, "TEL;TYPE=CELL,VOICE", ContactUri.NormalizePhone(card.MobilePhone, "+49"));
        if (!string.IsNullOrWhiteSpace(card.Email))
            AppendLine(builder, "EMAIL;TYPE=INTERNET,WORK", card.Email.Trim());

        if (card.Address is { IsEmpty: false } address)
        {
            var street = string.Join(' ', new[] { address.Street, address.HouseNumber }
                .Where(value => !string.IsNullOrWhiteSpace(value)));
            // ADR has seven components: POBox;Ext;Street;Locality;Region;PostalCode;CountryName
            string[] components =
            {
                string.Empty, Escape(address.AdditionalLine ?? string.Empty), Escape(street),
                Escape(address.City ?? string.Empty), string.Empty, Escape(address.PostalCode ?? string.Empty),
                Escape(address.CountryCode ?? string.Empty)
            };
            // Unused components stay empty but present so positions keep their meaning: "";"Floor
            // 2";"Main St 5";"Kiel";"";"24103";"DE".
            AppendLine(builder, "ADR;TYPE=WORK" + TextCharset, string.Join(';', components), raw: true);
        }

        if (!string.IsNullOrWhiteSpace(card.Website))
            AppendLine(builder, "URL", card.Website.Trim());

        var note = BuildNote(card);
        if (!string.IsNullOrEmpty(note))
            AppendLine(builder, "NOTE" + TextCharset, note);

        // The revision is written in UTC with a trailing Z so readers need no zone offset.
        AppendLine(builder, "REV", revision.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture));
        builder.Append("END:VCARD").Append(LineBreak);
        return builder.ToString();
    }

    /// <summary>File name of the export — a sanitised display name.</summary>
    public static string FileName(StaffContactCard card)
    {
        ArgumentNullException.ThrowIfNull(card);
        // Whitespace-only names fall back to the fixed stem instead of yielding ".vcf".
        var raw = string.IsNullOrWhiteSpace(card.DisplayName) ? "kontakt" : card.DisplayName.Trim();
        var builder = new StringBuilder();
        // Any run of non-alphanumerics collapses to one hyphen and none is emitted at the start,
        // e.g. "Doe, Jane" becomes "Doe-Jane".
        foreach (var character in raw)
            if (char.IsLetterOrDigit(character)) builder.Append(character);
            else if (builder.Length > 0 && builder[^1] != '-') builder.Append('-');
        // Trims a hyphen left by trailing punctuation.
        var safe = builder.ToString().Trim('-');
        // A name made only of symbols still gets the fixed stem.
        return (safe.Length == 0 ? "kontakt" : safe) + ".vcf";
    }

    private static string BuildNote(StaffContactCard card)
    {
        var parts = new List<string>();
        // Slots come first so the availability line leads the note.
        var slots = AvailabilityFormatter.Describe(card.Availability);
        if (slots.Count > 0)
            parts.Add(CoreText("ContactCard_Availability") + ": " + string.Join("; ", slots));
        if (!string.IsNullOrWhiteSpace(card.AvailabilityNote))
            parts.Add(card.AvailabilityNote.Trim());
        if (!string.IsNullOrWhiteSpace(card.EmergencyContact))
            parts.Add(CoreText("ContactCard_Emergency") + ": " + card.EmergencyContact.Trim());
        if (!string.IsNullOrWhiteSpace(card.Note))
            parts.Add(card.Note.Trim());
        // Parts are joined with LF, which Escape later turns into the literal \n sequence.
        return string.Join("\n", parts);
    }

    private static string CoreText(string key) => CoreStrings.Get(key);

    /// <summary>"Nachname, Vorname" preferred; otherwise the last space-separated token is the surname.</summary>
    public static (string Family, string Given) SplitName(string displayName)
    {
        var trimmed = (displayName ?? string.Empty).Trim();
        if (trimmed.Length == 0) return (string.Empty, string.Empty);
        // A leading comma is ignored so ",Jane" is not split into an empty surname.
        var comma = trimmed.IndexOf(',', StringComparison.Ordinal);
        if (comma is > 0 and var index)
            return (trimmed[..index].Trim(), trimmed[(index + 1)..].Trim());
        var space = trimmed.LastIndexOf(' ');
        // Without a space the whole name becomes the surname: "Jane" gives ("Jane", "").
        return space > 0 ? (trimmed[(space + 1)..].Trim(), trimmed[..space].Trim()) : (trimmed, string.Empty);
    }

    private static void AppendLine(StringBuilder builder, string property, string value, bool raw = false)
    {
        // Escaping must precede folding, otherwise an inserted backslash could be split from the
        // character it protects.
        var line = property + ":" + (raw ? value : Escape(value));
        builder.Append(Fold(line)).Append(LineBreak);
    }

    /// <summary>
    /// Text escaping: backslash, semicolon, comma, newline (CRLF and
    /// bare LF → \n); carriage returns are removed.
    /// </summary>
    internal static string Escape(string? value)
    {
        // Null and empty both map to empty, so optional address parts need no separate check.
        if (string.IsNullOrEmpty(value)) return string.Empty;
        var builder = new StringBuilder(value.Length);
        foreach (var character in value)
        {
            switch (character)
            {
                // Carriage returns are removed — LF is the line break.
                case '\r':
                    // Dropping CR first means CRLF and bare LF both end up as a single \n.
                    continue;
                case '\\':
                    builder.Append("\\\\");
                    continue;
                case ';':
                    builder.Append("\\;");
                    continue;
                case ',':
                    builder.Append("\\,");
                    continue;
                case '\n':
                    builder.Append("\\n");
                    continue;
                default:
                    builder.Append(character);
                    break;
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Folds a content line after 75 octets; continuation lines start with a space;
    /// multi-byte code points are never split. Caller must apply escaping before folding.
    /// </summary>
    internal static string Fold(string line)
    {
        // Measured in UTF-8 bytes, not chars: 40 umlauts are 40 chars but 80 octets and must fold.
        if (Encoding.UTF8.GetByteCount(line) <= MaxOctetsPerLine) return line;
        var builder = new StringBuilder(line.Length + 8);
        var lineBytes = 0;
        var limit = MaxOctetsPerLine;
        for (var index = 0; index < line.Length; index++)
        {
            // A surrogate pair is kept together; a lone high surrogate at the end is taken as a
            // single char.
            var lead = char.IsHighSurrogate(line[index]) && index + 1 < line.Length;
            var element = lead ? line.Substring(index, 2) : line[index].ToString();
            var need = Encoding.UTF8.GetByteCount(element);
            // The break comes before the element that would overflow, so a multi-byte character
            // never straddles two lines.
            if (lineBytes + need > limit)
            {
                builder.Append(LineBreak).Append(' ');
                // The leading space of the continuation counts toward its 75 octets, so every
                // physical line stays within the limit.
                lineBytes = 1;
                limit = MaxOctetsPerLine;
            }

            builder.Append(element);
            lineBytes += need;
            // Skips the low surrogate already appended with its pair.
            if (lead) index++;
        }

        return builder.ToString();
    }
}
