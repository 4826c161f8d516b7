/*
 * Builds an anonymised case vignette from case data for supervision. `Replacements` turns every
 * person's name forms and the case alias into a placeholder map, sorted longest first. `Anonymize`
 * applies that map on word boundaries, then masks leftover e-mail addresses, phone numbers and
 * dates. `Compose` builds the map once and runs every free-text field through `Anonymize` while
 * assembling the sections in a fixed order.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Core.Localization;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Komponiert die Fallskizze zur Supervisionsvorbereitung (Fallauszug) – eine datenbasierte,
/// deterministische Zusammenfassung des Falls in Fachsprache, in der identifizierbare Namen
/// und direkte Kennungen durch Platzhalter ersetzt werden.
/// </summary>
public static partial class CaseVignetteComposer
{
    /// <summary>Zuordnung der identifizierbaren Namen zu Platzhaltern, für die Zuordnungsliste.</summary>
    public static IReadOnlyList<KeyValuePair<string, string>> Replacements(CaseVignetteInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        // Keys ignore case, so "klara" and "Klara" count as one entry, and the first person to
        // claim a spelling keeps it.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var childCount = 0;
        var roleCounts = new Dictionary<ParticipantRole, int>();

        // Sorting by SortOrder makes the numbering repeatable: children become child 1, 2 … in
        // that order, and other roles get a number only from the second holder on.
        foreach (var person in input.Persons.OrderBy(p => p.SortOrder))
        {
            string placeholder;
            if (PersonRoles.IsChild(person))
            {
                childCount++;
                placeholder = CoreStrings.Format("VG_ChildFormat", childCount);
            }
            else
            {
                var role = PersonRoles.Primary(person);
                roleCounts[role] = roleCounts.GetValueOrDefault(role) + 1;
                // Example: two persons with the same primary role get the plain label and then the
                // label followed by " 2".
                placeholder = PersonRoles.Label(role) + (roleCounts[role] > 1 ? $" {roleCounts[role]}" : string.Empty);
            }

            // Candidates are the display name, given plus family name, each part alone, and the
            // capitalised parts of the display name. Blank, one-character or already mapped forms
            // are skipped, so a family name shared by two persons keeps the earlier person's
            // placeholder.
            foreach (var candidate in new[] { person.DisplayName, JoinName(person), person.GivenName, person.FamilyName }.Concat(NameParts(person.DisplayName)))
            {
                if (string.IsNullOrWhiteSpace(candidate) || candidate.Trim().Length < 2 || map.ContainsKey(candidate.Trim()))
                {
                    continue;
                }

                map[candidate.Trim()] = placeholder;
            }
        }

        // The alias maps to the family placeholder only if no person already claimed the same
        // string.
        if (!string.IsNullOrWhiteSpace(input.Case.Alias) && !map.ContainsKey(input.Case.Alias.Trim()))
        {
            map[input.Case.Alias.Trim()] = CoreStrings.Get("VG_Family");
        }

        // Längere Treffer zuerst, damit „Klara Beispiel“ nicht vorher „Klara“ ersetzt.
        return map.OrderByDescending(p => p.Key.Length).ToList();
    }

    /// <summary>Ersetzt Namen auf Wortgrenzen ohne Berücksichtigung der Groß-/Kleinschreibung.</summary>
    public static string Anonymize(string? text, IReadOnlyList<KeyValuePair<string, string>> replacements)
    {
        // Null, empty or whitespace-only text yields an empty string rather than the input.
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var result = text;
        foreach (var (name, placeholder) in replacements)
        {
            // The lookarounds forbid an adjacent letter or digit, so "Klara" does not match inside
            // "Klarissa". Each pass runs on the previous pass's output.
            result = Regex.Replace(
                result,
                @"(?<![\p{L}\p{Nd}])" + Regex.Escape(name) + @"(?![\p{L}\p{Nd}])",
                placeholder,
                RegexOptions.IgnoreCase);
        }

        // Restliche, nicht bereits als Person geführte direkte Kennungen neutralisieren.
        result = EmailPattern().Replace(result, "[E-Mail]");
        // A phone match needs at least eight characters, starting with an optional plus and a
        // digit and ending with a digit, for example "0171 1234567".
        result = PhonePattern().Replace(result, "[Telefon]");
        // Day and month with trailing dots, plus an optional year, such as "3.4." or "03.04.2024".
        result = DatePattern().Replace(result, "[Datum]");
        return result;
    }

    /// <summary>Komponiert das Fallskizze-Dokument; ersetzt jeden bekannten Namen durch seinen Platzhalter.</summary>
    public static DocumentModel Compose(CaseVignetteInput input)
    {
        ArgumentNullException.ThrowIfNull(input);

        var culture = CultureInfo.CurrentCulture;
        // One map serves every field, so a person has the same placeholder throughout the
        // document.
        var replacements = Replacements(input);
        var caseRemote = input.Case;

        var document = new DocumentModel
        {
            DocumentTypeId = "free-text",
            Title = CoreStrings.Get("VG_Title"),
            Date = input.Today,
            Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName
        };
        // A fresh GUID each call, so two composes of identical input differ in this ID.
        document.Metadata.TechnicalDocumentId = Guid.NewGuid().ToString();
        document.Metadata.DocumentTypeId = "free-text";
        document.Metadata.DocumentDate = input.Today;

        var t = input.Today;
        // Counts calendar months and ignores days. A November start and a February date in the
        // following year give 12 + 2 − 11 = 3. A start date after today is clamped to 0.
        var months = Math.Max(0, (t.Year - caseRemote.StartDate.Year) * 12 + t.Month - caseRemote.StartDate.Month);

        // 1. Rahmen
        var frame = new DocumentSection(CoreStrings.Get("VG_Sec_Situation"));
        frame.Blocks.Add(new KeyValueBlock(new[]
        {
            new KeyValuePair<string, string>(CoreStrings.Get("VG_HelpType"), CoreStrings.Get("Help_" + caseRemote.HelpType.ToString())),
            new KeyValuePair<string, string>(CoreStrings.Get("VG_Duration"), CoreStrings.Format("VG_MonthsFormat", months))
        }));

        // Active non-network persons are listed, with the display name anonymised, the age added
        // when known and a marker for those outside the household.
        var persons = input.Persons.Where(p => p.IsActive && !PersonRoles.IsNetwork(p)).OrderBy(p => p.SortOrder)
            .Select(p =>
            {
                var name = Anonymize(p.DisplayName, replacements);
                var age = PersonRoles.AgeYears(p, input.Today);
                var household = p.IsHouseholdMember ? string.Empty : " – " + CoreStrings.Get("VG_OutsideHousehold");
                return age is { } a ? $"{name} ({CoreStrings.Format("VG_AgeFormat", a)}){household}" : name + household;
            })
            .ToList();
        if (persons.Count > 0)
        {
            frame.Blocks.Add(new BulletListBlock(persons));
        }

        // Network persons appear only as distinct role labels, never by name.
        var network = input.Persons.Where(p => p.IsActive && PersonRoles.IsNetwork(p)).Select(p => PersonRoles.Label(PersonRoles.Primary(p))).Distinct().ToList();
        if (network.Count > 0)
        {
            frame.Blocks.Add(new ParagraphBlock(CoreStrings.Format("VG_NetworkFormat", string.Join(", ", network))));
        }

        document.Sections.Add(frame);

        // 2. Ziele
        var goals = input.Goals.OrderBy(g => g.SortOrder).ToList();
        if (goals.Count > 0)
        {
            var goalsSection = new DocumentSection(CoreStrings.Get("DR_Sec_Goals"));
            goalsSection.Blocks.Add(new BulletListBlock(goals.Select(g => Anonymize(g.Title, replacements) + " (" + CoreStrings.Get("GoalStatus_" + g.Status.ToString()) + ")").ToList()));
            document.Sections.Add(goalsSection);
        }

        // 3. Jüngste Entwicklung
        var recent = input.Documentations
            .Where(d => d.Documentation.Type is not DocumentationType.DevelopmentReport)
            .OrderByDescending(d => d.Documentation.Date)
            .Take(input.RecentEntries)
            .OrderBy(d => d.Documentation.Date)
            .ToList();
        // `recent` holds the newest RecentEntries entries that are not development reports, put
        // back into ascending date order. With 3 of 5 entries, the last three appear oldest first.
        if (recent.Count > 0)
        {
            var recentSection = new DocumentSection(CoreStrings.Get("VG_Sec_Recent"));
            foreach (var entry in recent)
            {
                // Month and year only, formatted with the current culture.
                var date = entry.Documentation.Date.ToString("MMMM yyyy", culture);
                recentSection.Blocks.Add(new ParagraphBlock(date + ": " + Anonymize(DevelopmentReportComposer.Excerpt(entry), replacements)));
            }

            document.Sections.Add(recentSection);
        }

        // 4. Absprachen
        var agreements = input.Agreements.Where(a => a.Status is AgreementStatus.Open or AgreementStatus.InProgress).ToList();
        // Only agreements that are Open or InProgress are listed.
        if (agreements.Count > 0)
        {
            var agreementsSection = new DocumentSection(CoreStrings.Get("VG_Sec_Agreements"));
            agreementsSection.Blocks.Add(new BulletListBlock(agreements.Select(a => Anonymize(a.Description, replacements)).ToList()));
            document.Sections.Add(agreementsSection);
        }

        // 5. Leitfrage
        var questionSection = new DocumentSection(CoreStrings.Get("VG_Sec_Question"));
        // Without a question, a hint text takes the question's place.
        questionSection.Blocks.Add(new ParagraphBlock(string.IsNullOrWhiteSpace(input.Question) ? CoreStrings.Get("VG_QuestionHint") : Anonymize(input.Question, replacements)));
        document.Sections.Add(questionSection);

        // 6. Hinweis
        var noteSection = new DocumentSection(CoreStrings.Get("DR_Sec_Note"));
        // The privacy note is fixed text and is not passed through `Anonymize`.
        noteSection.Blocks.Add(new ParagraphBlock(CoreStrings.Get("VG_PrivacyNote")));
        document.Sections.Add(noteSection);

        return document;
    }

    /// <summary>
    /// Splits on spaces, hyphens, commas and dots, and keeps capitalised parts of three or more
    /// characters that are not particles. "Frau Klara Beispiel" yields "Klara" and "Beispiel".
    /// </summary>
    private static IEnumerable<string> NameParts(string? displayName) =>
        (displayName ?? string.Empty).Split(new[] { ' ', '-', ',', '.' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Where(part => part.Length >= 3 && char.IsUpper(part[0]) && !NameParticles.Contains(part));

    /// <summary>
    /// Particles are matched case-insensitively. Entries shorter than three characters are already
    /// dropped by the length filter.
    /// </summary>
    private static readonly HashSet<string> NameParticles = new(StringComparer.OrdinalIgnoreCase)
        { "Frau", "Herr", "Herrn", "Dr", "Prof", "von", "van", "vom", "zu", "der", "die", "das", "den", "und", "Familie", "Mrs", "Mr", "Ms", "Sra", "Sr", "Mme", "M", "de", "del", "la", "le" };

    /// <summary>
    /// Returns null unless both given and family name are present.
    /// </summary>
    private static string? JoinName(Person person) =>
        !string.IsNullOrWhiteSpace(person.GivenName) && !string.IsNullOrWhiteSpace(person.FamilyName)
            ? person.GivenName.Trim() + " " + person.FamilyName.Trim()
            : null;

    /// <summary>
    /// Local part, "@", then at least two dot-separated labels.
    /// </summary>
    [GeneratedRegex(@"[\w.+-]+@[\w-]+(\.[\w-]+)+")]
    private static partial Regex EmailPattern();

    /// <summary>
    /// The digit lookarounds stop a match from starting or ending inside a longer digit run.
    /// </summary>
    [GeneratedRegex(@"(?<!\d)(\+?\d[\d /-]{6,}\d)(?!\d)")]
    private static partial Regex PhonePattern();

    /// <summary>
    /// Only the leading `\b` anchors the match, and the year group is optional.
    /// </summary>
    [GeneratedRegex(@"\b\d{1,2}\.\d{1,2}\.(\d{2,4})?")]
    private static partial Regex DatePattern();
}
