/*
 * Combines a draft extracted by the AI into the draft parsed from the cover sheet, field by field,
 * so that cover-sheet values are kept unless they are empty or the user's instruction backs the AI
 * value. Case-level strings go through Pick. AI persons are matched by normalized name and either
 * added or used to fill gaps in their match, after their address keys are rewritten into the
 * target's address table. A map from AI person keys to target persons lets the AI's address
 * warnings follow merged persons. LinkHouseholdMembers is a separate pass, which the service runs
 * after merging.
 */
using GalneRen.Core.Domain;
using GalneRen.Core.Services.Casework;

namespace GalneRen.Core.Services.CaseImport;

/// <summary>Merges the AI draft into the locally parsed one without overriding what the cover sheet
/// already answered deterministically.</summary>
internal static class CaseImportMerger
{
    /// <summary>
    /// Roles a matched person may give up for a more specific role from the AI; a weak AI role
    /// never replaces anything.
    /// </summary>
    private static readonly ParticipantRole[] WeakRoles = [ParticipantRole.OtherNetworkPartner, ParticipantRole.ReferencePerson, ParticipantRole.Other];

    public static void Merge(CaseImportDraft target, CaseImportDraft ai, CaseImportGrounding? prompt)
    {
        // True only when there is an instruction; here it affects only the help type, since Pick
        // checks the grounding itself.
        var grounded = prompt is not null;

        // The alias is treated as generated, so a set alias is replaced only when the instruction
        // text contains the candidate, not on a name match.
        target.Alias = Pick(target.Alias, ai.Alias, prompt, isGenerated: true);
        target.FileNumber = Pick(target.FileNumber, ai.FileNumber, prompt);
        target.CaseworkerName = Pick(target.CaseworkerName, ai.CaseworkerName, prompt);
        target.ResponsibleAuthority = Pick(target.ResponsibleAuthority, ai.ResponsibleAuthority, prompt);
        // The AI start date fills only an empty start date, and it is dropped when it equals any
        // birth or death date of a person in either draft.
        target.StartDate ??= ai.StartDate is { } start
                              && !target.Persons.Concat(ai.Persons).Any(p => p.BirthDate == start || p.DeathDate == start)
            ? start
            : null;
        // With an instruction, an AI help type may also replace a parsed value of Other; a null AI
        // help type keeps whatever the target had.
        if (target.HelpType is null || (grounded && ai.HelpType is not null && target.HelpType == HelpType.Other))
            target.HelpType = ai.HelpType ?? target.HelpType;
        target.Measure ??= ai.Measure;

        // A matched person may take a stronger role from the AI and gets its missing fields filled;
        // unmatched persons are added.
        var remap = new Dictionary<Guid, CaseImportPersonDraft>();
        foreach (var person in ai.Persons)
        {
            // The AI's address key points into the AI draft's address table, so it is swapped for
            // the key of the same address in the target (added there if missing); a key with no
            // address in the AI draft is left unchanged.
            var address = ai.FindAddress(person.AddressKey);
            if (address is not null)
                person.AddressKey = target.AddOrFindAddress(address.Address).Key;

            var existing = FindMatch(target, person);
            if (existing is null)
            {
                target.Persons.Add(person);
                // Unmatched persons map to themselves, so later warnings keep their key.
                remap[person.Key] = person;
                continue;
            }

            remap[person.Key] = existing;
            // A role changes only from weak to strong, and IsChild is raised only together with
            // that change.
            if (WeakRoles.Contains(existing.Role) && !WeakRoles.Contains(person.Role))
            {
                existing.Role = person.Role;
                existing.IsChild |= person.IsChild;
            }

            // Runs after the role change, so lineage is checked against the upgraded role.
            Fill(existing, person);
        }

        // An unverified AI address is flagged for review unless the person already has an address.
        foreach (var warning in ai.Warnings.Where(w => w.Kind == CaseImportWarningKind.AiAddressUnverified))
            if (warning.PersonKey is { } aiKey && remap.TryGetValue(aiKey, out var person) && !HasAddress(target, person))
            {
                // Here person is the target-side person from the remap, not the AI person.
                person.AddressNeedsReview = true;
                // The warning is re-keyed because a matched AI person is not added and only the
                // target person's key stays valid.
                target.Warnings.Add(warning with { PersonKey = person.Key });
            }

        // Once the AI ran, the missing-layout warning only remains as "nothing found" when no person was recognized.
        if (target.Warnings.RemoveAll(w => w.Kind == CaseImportWarningKind.NoCoverSheetLayout) > 0 && target.Persons.Count == 0)
            target.Warnings.Add(new CaseImportWarning(CaseImportWarningKind.AiProducedNothing));
    }

    /// <summary>
    /// A household member already flagged for review counts as having no address, so it can still
    /// get the warning.
    /// </summary>
    static bool HasAddress(CaseImportDraft draft, CaseImportPersonDraft person)
        => draft.FindAddress(person.AddressKey) is not null || person.OwnAddress is not null || person.AddressUnknown
           || (person.IsHouseholdMember && !person.AddressNeedsReview);

