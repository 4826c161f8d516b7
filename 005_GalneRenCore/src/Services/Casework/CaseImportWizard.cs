using GalneRen.Core.Domain;
using GalneRen.Core.Services.CaseImport;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// The pure decisions behind <c>CaseImportWizard</c>: the three review questions become one pass
/// (top-level case facts, every person's shape, every extra answer), which AI modes the produce step
/// may pass, and how a reviewed draft becomes rows ready to commit. No I/O, so those branches are
/// tested directly and the page stays a rendering of the result.
/// </summary>
public static class CaseImportWizard {
    /// <summary>
    /// The top-level <c>case.</c> questions the form now owns. The mapper may still ask them, but the
    /// build already asked once, so those answers land here, not in the list.
    /// </summary>
    private static readonly HashSet<string> CaseFieldQuestions = new(StringComparer.Ordinal)
    {
        "case.alias",
        "case.helpType",
        "case.startDate",
        "case.fileNumber",
    };

    /// <summary>
    /// Whether the build step can produce anything: a file, or a sentence to extract from. A null
    /// component arrives as that value, never as empty text.
    /// </summary>
    public static bool CanAnalyze(bool hasSource, string? prompt) =>
        hasSource || !string.IsNullOrWhiteSpace(prompt);

    /// <summary>
    /// Whether this build call would leave the device: the AI reads the text only when asked to, and
    /// a sentence alone cannot be read without it.
    /// </summary>
    public static bool RequiresProGate(bool useAi, string? prompt) =>
        useAi || !string.IsNullOrWhiteSpace(prompt);

    /// <summary>
    /// The mode for one build call. Always when wanted, Auto when only a sentence needs reading,
    /// Off when there is neither — the sentence step needs the remote path, and offering it while the
    /// feature is unavailable would make the build inert.
    /// </summary>
    public static CaseImportAiMode AiMode(bool useAi, bool aiAvailable, bool hasPrompt) =>
        aiAvailable
            ? useAi
                ? CaseImportAiMode.Always
                : hasPrompt
                    ? CaseImportAiMode.Auto
                    : CaseImportAiMode.Off
            : CaseImportAiMode.Off;

    /// <summary>
    /// What the review pass still asks, with the four <c>case.*</c> questions removed — they are
    /// asked by the case form and answered by <see cref="ApplyCaseFields"/>.
    /// </summary>
    public static IReadOnlyList<CaseImportQuestion> ReviewQuestions(CaseImportDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // Matching is ordinal on the exact field id, so any other spelling or casing of a case
        // question stays in the review list.
        return draft.Questions.Where(q => !CaseFieldQuestions.Contains(q.FieldId)).ToList();
    }

    /// <summary>
    /// Whether the mapper lists the given <c>case.*</c> field among the missing required ones.
    /// </summary>
    public static bool IsCaseFieldMissing(CaseImportDraft draft, string fieldId)
    {
        ArgumentNullException.ThrowIfNull(draft);
        // The missing-required list is read as the mapper left it; ApplyCaseFields does not update
        // it, so this reflects the mapper's view, not the form's.
        return draft.MissingRequired.Any(q => q.FieldId == fieldId);
    }

