/*
 * Turns case-file label text into import fields, person-block sections and document-title checks,
 * always by first reducing the text to a key with CaseImportText.Key. Build fills one ordinal
 * dictionary when the type is initialised, and that table is only read afterwards. Field tries
 * that table first and then an ordered chain of substring and prefix rules, where the first
 * matching rule decides. Section works separately: it reads household wording from the key and
 * then picks a block. IsSectionHeading combines Section and Field, so a key that resolves in both
 * counts as a field line, not a heading.
 */
namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Maps the German labels and sub-headings of Jugendamt case files onto
/// import fields. The keys live here, not with the parser, so adding a label
/// is a one-line change and the table can be read at a glance.
/// </summary>
internal static class CaseImportLabels
{
    /// <summary>
    /// Shared lookup table, built once by Build. The code here only ever reads from it with
    /// TryGetValue and never changes it.
    /// </summary>
    private static readonly Dictionary<string, ImportField> Exact = Build();

    private static Dictionary<string, ImportField> Build()
    {
        // The ordinal comparer does no case or culture folding. The keys below are lowercase
        // letter runs, so they match only when Key produces exactly that form.
        var map = new Dictionary<string, ImportField>(StringComparer.Ordinal);

        void Add(ImportField field, params string[] keys)
        {
            foreach (string key in keys)
            {
                // Uses the indexer, not Dictionary.Add, so a key listed twice throws nothing. The
                // later Add call silently wins.
                map[key] = field;
            }
        }

        // Person fields. Bare "name" is an exact label; a longer "name…" value
        // is often a full name and goes through the finder below.
        Add(ImportField.Name,
            "name", "namen", "namevorname", "vornamename", "vollstaendigername",
            "vorundnachname", "vorundzuname", "nachnamevorname", "vornamenachname",
            "familiennamevorname");
        Add(ImportField.GivenName, "vorname", "vornamen", "rufname");
        Add(ImportField.FamilyName, "nachname", "familienname", "zuname");
        Add(ImportField.BirthDate,
            "geburtsdatum", "geboren", "gebam", "geb", "geburtstag", "gebdatum",
            "geborenam");
        Add(ImportField.BirthPlace, "geburtsort", "geborenin", "gebin", "geburtsortland");
        Add(ImportField.DeathDate,
            "sterbedatum", "verstorben", "verstorbenam", "todesdatum", "gestorben",
            "gestorbenam", "todestag");
        Add(ImportField.Gender, "geschlecht", "sex");
        Add(ImportField.Address,
            "anschrift", "adresse", "wohnanschrift", "wohnort", "meldeanschrift",
            "wohnadresse", "aufenthaltsort", "aktuelleanschrift", "aktuelleadresse",
            "anschriftadresse", "strassehausnummerplzort");
        Add(ImportField.PhoneMobile,
            "handynummer", "handy", "mobil", "mobilnummer", "mobiltelefon",
            "telefonhandy", "handyprivat", "mobilprivat", "telefonmobil", "mobilfunk",
            "mobilfunknummer", "handynr");
        Add(ImportField.PhoneLandline,
            "telefon", "telefonnummer", "tel", "telnr", "festnetz", "telefonfestnetz",
            "festnetzprivat", "telefonprivat", "telprivat", "festnetznummer",
            "rufnummer");
        Add(ImportField.PhoneWorkLandline,
            "festnetzdienst", "telefondienst", "telefondienstlich", "teldienstlich",
            "festnetzdienstlich", "telefonarbeit", "telefonbuero", "durchwahl",
            "teldienst", "dienstnummer", "diensttelefon");
        Add(ImportField.PhoneWorkMobile, "handydienst", "handydienstlich", "mobildienst",
            "diensthandy", "mobildienstlich", "dienstmobil");
        Add(ImportField.EmailPrivate, "email", "mail", "emailprivat", "mailprivat",
            "emailadresse", "mailadresse");
        Add(ImportField.EmailWork, "maildienst", "emaildienst", "emaildienstlich",
            "maildienstlich", "dienstmail", "dienstemail");
        Add(ImportField.Nationality,
            "staatsangehoerigkeit", "nationalitaet", "staatsbuergerschaft",
            "staatsangehoerigkeiten");
        Add(ImportField.MaritalStatus, "familienstand", "personenstand");
        Add(ImportField.HealthInsurance,
            "krankenversicherung", "krankenkasse", "kv", "krankenversicherungkk",
            "versicherung");
        Add(ImportField.ChildBenefitNumber,
            "kindergeldnummer", "kindergeldnr", "kindergeld", "kgnummer", "kgnr",
            "kindergeldkasse");
        Add(ImportField.Organization,
            "organisation", "institution", "dienststelle", "einrichtung", "traeger",
            "firma", "behoerdeorganisation");
        // Short keys such as "art" and "bezug" match only as whole keys here. Field applies no
        // matching substring rule for Role apart from the "beteiligtenart" prefix.
        Add(ImportField.Role,
            "beteiligtenart", "rolle", "beziehung", "verhaeltnis", "verwandtschaftsverhaeltnis",
            "verwandtschaft", "art", "funktion", "beteiligter", "personenart", "bezug",
            "beziehungzumkind", "beziehungzumjungenmenschen", "stellung");
        Add(ImportField.Lineage, "verwandtschaftsseite", "seite", "linie",
            "familienseite");
        Add(ImportField.Note,
            "bemerkung", "bemerkungen", "hinweis", "hinweise", "notiz", "notizen",
            "anmerkung", "anmerkungen", "sonstiges");

        // Case fields
        Add(ImportField.CurrentTask,
            "aktuelleaufgabe", "aufgabe", "massnahme", "aktuellemassnahme",
            "aktuellehilfe", "auftrag", "laufendehilfe", "hilfe", "leistung",
            "jugendhilfeleistung");
        Add(ImportField.HelpType, "hilfeart", "hilfeform", "artderhilfe", "hilfetyp",
            "artdermassnahme");
        Add(ImportField.LegalBasis,
            "rechtsgrundlage", "rechtsgrundlagen", "paragraph", "paragraf",
            "gesetzlichegrundlage");
        Add(ImportField.StartDate,
            "beginn", "hilfebeginn", "beginnderhilfe", "beginnmassnahme",
            "beginndermassnahme", "startdatum", "start", "aufnahme", "aufnahmedatum",
            "hilfeseit", "massnahmebeginn", "bewilligtab", "bewilligungab",
            "laufzeitab");
        Add(ImportField.FileNumber,
            "aktennr", "aktenzeichen", "az", "aktennummer", "geschaeftszeichen",
            "fallnummer", "aktenzeichenjugendamt", "unserzeichen", "ihrzeichen",
            "zeichen");
        // "jugendamt" is listed exactly here and is also caught as a prefix in Field, so longer
        // forms up to 30 characters resolve the same way.
        Add(ImportField.Caseworker,
            "jugendamt", "asd", "sachbearbeitung", "sachbearbeiter", "sachbearbeiterin",
            "fallzustaendig", "fallzustaendigkeit", "zustaendigefachkraft", "fachkraft",
            "ansprechpartner", "ansprechpartnerin", "casemanager", "casemanagement",
            "fallfuehrung", "fallfuehrendefachkraft", "bearbeiter", "bearbeiterin",
            "fachkraftjugendamt", "zustaendig");
        Add(ImportField.Authority,
            "behoerde", "amt", "kostentraeger", "zustaendigesamt", "zustaendigesjugendamt",
            "leistungstraeger", "oertlichertraeger");
        Add(ImportField.DocumentDate, "datum", "stand", "erstelltam", "ausgestelltam",
            "dokumentdatum");
        Add(ImportField.Alias, "fallbezeichnung", "fallname", "alias", "bezeichnung");

        return map;
    }

