/*
 * Turns free-text labels from imported case-team lines into a ParticipantRole, plus a gender hint
 * and a side of the family. Match scans an ordered German keyword table against the key of the
 * line, applies a whole-word check for a few short keywords, and calls ParseLineage for roles that
 * can carry a lineage. FromEnumName is a looser lookup for single role values: it tries enum
 * names, then English synonyms, then falls back to Match. The only state is two static readonly
 * tables, which the shown code only reads.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Deterministic, conservative German → canonical role recognition for case-team lines.
/// The first listed term contained in the line wins, so more specific terms are listed first;
/// gender-specific words outrank generic ones within a family bucket.
/// Lines without a known term return no match (the caller reports it).
/// </summary>
public static class CaseImportRoles
{
    // (keyword, role, gender hint). The first contained keyword in list order wins.
    private static readonly (string Key, ParticipantRole Role, PersonGender Gender)[] Rules =
    [
        ("halbbruder", ParticipantRole.HalfSibling, PersonGender.Male),
        ("halbschwester", ParticipantRole.HalfSibling, PersonGender.Female),
        ("halbgeschwister", ParticipantRole.HalfSibling, PersonGender.Unspecified),
        ("stiefbruder", ParticipantRole.OtherRelative, PersonGender.Male),
        ("stiefschwester", ParticipantRole.OtherRelative, PersonGender.Female),
        ("stiefmutter", ParticipantRole.StepParent, PersonGender.Female),
        ("stiefvater", ParticipantRole.StepParent, PersonGender.Male),
        ("stiefelternteil", ParticipantRole.StepParent, PersonGender.Unspecified),

        ("pflegemutter", ParticipantRole.FosterCarer, PersonGender.Female),
        ("pflegevater", ParticipantRole.FosterCarer, PersonGender.Male),
        ("pflegemama", ParticipantRole.FosterCarer, PersonGender.Female),
        ("pflegepapa", ParticipantRole.FosterCarer, PersonGender.Male),
        ("pflegeeltern", ParticipantRole.FosterCarer, PersonGender.Unspecified),
        ("pflegestelle", ParticipantRole.FosterCarer, PersonGender.Unspecified),
        ("pflegefamilie", ParticipantRole.FosterCarer, PersonGender.Unspecified),
        ("tagespflegeperson", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("pflegeperson", ParticipantRole.FosterCarer, PersonGender.Unspecified),
        ("bereitschaftspflege", ParticipantRole.FosterCarer, PersonGender.Unspecified),
        ("pflegekind", ParticipantRole.Child, PersonGender.Unspecified),

        ("urgrossmutter", ParticipantRole.OtherRelative, PersonGender.Female),
        ("urgrossvater", ParticipantRole.OtherRelative, PersonGender.Male),
        ("schwiegermutter", ParticipantRole.OtherRelative, PersonGender.Female),
        ("schwiegervater", ParticipantRole.OtherRelative, PersonGender.Male),
        ("grossmutter", ParticipantRole.Grandmother, PersonGender.Female),
        ("oma", ParticipantRole.Grandmother, PersonGender.Female),
        ("grossvater", ParticipantRole.Grandfather, PersonGender.Male),
        ("opa", ParticipantRole.Grandfather, PersonGender.Male),
        ("grosseltern", ParticipantRole.OtherRelative, PersonGender.Unspecified),
        ("tante", ParticipantRole.Aunt, PersonGender.Female),
        ("onkel", ParticipantRole.Uncle, PersonGender.Male),
        ("cousine", ParticipantRole.Cousin, PersonGender.Female),
        ("kusine", ParticipantRole.Cousin, PersonGender.Female),
        ("cousin", ParticipantRole.Cousin, PersonGender.Male),
        ("nichte", ParticipantRole.OtherRelative, PersonGender.Female),
        ("neffe", ParticipantRole.OtherRelative, PersonGender.Male),
        ("schwager", ParticipantRole.OtherRelative, PersonGender.Male),
        ("schwaegerin", ParticipantRole.OtherRelative, PersonGender.Female),
        ("bruder", ParticipantRole.Sibling, PersonGender.Male),
        ("schwester", ParticipantRole.Sibling, PersonGender.Female),
        ("geschwister", ParticipantRole.Sibling, PersonGender.Unspecified),

        ("lebensgefaehrtin", ParticipantRole.ParentPartner, PersonGender.Female),
        ("lebensgefaehrte", ParticipantRole.ParentPartner, PersonGender.Male),
        ("partnerin", ParticipantRole.ParentPartner, PersonGender.Female),
        ("partner", ParticipantRole.ParentPartner, PersonGender.Male),
        ("freundin", ParticipantRole.ParentPartner, PersonGender.Female),
        ("freund", ParticipantRole.ParentPartner, PersonGender.Male),

        ("tagesmutter", ParticipantRole.Daycare, PersonGender.Female),
        ("tagesvater", ParticipantRole.Daycare, PersonGender.Male),
        ("kindesmutter", ParticipantRole.Mother, PersonGender.Female),
        ("kindsmutter", ParticipantRole.Mother, PersonGender.Female),
        ("kindesvater", ParticipantRole.Father, PersonGender.Male),
        ("kindsvater", ParticipantRole.Father, PersonGender.Male),
        ("mutter", ParticipantRole.Mother, PersonGender.Female),
        ("mama", ParticipantRole.Mother, PersonGender.Female),
        ("vater", ParticipantRole.Father, PersonGender.Male),
        ("papa", ParticipantRole.Father, PersonGender.Male),

        ("amtsvormund", ParticipantRole.LegalGuardian, PersonGender.Unspecified),
        ("vormund", ParticipantRole.LegalGuardian, PersonGender.Unspecified),
        ("ergaenzungspfleg", ParticipantRole.LegalGuardian, PersonGender.Unspecified),
        ("betreuer", ParticipantRole.LegalGuardian, PersonGender.Unspecified),
        ("sorgeberechtigt", ParticipantRole.LegalGuardian, PersonGender.Unspecified),

        ("jugendhilfeanbieter", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("jugendhilfetraeger", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("leistungserbringer", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("freiertraeger", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("kostentraeger", ParticipantRole.YouthWelfareOffice, PersonGender.Unspecified),
        ("traeger", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("anbieter", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("einrichtung", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("wohngruppe", ParticipantRole.ServiceProvider, PersonGender.Unspecified),
        ("jugendamt", ParticipantRole.YouthWelfareOffice, PersonGender.Unspecified),
        ("asd", ParticipantRole.YouthWelfareOffice, PersonGender.Unspecified),
        ("allgemeinersozialerdienst", ParticipantRole.YouthWelfareOffice, PersonGender.Unspecified),
        ("schulsozialarbeit", ParticipantRole.School, PersonGender.Unspecified),
        ("klassenlehrer", ParticipantRole.School, PersonGender.Unspecified),
        ("lehrer", ParticipantRole.School, PersonGender.Unspecified),
        ("schule", ParticipantRole.School, PersonGender.Unspecified),
        ("kindertagesstaette", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("kindergarten", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("kita", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("krippe", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("hort", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("tagespflege", ParticipantRole.Daycare, PersonGender.Unspecified),
        ("erziehungsberatung", ParticipantRole.CounsellingCentre, PersonGender.Unspecified),
        ("beratungsstelle", ParticipantRole.CounsellingCentre, PersonGender.Unspecified),
        ("beratung", ParticipantRole.CounsellingCentre, PersonGender.Unspecified),
        ("therapeut", ParticipantRole.TherapeuticService, PersonGender.Unspecified),
        ("therapie", ParticipantRole.TherapeuticService, PersonGender.Unspecified),
        ("klinik", ParticipantRole.TherapeuticService, PersonGender.Unspecified),
        ("psychiat", ParticipantRole.TherapeuticService, PersonGender.Unspecified),
        ("kinderarzt", ParticipantRole.TherapeuticService, PersonGender.Unspecified),
        ("aerztin", ParticipantRole.TherapeuticService, PersonGender.Female),
        ("arzt", ParticipantRole.TherapeuticService, PersonGender.Male),
        ("bezugsperson", ParticipantRole.ReferencePerson, PersonGender.Unspecified),

        ("jungermensch", ParticipantRole.Child, PersonGender.Unspecified),
        ("tochter", ParticipantRole.Child, PersonGender.Female),
        ("sohn", ParticipantRole.Child, PersonGender.Male),
        ("kind", ParticipantRole.Child, PersonGender.Unspecified),
        ("jugendliche", ParticipantRole.Child, PersonGender.Unspecified),

        ("verwandte", ParticipantRole.OtherRelative, PersonGender.Unspecified),
        ("angehoerige", ParticipantRole.OtherRelative, PersonGender.Unspecified),
        ("nachbar", ParticipantRole.OtherNetworkPartner, PersonGender.Unspecified),
    ];

    /// <summary>
    /// Returns the first rule whose keyword is found, so a later, shorter keyword never overrides
    /// an earlier compound: a line whose key is "pflegemama" hits "pflegemama" (FosterCarer,
    /// Female) before the later "mama" (Mother) is tried.
    /// </summary>
    public static CaseImportRoleMatch? Match(string text)
    {
        // The rule keywords are spelled lowercase, with ae/oe/ue and ss and without spaces (for
        // example "jungermensch"), so the ordinal Contains below only hits if Key produces that
        // same form.
        var key = CaseImportText.Key(text);
        // No rule keyword is shorter than three characters, so empty and one-character keys are
        // rejected here without scanning the table.
        if (key.Length < 2) return null;

        foreach (var (word, role, gender) in Rules)
        {
            // Substring test on the whole-line key; a hit is still provisional for the short
            // keywords listed below.
            if (!key.Contains(word, StringComparison.Ordinal)) continue;
            // Short keywords must be a standalone word; longer ones (compounds) may sit inside
            // another word (e.g. "Pflegemama", "Jugendamtsleiter", "Tagesvater").
            if (word is "partner" or "freund" or "anbieter" or "beratung" or "einrichtung" or "hort" or "kind" or "arzt" or "asd" or "oma")
            {
                // A failed whole-word check only skips this rule, and the loop goes on to later
                // ones. For example, "Koma" contains "oma" and "Kohorte" contains "hort", but
                // neither word's key equals the keyword, so neither becomes Grandmother or
                // Daycare.
                if (!IsWholeWordMatch(text, word)) continue;
            }

            // Lineage is read from the raw text only for roles that PersonRoles.SupportsLineage
            // accepts; every other role gets Unspecified even if the line says
            // "mütterlicherseits".
            FamilyLineage lineage = PersonRoles.SupportsLineage(role) ? ParseLineage(text) : FamilyLineage.Unspecified;
            // The last argument is true exactly when the matched role is Child.
            return new CaseImportRoleMatch(role, gender, lineage, role == ParticipantRole.Child);
        }
        // No keyword matched; per the class contract the caller reports the line rather than
        // guessing a role.
        return null;
    }

    /// <summary>
    /// Works on the raw text, not the line key, so that word boundaries are still present. Each
    /// word from CaseImportText.Words is keyed and must equal the rule keyword exactly.
    /// </summary>
    private static bool IsWholeWordMatch(string text, string ruleKey)
    {
        return CaseImportText.Words(text).Any(
            w =>
            {
                var wordKey = CaseImportText.Key(w);
                // Three exceptions widen the exact match: the plural "kinder" counts as "kind",
                // and the written-together forms "partnerdermutter" and "partnerdesvaters" count
                // as "partner".
                return wordKey == ruleKey || (ruleKey == "kind" && wordKey == "kinder")
                    || (ruleKey == "partner" && wordKey is "partnerdermutter" or "partnerdesvaters");
            });
    }

    /// <summary>
    /// Maternal markers are checked first, so a text that contains both a maternal and a paternal
    /// marker yields Maternal.
    /// </summary>
    public static FamilyLineage ParseLineage(string text)
    {
        var key = CaseImportText.Key(text);
        // Besides full words, a key that simply ends in "ms" counts as maternal, so a label whose
        // key is "omams" gives Maternal.
        if (key.Contains("muetterlicherseits") || key.Contains("muetterl")
            || key.Contains("mutterseits") || key.EndsWith("ms") || key.Contains("seitedermutter") || key.Contains("maternal"))
        {
            return FamilyLineage.Maternal;
        }

        // Mirrors the maternal test; a key ending in "vs" counts as paternal, for example a key
        // "opavs".
        if (key.Contains("vaeterlicherseits") || key.Contains("vaeterl")
            || key.Contains("vaterseits") || key.EndsWith("vs") || key.Contains("seitedesvaters") || key.Contains("paternal"))
        {
            return FamilyLineage.Paternal;
        }

        // No marker on either side leaves the lineage open rather than defaulting to a side.
        return FamilyLineage.Unspecified;
    }

    /// <summary>
    /// True for every role PersonRoles.IsNetworkRole accepts, and additionally for LegalGuardian,
    /// which is therefore grouped with organisations here.
    /// </summary>
    public static bool IsOrganizationRole(ParticipantRole role) =>
        PersonRoles.IsNetworkRole(role) || role == ParticipantRole.LegalGuardian;

    /// <summary>
    /// Lookup ignores case, and FromEnumName removes underscores and spaces before looking up, so
    /// "half_brother", "Half Brother" and "halfBrother" all reach the "halfBrother" entry. Only a
    /// role is stored, so no gender or lineage comes back from this table.
    /// </summary>
    private static readonly Dictionary<string, ParticipantRole> EnglishSynonyms = new(StringComparer.OrdinalIgnoreCase)
    {
        ["brother"] = ParticipantRole.Sibling,
        ["sister"] = ParticipantRole.Sibling,
        ["siblings"] = ParticipantRole.Sibling,
        ["halfBrother"] = ParticipantRole.HalfSibling,
        ["halfSister"] = ParticipantRole.HalfSibling,
        ["grandma"] = ParticipantRole.Grandmother,
        ["grandpa"] = ParticipantRole.Grandfather,
        ["son"] = ParticipantRole.Child,
        ["daughter"] = ParticipantRole.Child,
        ["youngPerson"] = ParticipantRole.Child,
        ["fosterMother"] = ParticipantRole.FosterCarer,
        ["fosterFather"] = ParticipantRole.FosterCarer,
        ["fosterParents"] = ParticipantRole.FosterCarer,
        ["fosterParent"] = ParticipantRole.FosterCarer,
        ["guardian"] = ParticipantRole.LegalGuardian,
        ["stepFather"] = ParticipantRole.StepParent,
        ["stepMother"] = ParticipantRole.StepParent,
        ["partner"] = ParticipantRole.ParentPartner,
        ["provider"] = ParticipantRole.ServiceProvider,
    };

    /// <summary>
    /// Canonical enum names first; English synonyms and unambiguous German both accepted.
    /// Returns null for anything unknown (the caller must not guess).
    /// </summary>
    public static ParticipantRole? FromEnumName(string? value)
    {
        // Null, empty and whitespace-only values give null before any lookup is tried.
        if (string.IsNullOrWhiteSpace(value)) return null;
        // Removing underscores and spaces lets "legal_guardian" or "Legal Guardian" compare equal
        // to the enum name "LegalGuardian". Other whitespace, such as tabs, is left in place.
        var trimmed = value.Trim().Replace("_", string.Empty).Replace(" ", string.Empty);

        // Enum.GetValues yields only defined members, and their names are compared ignoring case;
        // the first equal name wins.
        foreach (var role in Enum.GetValues<ParticipantRole>())
        {
            if (string.Equals(role.ToString(), trimmed, StringComparison.OrdinalIgnoreCase))
            {
                return role;
            }
        }
        // English synonyms are consulted only when no enum name matched, so an enum name that is
        // also a synonym key (such as "partner") is never reached through this table.
        if (EnglishSynonyms.TryGetValue(trimmed, out var synonymRole))
        {
            return synonymRole;
        }
        // Passes the original value, not the stripped one, because the whole-word checks in Match
        // split the raw text on word boundaries that stripping would merge. Only the role is kept;
        // gender and lineage from the match are dropped.
        var match = Match(value);
        return match?.Role;
    }
}