    /// <summary>
    /// Top-level case facts from the new-case form, cleaned. Null or blank clears what the mapper
    /// guessed — the form is the judgement now, and a field left empty is still missing.
    /// </summary>
    public static void ApplyCaseFields(CaseImportDraft draft, CaseImportCaseFields fields)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(fields);
        // Text fields go through Clean, so a cleared entry becomes null and overwrites the
        // mapper's guess rather than keeping it.
        draft.Alias = Clean(fields.Alias);
        draft.FileNumber = Clean(fields.FileNumber);
        // Help type and start date are copied as given, including null, so an empty picker also
        // clears the mapper's value.
        draft.HelpType = fields.HelpType;
        draft.StartDate = fields.StartDate;
        draft.CaseworkerName = Clean(fields.CaseworkerName);
        draft.CaseworkerContact = Clean(fields.CaseworkerContact);
        draft.ResponsibleAuthority = Clean(fields.ResponsibleAuthority);
    }

    /// <summary>
    /// One person's card, from the wizard card. A changed name is split and fitted into
    /// <c>{Display, Given, Family}</c>. A <c>Lineage</c> that the role does not accept is stored
    /// as none.
    /// </summary>
    public static void ApplyPerson(
        CaseImportPersonDraft person,
        bool include,
        string? displayName,
        ParticipantRole role,
        FamilyLineage lineage)
    {
        ArgumentNullException.ThrowIfNull(person);
        person.Include = include;
        var name = Clean(displayName);
        // Only a non-blank name that differs from the current display name is re-parsed, so an
        // unchanged or blank entry keeps the mapper's given and family split as it was.
        if (name is not null && name != person.DisplayName)
        {
            var parsed = CaseImportText.ParseName(name);
            person.DisplayName = parsed.DisplayName;
            person.GivenName = parsed.GivenName;
            person.FamilyName = parsed.FamilyName;
        }
        person.Role = role;
        // A lineage the role cannot carry is forced to None, so switching the role away clears a
        // lineage picked earlier instead of leaving it stale.
        person.Lineage = PersonRoles.SupportsLineage(role) ? lineage : FamilyLineage.Unspecified;
        // Choosing the Child role sets IsChild, but no other role resets it, so a person once
        // marked as a child keeps the flag when the role changes.
        if (role == ParticipantRole.Child)
        {
            person.IsChild = true;
        }
    }

    /// <summary>
    /// The non-empty extra answers, keyed by question id. Blank rows are dropped rather than sent
    /// as empty answers.
    /// </summary>
    public static Dictionary<string, string> Answers(IEnumerable<(string Id, string Value)> rows)
    {
        ArgumentNullException.ThrowIfNull(rows);
        var answers = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (id, value) in rows)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                continue;
            }
            // A repeated id overwrites the earlier answer, so the last non-blank row wins; a blank
            // row never removes an answer already collected.
            answers[id] = value.Trim();
        }
        return answers;
    }

    /// <summary>
    /// People that stay in the file — the commit step's count.
    /// </summary>
    public static int IncludedPersons(CaseImportDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        return draft.Persons.Count(p => p.Include);
    }

    /// <summary>
    /// The party's address: its own address first, then the shared draft address its key points
    /// to, then the raw text. Null when nobody gave one, which is not a problem to ask about.
    /// </summary>
    public static string? AddressText(CaseImportDraft draft, CaseImportPersonDraft person)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(person);
        var own = person.OwnAddress;
        // An own address with only empty parts is skipped so the shared or raw address can still
        // supply a value.
        if (own is not null && !own.IsEmpty)
        {
            return own.ToSingleLine();
        }
        // The shared address is used whenever the lookup finds one, even if its display text is
        // blank; the raw text is only the fallback when no shared address matches.
        var shared = draft.FindAddress(person.AddressKey);
        if (shared is not null)
        {
            return shared.DisplayName;
        }
        // Raw text is trimmed, and whitespace alone counts as no address.
        return string.IsNullOrWhiteSpace(person.RawAddress) ? null : person.RawAddress.Trim();
    }

    /// <summary>
    /// Whitespace-only input becomes null and other text is trimmed, so "  Hof 3 " is stored as
    /// "Hof 3".
    /// </summary>
    private static string? Clean(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}

/// <summary>
/// The new-case form's values, decoupled from the field controls that hold them — the page reads its
/// pickers and entries into this, and the core resolves the top-level case facts from it. <c>HelpType</c>
/// and <c>StartDate</c> are null for <em>absent</em>; blank text means the same at every field, which
/// is what lets a cleared entry actually clear.
/// </summary>
public sealed record CaseImportCaseFields(
    string? Alias,
    string? FileNumber,
    HelpType? HelpType,
    DateOnly? StartDate,
    string? CaseworkerName,
    string? CaseworkerContact,
    string? ResponsibleAuthority);