    /// <summary>
    /// Checks only the exact table. It has no length cap and none of the root rules, so
    /// "mobildienstlich" resolves but a key such as "mobilarbeit" returns null.
    /// </summary>
    public static ImportField? ExactField(string label)
        => Exact.TryGetValue(CaseImportText.Key(label), out ImportField field) ? field : null;

    /// <summary>
    /// Resolves a case-file label. Exact labels win; a label that names a clear
    /// concept ("Mobil (dienstlich)", "JA-Fachkraft", "Beginn der
    /// Jugendhilfeleistung") is recognised by its root.
    /// </summary>
    public static ImportField? Field(string label)
    {
        string key = CaseImportText.Key(label);
        // Keys that are empty or longer than 48 characters are rejected before even the exact
        // table is tried. A 49-character key returns null although it might contain a known root.
        if (key.Length is > 48 or 0)
        {
            return null;
        }

        if (Exact.TryGetValue(key, out ImportField field))
        {
            return field;
        }

        // A "jugendamt…" label names the caseworker. Prefix-matched
        // ("Jugendamtsmitarbeiter*in") only up to 30 characters, beyond that
        // it is a sentence, not a label.
        if (key.StartsWith("jugendamt", StringComparison.Ordinal) && key.Length <= 30)
        {
            // Every rule from here on is order-sensitive, and the first one that matches returns.
            // A key such as "jugendamtmailadresse" becomes Caseworker because this prefix rule
            // runs before the mail rule.
            return ImportField.Caseworker;
        }

        // Uses Contains rather than a prefix, so "dienstmailadresse" also counts as email. Because
        // it runs before the phone rules, a key containing both "mail" and "handy" becomes an
        // email field. For example, "mailarbeit" contains "arbeit", so it becomes EmailWork.
        if (key.Contains("mail", StringComparison.Ordinal))
        {
            return key.Contains("dienst", StringComparison.Ordinal)
                   || key.Contains("arbeit", StringComparison.Ordinal)
                ? ImportField.EmailWork
                : ImportField.EmailPrivate;
        }

        if (key.Contains("handy", StringComparison.Ordinal)
            || key.Contains("mobil", StringComparison.Ordinal))
        {
            // Only "dienst" marks a mobile as work here; "arbeit" does not. For example,
            // "handyarbeit" becomes PhoneMobile, while "mobildienstlich" becomes PhoneWorkMobile.
            return key.Contains("dienst", StringComparison.Ordinal)
                ? ImportField.PhoneWorkMobile
                : ImportField.PhoneMobile;
        }

        // This runs after the mobile rule, so "telefonhandyprivat" has already become PhoneMobile.
        // "festnetz" may appear anywhere in the key, but "telefon" must start it. So
        // "telefonbuerozentrale" becomes PhoneWorkLandline, and a key that only contains "telefon"
        // further in falls through.
        if (key.Contains("festnetz", StringComparison.Ordinal)
            || key.StartsWith("telefon", StringComparison.Ordinal))
        {
            return key.Contains("dienst", StringComparison.Ordinal)
                   || key.Contains("arbeit", StringComparison.Ordinal)
                   || key.Contains("buero", StringComparison.Ordinal)
                ? ImportField.PhoneWorkLandline
                : ImportField.PhoneLandline;
        }

        // The prefix rules extend the exact entries to longer wording, such as
        // "geburtsdatumdeskindes" becoming BirthDate. "geburtsort" cannot collide with
        // "geburtsdatum", so the two rules' order does not matter.
        if (key.StartsWith("geburtsdatum", StringComparison.Ordinal)
            || key.StartsWith("geboren", StringComparison.Ordinal))
        {
            return ImportField.BirthDate;
        }

        if (key.StartsWith("geburtsort", StringComparison.Ordinal))
        {
            return ImportField.BirthPlace;
        }

        if (key.StartsWith("sterbedatum", StringComparison.Ordinal)
            || key.StartsWith("verstorben", StringComparison.Ordinal))
        {
            return ImportField.DeathDate;
        }

        if (key.StartsWith("anschrift", StringComparison.Ordinal)
            || key.StartsWith("adresse", StringComparison.Ordinal)
            || key.StartsWith("wohnanschrift", StringComparison.Ordinal))
        {
            return ImportField.Address;
        }

        if (key.StartsWith("staatsangeh", StringComparison.Ordinal))
        {
            return ImportField.Nationality;
        }

        if (key.StartsWith("krankenversicher", StringComparison.Ordinal)
            || key.StartsWith("krankenkasse", StringComparison.Ordinal))
        {
            return ImportField.HealthInsurance;
        }

        if (key.StartsWith("kindergeld", StringComparison.Ordinal))
        {
            return ImportField.ChildBenefitNumber;
        }

        if (key.StartsWith("aktenz", StringComparison.Ordinal)
            || key.StartsWith("aktennr", StringComparison.Ordinal))
        {
            return ImportField.FileNumber;
        }

        // Any key that begins with "beginn" counts. For example, "beginnderjugendhilfeleistung"
        // (28 characters) becomes StartDate.
        if (key.StartsWith("hilfebeginn", StringComparison.Ordinal)
            || key.StartsWith("beginn", StringComparison.Ordinal))
        {
            return ImportField.StartDate;
        }

        if (key.StartsWith("rechtsgrundlage", StringComparison.Ordinal))
        {
            return ImportField.LegalBasis;
        }

        if (key.StartsWith("hilfeart", StringComparison.Ordinal))
        {
            return ImportField.HelpType;
        }

        if (key.StartsWith("aktuelleaufgabe", StringComparison.Ordinal)
            || key.StartsWith("aktuellemassnahme", StringComparison.Ordinal))
        {
            return ImportField.CurrentTask;
        }

        if (key.StartsWith("sachbearbeit", StringComparison.Ordinal)
            || key.StartsWith("fallzustaendig", StringComparison.Ordinal))
        {
            return ImportField.Caseworker;
        }

        if (key.StartsWith("beteiligtenart", StringComparison.Ordinal))
        {
            return ImportField.Role;
        }

        // Null means the label is not recognised by either the exact table or any root rule.
        return null;
    }

