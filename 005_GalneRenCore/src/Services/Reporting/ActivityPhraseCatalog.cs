/*
 * Holds the fixed German catalogue of phrase groups offered when writing a description, and
 * converts between a stored description and its separate sentences. A stored description is its
 * sentences joined by "; ". Split breaks only on ';', trims each piece and drops empty ones, while
 * Join trims and drops empty ones, so splitting a joined text gives the same sentences unless a
 * sentence itself contains a semicolon. Append goes Split, add, Join, so the whole existing
 * description is rewritten in the stored form whenever a sentence is added.
 */
namespace GalneRen.Core.Services.Reporting;

/// <summary>
/// The sentences offered when typing one up.
/// </summary>
public static class ActivityPhraseCatalog
{
    /// <summary>What separates one sentence from the next in a stored description.</summary>
    public const string Separator = "; ";

    /// <summary>
    /// The sentences written out the way a description stores them, trimmed
    /// and without empty ones.
    /// </summary>
    public static string Join(IEnumerable<string> phrases) =>
        string.Join(Separator, phrases.Select(p => p.Trim())
            .Where(p => p.Length > 0));

    /// <summary>The separate sentences inside one recorded for this entry.</summary>
    public static IReadOnlyList<string> Split(string? description) =>
        string.IsNullOrWhiteSpace(description)
            ? Array.Empty<string>()
            : description.Split(';', StringSplitOptions.RemoveEmptyEntries
                | StringSplitOptions.TrimEntries);

    /// <summary>
    /// <paramref name="existing"/> with <paramref name="phrase"/> added, unless
    /// it is already there, and nothing recorded is left out for adding it.
    /// </summary>
    public static string Append(string? existing, string phrase)
    {
        // Split returns an empty list for null or whitespace, so appending to nothing yields just
        // the new phrase.
        var sentences = Split(existing).ToList();
        // The comparison is ordinal, so sentences that differ only in case both count as separate
        // and both are kept.
        if (!sentences.Contains(phrase, StringComparer.Ordinal))
        {
            // Join trims again and drops anything left empty, so a blank or whitespace-only phrase
            // adds nothing to the description.
            sentences.Add(phrase.Trim());
        }
        // Rejoining rewrites every existing sentence in the stored form: for example, existing
        // "A;B" plus "C" becomes "A; B; C".
        return Join(sentences);
    }

    /// <summary>The catalogue offered when documenting.</summary>
    public static IReadOnlyList<ActivityPhraseGroup> German { get; } =
    [
        new("parenting", "Erziehung",
        [
            "Reflexion familiärer Regeln und gemeinsames Erarbeiten alltagstauglicher Grenzen",
            "Förderung eines respektvollen Umgangs innerhalb der Familie",
            "Unterstützung bei der Umsetzung konsequenter Erziehungsstrategien",
            "Stärkung der Eltern-Kind-Kommunikation",
            "Bearbeitung aktueller Konfliktsituationen und Entwicklung von Lösungsstrategien",
            "Förderung der Eigenverantwortung des Klienten",
            "Einüben verbindlicher Absprachen im Familienalltag",
            "Ressourcenorientierte Reflexion der familiären Stärken"
        ]),
        new("daily-structure", "Tagesstruktur",
        [
            "Gemeinsame Planung und Strukturierung des Tagesablaufs",
            "Erstellung eines Wochenplans mit realistischen Zielen",
            "Unterstützung bei der Organisation schulischer und privater Termine",
            "Förderung einer regelmäßigen Morgen- und Abendroutine",
            "Training von Zeitmanagement und Prioritätensetzung",
            "Begleitung bei der Organisation von Haushalt und Alltagsaufgaben",
            "Förderung einer ausgewogenen Freizeitgestaltung",
            "Reflexion der Einhaltung vereinbarter Tagesziele"
        ]),
        new("stabilization", "Emotionale und psychische Stabilisierung",
        [
            "Ressourcenorientiertes Gespräch zur emotionalen Entlastung",
            "Förderung der Wahrnehmung und Benennung eigener Gefühle",
            "Erarbeitung individueller Strategien zur Stressbewältigung",
            "Stärkung des Selbstwertgefühls und positiver Selbstwahrnehmung",
            "Reflexion belastender Lebensereignisse im geschützten Gesprächsrahmen",
            "Förderung der Frustrationstoleranz und Impulskontrolle",
            "Entwicklung persönlicher Bewältigungsstrategien für Krisensituationen",
            "Stabilisierung durch lösungsorientierte Gesprächsführung"
        ]),
        new("social-skills", "Sozialkompetenz",
        [
            "Förderung sozial angemessener Kommunikation",
            "Training konstruktiver Konfliktlösungsstrategien",
            "Stärkung von Empathie und Perspektivübernahme",
            "Reflexion sozialer Beziehungen und Freundschaften",
            "Förderung respektvollen Verhaltens in unterschiedlichen Lebensbereichen"
        ]),
        new("network", "Netzwerkarbeit",
        [
            "Abstimmung mit Schule, Jugendamt und weiteren Fachstellen",
            "Vor- und Nachbereitung von Hilfeplangesprächen",
            "Koordination notwendiger Unterstützungsangebote",
            "Dokumentation relevanter Netzwerkabsprachen",
            "Förderung der Zusammenarbeit aller Beteiligten"
        ])
    ];
}
