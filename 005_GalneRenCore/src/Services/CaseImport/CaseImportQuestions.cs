using System.Globalization;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// What the per-case 'clarify' chat asks. Pure functions over a <see cref="CaseImportDraft"/>: the missing
/// pieces become a list of <see cref="CaseImportQuestion"/>, and the user's answers are parsed back into the
/// draft with the <see cref="CaseImportText"/> parsers.
///
/// - The questions are DECIDED in code and worded from the localized strings, so the flow can never ask
///   for a field that doesn't exist, and the help type options are literally the <see cref="HelpType"/> enum.
/// - Anything the user wrote that doesn't parse is REPORTED (field id → error text), never half-applied.
/// </summary>
public static class CaseImportQuestions
{
    // --- field ids: the stable handles between the flow and a conversation's stored step ---------------
    public const string Alias = "case.alias";
    public const string HelpType = "case.helpType";
    public const string CustomHelpType = "case.customHelpType";
    public const string StartDate = "case.startDate";
    public const string FileNumber = "case.fileNumber";
    public const string ChildName = "child.name";

    // person.<aspect>:<personKey> — personKey is the draft person's Guid, formatted "N".
    public const string PersonBirthDatePrefix = "person.birthDate:";
    public const string PersonAddressPrefix = "person.address:";

    /// <summary>
    /// The next questions for this draft, in order — empty when nothing is missing: alias, help type,
    /// start date, file number, the child's name, then the child's birthdate and address, then the
    /// addresses of other persons flagged for review.
    /// </summary>
    public static IReadOnlyList<CaseImportQuestion> Build(CaseImportDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);
        var questions = new List<CaseImportQuestion>();

        // An all-whitespace alias counts as missing here exactly as it does in Apply — one notion of
        // "missing", or a case could finish with an alias that is only spaces.
        if (string.IsNullOrWhiteSpace(draft.Alias) || draft.Alias.Trim().Length > 120)
            questions.Add(new CaseImportQuestion(Alias, CaseImportQuestionKind.Text, true,
                CoreStrings.Get("CaseImport_Q_Alias"), SuggestAlias(draft), null, null));

        if (draft.HelpType is not { } helpType)
            questions.Add(new CaseImportQuestion(HelpType, CaseImportQuestionKind.Choice, true,
                CoreStrings.Get("CaseImport_Q_HelpType"), null, HelpTypeChoices(), null));
        else if (helpType == Domain.HelpType.Other && string.IsNullOrWhiteSpace(draft.CustomHelpType))
            questions.Add(new CaseImportQuestion(CustomHelpType, CaseImportQuestionKind.Text, true,
                CoreStrings.Get("CaseImport_Q_CustomHelpType"), draft.Measure?.Name, null, null));