    /// <summary>
    /// Relies on the declaration order of ImportField. Every member declared at or after
    /// CurrentTask counts as a case field, so reordering the enum changes this result.
    /// </summary>
    public static bool IsCaseField(ImportField field) => field >= ImportField.CurrentTask;

    /// <summary>
    /// Maps a block label ("Kind", "Eltern", "Geschwister") onto a section,
    /// and the Haushalt wording onto whether it lives in the home.
    /// </summary>
    public static (ImportSection Section, bool? InHousehold)? Section(string text)
    {
        string key = CaseImportText.Key(text);
        // Headings may be longer than field labels: the cap here is 80 characters, against 48 in
        // Field.
        if (key.Length > 80 || key.Length == 0)
        {
            return null;
        }

        // The negative wording is tested first because "nichtimhaushalt" also contains
        // "imhaushalt". Tested this way round, that key yields false, not true. The value is null
        // when the key has no household wording at all.
        bool? inHousehold = key.Contains("ausserhalb", StringComparison.Ordinal)
                            || key.Contains("nichtim", StringComparison.Ordinal)
            ? false
            : key.Contains("imhaushalt", StringComparison.Ordinal)
              || key.Contains("innerhalb", StringComparison.Ordinal)
                ? true
                : null;

        // Siblings are checked before every other block, so "geschwisterimhaushalt" becomes
        // (Siblings, true), and a key naming both siblings and parents becomes Siblings.
        if (key.Contains("geschwister", StringComparison.Ordinal))
        {
            return (ImportSection.Siblings, inHousehold);
        }

        if (key is "jungermensch" or "jugendlicher" or "jungemenschen" or "kind"
            or "kinder" or "minderjaehrige" or "angabenzumkind" or "derjungemensch"
            or "minderjaehriger" or "hilfeempfaenger" or "betroffeneskind"
            or "jugendliche" or "hilfeempfaengerin" or "leistungsberechtigter"
            or "angabenzumjungenmenschen" or "datendesjungenmenschen" or "daskind"
            || key.StartsWith("jungermensch", StringComparison.Ordinal))
        {
            // The child block always reports true and ignores the household flag computed above.
            // Apart from the "jungermensch" prefix, only the exact keys listed match here.
            return (ImportSection.Child, true);
        }

        if ((key.Contains("eltern", StringComparison.Ordinal)
             && !key.Contains("pflegeeltern", StringComparison.Ordinal)
             && !key.Contains("grosseltern", StringComparison.Ordinal))
            || key.Contains("sorgeberechtigte", StringComparison.Ordinal)
            || key.Contains("personensorge", StringComparison.Ordinal))
        {
            // Keys containing "pflegeeltern" or "grosseltern" are excluded even if they also say
            // "eltern", and then count as Others only if they contain one of the words below. For
            // example, "elternausserhalbdeshaushalts" becomes (Parents, false).
            return (ImportSection.Parents, inHousehold);
        }

        if (key.Contains("beteiligte", StringComparison.Ordinal)
            || key.Contains("netzwerk", StringComparison.Ordinal)
            || key.Contains("helfersystem", StringComparison.Ordinal)
            || key.Contains("weiterepersonen", StringComparison.Ordinal)
            || key.Contains("bezugspersonen", StringComparison.Ordinal)
            || key.Contains("kontaktpersonen", StringComparison.Ordinal)
            || key.Contains("familienmitglieder", StringComparison.Ordinal)
            || key.Contains("angehoerige", StringComparison.Ordinal)
            || key.Contains("sonstigepersonen", StringComparison.Ordinal)
            || key.Contains("weiterebeteiligte", StringComparison.Ordinal))
        {
            // Here "beteiligtenart" becomes Others while Field also resolves it to Role. This is
            // why IsSectionHeading returns false for it and it is read as a field line.
            return (ImportSection.Others, inHousehold);
        }

        return null;
    }

    /// <summary>
    /// Exact keys only, with no prefix or length handling, so any added wording around a title
    /// makes it unrecognised.
    /// </summary>
    public static bool IsDocumentTitle(string text)
        => CaseImportText.Key(text) is "aktenvorblatt" or "aktendeckblatt"
            or "fallstammdaten" or "deckblatt" or "vorblatt" or "fallakte"
            or "stammdaten" or "stammblatt" or "aktenblatt";
}