    /// <summary>
    /// Blank candidate keeps current and blank current takes the candidate; otherwise, with no
    /// instruction, current always wins.
    /// </summary>
    static string? Pick(string? current, string? candidate, CaseImportGrounding? prompt, bool isGenerated = false)
    {
        if (string.IsNullOrWhiteSpace(candidate))
            return current;
        if (string.IsNullOrWhiteSpace(current))
            return candidate;

        // A value already set is only replaced when the instruction backs the candidate.
        if (prompt is not null && (isGenerated ? prompt.Text(candidate) : prompt.Name(candidate) || prompt.Text(candidate)))
            return candidate;
        return current;
    }

    /// <summary>
    /// Names whose key is shorter than three characters never match, so such AI persons are always
    /// added as new.
    /// </summary>
    static CaseImportPersonDraft? FindMatch(CaseImportDraft target, CaseImportPersonDraft person)
    {
        var key = CaseImportText.Key(person.DisplayName);
        if (key.Length < 3)
            return null;

        // Exact key match first; otherwise word sets (ignoring one-letter words) where one
        // contains the other, for example a two-word name inside a three-word name, provided any
        // family names present share a key.
        return target.Persons.FirstOrDefault(p => CaseImportText.Key(p.DisplayName) == key)
               ?? target.Persons.FirstOrDefault(p =>
               {
                   var a = CaseImportText.Words(p.DisplayName).Where(w => w.Length >= 2).ToHashSet(StringComparer.Ordinal);
                   var b = CaseImportText.Words(person.DisplayName).Where(w => w.Length >= 2).ToHashSet(StringComparer.Ordinal);
                   return a.Count > 0 && b.Count > 0 && (a.IsSubsetOf(b) || b.IsSubsetOf(a))
                          && (p.FamilyName is null || person.FamilyName is null
                              || CaseImportText.Key(p.FamilyName) == CaseImportText.Key(person.FamilyName));
               });
    }

    /// <summary>
    /// Only empty, null or Unspecified fields are filled, so existing values are never overwritten.
    /// </summary>
    static void Fill(CaseImportPersonDraft existing, CaseImportPersonDraft person)
    {
        existing.GivenName ??= person.GivenName;
        existing.FamilyName ??= person.FamilyName;
        if (existing.Gender == PersonGender.Unspecified)
            existing.Gender = person.Gender;
        if (existing.Lineage == FamilyLineage.Unspecified && PersonRoles.SupportsLineage(existing.Role))
            existing.Lineage = person.Lineage;
        existing.BirthDate ??= person.BirthDate;
        existing.DeathDate ??= person.DeathDate;
        existing.BirthPlace ??= person.BirthPlace;
        existing.Nationality ??= person.Nationality;
        if (existing.MaritalStatus == MaritalStatus.Unknown)
            existing.MaritalStatus = person.MaritalStatus;
        existing.HealthInsurance ??= person.HealthInsurance;
        existing.ChildBenefitNumber ??= person.ChildBenefitNumber;
        existing.Organization ??= person.Organization;
        // Address fields are copied as a group only when the person has no address key, own
        // address or unknown mark, keeping them consistent.
        if (existing.AddressKey is null && existing.OwnAddress is null && !existing.AddressUnknown)
        {
            existing.AddressKey = person.AddressKey;
            existing.OwnAddress = person.OwnAddress;
            existing.RawAddress ??= person.RawAddress;
            existing.IsHouseholdMember = person.IsHouseholdMember;
        }
        // IsChild is taken from the AI only while the birth date is still unknown after filling.
        existing.IsChild |= person.IsChild && existing.BirthDate is null;

        // Phones count as duplicates when their digits agree, emails when they agree ignoring
        // case.
        foreach (var phone in person.Phones)
            if (!existing.Phones.Any(p => CaseImportText.Digits(p.Number) == CaseImportText.Digits(phone.Number)))
                existing.Phones.Add(phone);
        foreach (var email in person.Emails)
            if (!existing.Emails.Any(e => string.Equals(e.Address, email.Address, StringComparison.OrdinalIgnoreCase)))
                existing.Emails.Add(email);
    }

    /// <summary>Household members without any address of their own get the primary child's address;
    /// organizations are left out.</summary>
    public static void LinkHouseholdMembers(CaseImportDraft draft)
    {
        var child = draft.PrimaryChild;
        // Without a primary child holding an address key there is nothing to link to.
        if (child?.AddressKey is not { } address)
            return;

        // Skips anyone with an address key, own address, unknown mark or raw address text, as well
        // as the child itself and organizations.
        foreach (var person in draft.Persons)
            if (person.AddressKey is null && person.OwnAddress is null && person.IsHouseholdMember
                && !person.AddressUnknown && person.RawAddress is null && !ReferenceEquals(person, child)
                && !CaseImportRoles.IsOrganizationRole(person.Role))
                person.AddressKey = address;
    }
}