        if (draft.StartDate is null)
            questions.Add(new CaseImportQuestion(StartDate, CaseImportQuestionKind.Date, true,
                CoreStrings.Get("CaseImport_Q_StartDate"), draft.DocumentDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), null, null));

        if (string.IsNullOrWhiteSpace(draft.FileNumber))
            questions.Add(new CaseImportQuestion(FileNumber, CaseImportQuestionKind.Text, false,
                CoreStrings.Get("CaseImport_Q_FileNumber"), null, null, null));

        var child = draft.PrimaryChild;
        if (child is null || string.IsNullOrWhiteSpace(child.DisplayName))
            questions.Add(new CaseImportQuestion(ChildName, CaseImportQuestionKind.Text, false,
                CoreStrings.Get("CaseImport_Q_ChildName"), null, null, null));

        // The child's birthdate and address, each only when truly missing: the child may already point
        // at a known address or carry its own.
        if (child is not null)
        {
            // A child without a display name is still asked about by its generic role label.
            var childName = string.IsNullOrWhiteSpace(child.DisplayName) ? CoreStrings.Get("Role_Child") : child.DisplayName;
            if (child.BirthDate is null)
                questions.Add(new CaseImportQuestion(PersonBirthDatePrefix + child.Key.ToString("N"),
                    CaseImportQuestionKind.Date, false, CoreStrings.Format("CaseImport_Q_BirthDateFormat", childName), null, null, child.Key));

            // An address key that finds nothing in the pool counts as missing, the same as having
            // no key.
            if (draft.FindAddress(child.AddressKey) is null && child.OwnAddress is null)
                questions.Add(new CaseImportQuestion(PersonAddressPrefix + child.Key.ToString("N"),
                    CaseImportQuestionKind.Address, false, CoreStrings.Format("CaseImport_Q_AddressFormat", childName), child.RawAddress, null, child.Key));
        }

        // ... and for anyone else included and flagged for address review, without an address.
        foreach (var person in draft.Persons)
        {
            // Only included persons flagged for review are asked about; one marked as having an
            // unknown address is skipped, and the child is excluded by reference because its
            // question was already added above.
            if (!person.Include || !person.AddressNeedsReview || ReferenceEquals(person, child) || person.AddressUnknown)
                continue;
            // A person counts as housed either through a key into the draft's address pool or
            // through an address of its own; either one suppresses the question.
            if (draft.FindAddress(person.AddressKey) is not null || person.OwnAddress is not null)
                continue;

            questions.Add(new CaseImportQuestion(PersonAddressPrefix + person.Key.ToString("N"), CaseImportQuestionKind.Address, false,
                CoreStrings.Format("CaseImport_Q_AddressFormat", person.DisplayName), null, null, person.Key));
        }

        return questions;
    }

    /// <summary>The help types, as choice options — the localized label, the enum name as the answer.</summary>
    public static IReadOnlyList<CaseImportChoice> HelpTypeChoices() =>
        [.. Enum.GetValues<HelpType>().Select(t => new CaseImportChoice(t.ToString(), CoreStrings.Get("Help_" + t)))];

    /// <summary>
    /// A suggested alias from a family name: the primary child's first; failing that, the first included
    /// person of a matching role with one; failing that, the child's display name; else nothing — the flow
    /// then asks for an alias.
    /// </summary>
    public static string? SuggestAlias(CaseImportDraft draft)
    {
        ArgumentNullException.ThrowIfNull(draft);

        var child = draft.PrimaryChild;
        // The child's family name wins even when it is whitespace, because ?? only falls through
        // on null; the whitespace check below then falls back to the display name.
        string? family = child?.FamilyName
            ?? draft.Persons.FirstOrDefault(p => p.Include && p.Role is ParticipantRole.Child or ParticipantRole.Sibling && p.FamilyName is not null)?.FamilyName;
        if (string.IsNullOrWhiteSpace(family))
            return string.IsNullOrWhiteSpace(child?.DisplayName) ? null : child.DisplayName;

        return CoreStrings.Format("CaseImport_AliasFormat", family.Trim());
    }

    // --- applying the answers ----------------------------------------------------------------

    /// <summary>
    /// Merges the user's answers into the draft: dates, addresses and names go through the
    /// <see cref="CaseImportText"/> parsers. Unparseable answers come back in
    /// <see cref="CaseImportApplyResult.Errors"/> and leave that field of the draft as it was.
    /// </summary>
    public static CaseImportApplyResult Apply(CaseImportDraft draft, IReadOnlyDictionary<string, string> answers, DateOnly today)
    {
        ArgumentNullException.ThrowIfNull(draft);
        ArgumentNullException.ThrowIfNull(answers);

        var errors = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (fieldId, raw) in answers)
        {
            // A null answer trims to null and an all-space answer to an empty string; both count
            // as empty below.
            string? answer = raw?.Trim();
            bool empty = string.IsNullOrEmpty(answer);

            switch (fieldId)
            {
                case Alias:
                    if (empty) errors[fieldId] = CoreStrings.Get("CaseImport_Err_Required");
                    else if (answer!.Length > 120) errors[fieldId] = CoreStrings.Get("CaseImport_Err_TooLong");
                    else draft.Alias = answer;
                    break;
                case HelpType:
                    if (empty) errors[fieldId] = CoreStrings.Get("CaseImport_Err_Required");
                    else if (CaseImportHelpTypes.FromName(answer!) is { } help) draft.HelpType = help;
                    else errors[fieldId] = CoreStrings.Get("CaseImport_Err_InvalidChoice");
                    break;
                case CustomHelpType:
                    if (empty) errors[fieldId] = CoreStrings.Get("CaseImport_Err_Required");
                    else draft.CustomHelpType = answer;
                    break;
                case StartDate:
                    if (empty) errors[fieldId] = CoreStrings.Get("CaseImport_Err_Required");
                    else if (CaseImportText.ParseDate(answer!, today) is { } date) draft.StartDate = date;
                    else errors[fieldId] = CoreStrings.Get("CaseImport_Err_InvalidDate");
                    break;
                case FileNumber:
                    // The file number is optional: an empty answer clears it rather than producing
                    // an error.
                    draft.FileNumber = empty ? null : answer;
                    break;
                case ChildName:
                    // An empty child name is ignored without an error, matching the question being
                    // optional.
                    if (!empty) AddChild(draft, answer!);
                    break;
                default:
                    // Every field id outside the fixed ones is handed on; ids that match neither
                    // person prefix are ignored there without an error.
                    ApplyPersonAnswer(draft, fieldId, answer, today, errors);
                    break;
            }
        }

        return new CaseImportApplyResult(errors);
    }

    /// <summary>
    /// Names the draft's primary child from the answer. When the draft has no child yet, one is created as
    /// a household member and put first in the draft; a draft without an alias then gets a suggested one.
    /// </summary>
    private static void AddChild(CaseImportDraft draft, string name)
    {
        var parsed = CaseImportText.ParseName(name);
        var child = draft.PrimaryChild;
        bool isNew = child is null;
        if (child is null)
        {
            child = new CaseImportPersonDraft
            {
                Role = ParticipantRole.Child,
                IsChild = true,
                IsHouseholdMember = true,
                Origin = CaseImportOrigin.Answer,
            };
        }

        child.DisplayName = parsed.DisplayName;
        child.GivenName = parsed.GivenName;
        child.FamilyName = parsed.FamilyName;

        // Only a newly created child is inserted, at index 0, so an existing child keeps its
        // position.
        if (isNew)
            draft.Persons.Insert(0, child); // a Fallakte is about the child — they lead the draft.

        // Only when the draft has no alias yet; an existing one wins.
        if (string.IsNullOrWhiteSpace(draft.Alias))
            draft.Alias = SuggestAlias(draft);
    }

    /// <summary>
    /// A birthdate or address answer for a person of the draft, found by the key in the field id. An address
    /// is registered in the draft's address pool (an equal one is reused) and the person marked as a
    /// household member.
    /// </summary>
    private static void ApplyPersonAnswer(CaseImportDraft draft, string fieldId, string? answer, DateOnly today, Dictionary<string, string> errors)
    {
        if (fieldId.StartsWith(PersonBirthDatePrefix, StringComparison.Ordinal))
        {
            // An answer whose key no longer parses or matches a draft person is dropped silently,
            // as is an empty answer: the birthdate stays optional, so no error is reported for it.
            if (PersonFor(PersonBirthDatePrefix) is not { } person || string.IsNullOrEmpty(answer))
                return;

            var parsed = CaseImportText.ParseDate(answer, today);
            // A birthdate after the reference day is rejected with the same error as an
            // unparseable one, so the draft never holds a date in the future relative to today.
            if (parsed is null || parsed > today)
            {
                errors[fieldId] = CoreStrings.Get("CaseImport_Err_InvalidDate");
                return;
            }

            person.BirthDate = parsed;
            return;
        }

        if (fieldId.StartsWith(PersonAddressPrefix, StringComparison.Ordinal))
        {
            if (PersonFor(PersonAddressPrefix) is not { } person || string.IsNullOrEmpty(answer))
                return;

            var parsed = CaseImportText.ParseAddress(answer);
            if (parsed.Structured is null)
            {
                errors[fieldId] = CoreStrings.Get("CaseImport_Err_InvalidAddress");
                return;
            }

            // Reusing an equal address from the pool lets several persons share one address key
            // instead of creating duplicates.
            var address = draft.AddOrFindAddress(parsed.Structured);
            person.AddressKey = address.Key;
            person.IsHouseholdMember = true;
            // The review flags are cleared together with the new key, so the next Build no longer
            // asks this person for an address.
            person.RawAddress = parsed.Raw;
            person.AddressUnknown = false;
            person.AddressNeedsReview = false;
            return;
        }

        // The key after the prefix must be a Guid in the "N" format, the same format Build writes
        // into the field id; any other format finds no person.
        CaseImportPersonDraft? PersonFor(string prefix) =>
            Guid.TryParseExact(fieldId[prefix.Length..], "N", out Guid key)
                ? draft.Persons.FirstOrDefault(p => p.Key == key)
                : null;
    }
}
