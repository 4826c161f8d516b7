using GalneRen.Core.Domain;

namespace GalneRen.Core.Services.Casework;

/// <summary>What happens to the neighbouring form fields when the role changes.</summary>
/// <remarks>
/// <see cref="ParticipantRoleEffect"/> returns the new values for the page's state rather than
/// touching fields itself.
/// </remarks>
public sealed record ParticipantRoleEffect(
    PersonGender Gender,
    bool GenderImplied,
    bool IsMinor,
    bool ShowLineage,
    FamilyLineage Lineage);

/// <summary>
/// The detail fields the person form captures besides the address.
/// </summary>
/// <param name="DeathDate">The date of death, if known.</param>
/// <param name="BirthPlace">The place of birth.</param>
/// <param name="Nationality">The nationality.</param>
/// <param name="MaritalStatus">The marital status.</param>
/// <param name="HealthInsurance">The insurer's name.</param>
/// <param name="ChildBenefitNumber">The child benefit number.</param>
/// <param name="Organization">The organization the person belongs to.</param>
public sealed record ParticipantDetails(
    DateOnly? DeathDate,
    string BirthPlace,
    string Nationality,
    MaritalStatus MaritalStatus,
    string HealthInsurance,
    string ChildBenefitNumber,
    string Organization);

/// <summary>
/// Presentation rules for the person form, kept apart from the components so they are
/// testable without rendering anything.
/// </summary>
public static class ParticipantFormRules
{
    /// <summary>The roles in display order (see <see cref="PersonRoles"/>).</summary>
    public static IReadOnlyList<ParticipantRole> RoleOrder => PersonRoles.DisplayOrder();

    /// <summary>
    /// What a change of role means for the surrounding fields.
    /// </summary>
    /// <param name="previous">The role before this change; leaving <see cref="ParticipantRole.Child"/>
    /// clears the minor flag.</param>
    /// <param name="next">The newly chosen role; <see cref="ParticipantRole.Child"/> always marks the
    /// person as a minor.</param>
    /// <param name="gender">The current gender of the person.</param>
    /// <param name="genderImplied">Whether that gender was implied by an earlier role rather than
    /// chosen by the user; only unspecified or implied values are overwritten.</param>
    /// <param name="isMinor">Whether the person is currently marked as a minor.</param>
    /// <param name="lineage">The current lineage of the person.</param>
    /// <remarks>
    /// The lineage is kept only when the new role supports it; otherwise it is reset to
    /// <see cref="FamilyLineage.Unspecified"/>.
    /// </remarks>
    public static ParticipantRoleEffect ApplyRole(ParticipantRole? previous, ParticipantRole next,
        PersonGender gender, bool genderImplied, bool isMinor, FamilyLineage lineage)
    {
        var impliedGender = PersonRoles.ImpliedGender(next);
        var newGender = gender;
        var newImplied = genderImplied;
        // Only an unspecified gender or one implied by the earlier role is replaced, so a gender
        // the user picked survives every role change.
        if (gender == PersonGender.Unspecified || genderImplied)
        {
            newGender = impliedGender;
            // The flag is set only when the new role really implies a gender. A role that implies
            // none resets an implied value to Unspecified and clears the flag, so a gender left
            // from the old role is not kept.
            newImplied = impliedGender != PersonGender.Unspecified;
        }

        // Child always marks the person as a minor, and leaving Child clears the flag. Any other
        // move keeps the current flag, so a minor marked by hand on another role stays marked. A
        // null previous role counts as "not Child", so a first pick keeps the incoming flag.
        var newMinor = next == ParticipantRole.Child || (previous != ParticipantRole.Child && isMinor);
        var showLineage = PersonRoles.SupportsLineage(next);
        // When the new role does not support lineage, the lineage is reset as well as hidden, so a
        // stale value is not passed back for a field the user can no longer see.
        return new ParticipantRoleEffect(newGender, newImplied, newMinor, showLineage,
            showLineage ? lineage : FamilyLineage.Unspecified);
    }

    /// <summary>Whether the person's own address capture should be offered at all.</summary>
    /// <param name="hasHousehold">Whether a household exists for this case.</param>
    /// <param name="useHouseholdAddress">Whether the user chose to record the household's address.</param>
    /// <remarks>
    /// Each person gets their own address unless they chose to share the household's.
    /// </remarks>
    public static bool ShowPersonAddress(bool hasHousehold, bool useHouseholdAddress) =>
        !hasHousehold || !useHouseholdAddress;

    /// <summary>Whether the new household's address applies to this person.</summary>
    /// <returns>True only with a household and the chosen <paramref name="useHouseholdAddress"/> flag.</returns>
    public static bool UsesHouseholdAddress(bool hasHousehold, bool useHouseholdAddress) =>
        hasHousehold && useHouseholdAddress;

    /// <summary>Whether the new-household form is entirely empty.</summary>
    /// <returns>True when every household field is blank after trimming.</returns>
    public static bool IsNewHouseholdEmpty(string name, string street, string houseNumber,
        string postalCode, string city, string additionalLine) =>
        string.IsNullOrWhiteSpace(name) && string.IsNullOrWhiteSpace(street) &&
        string.IsNullOrWhiteSpace(houseNumber) && string.IsNullOrWhiteSpace(postalCode) &&
        string.IsNullOrWhiteSpace(city) && string.IsNullOrWhiteSpace(additionalLine);

    /// <summary>A display label for a household typed on this very form, before it is saved.</summary>
    /// <returns>A name if given, otherwise street plus house number, otherwise postal code plus
    /// city, otherwise the additional line; null when nothing was typed.</returns>
    public static string? NewHouseholdLabel(string name, string street, string houseNumber,
        string postalCode, string city, string additionalLine)
    {
        // A name made only of whitespace counts as missing and falls through to the address-based
        // labels.
        if (!string.IsNullOrWhiteSpace(name))
        {
            return name.Trim();
        }

        // A house number alone still yields a label here: street blank and number "12" gives "12".
        var streetAndNumber = Join(street, houseNumber);
        if (streetAndNumber is not null)
        {
            return streetAndNumber;
        }

        var cityLine = Join(postalCode, city);
        // Postal code and city come before the additional line. Blank fields in either pair are
        // skipped, so "12345" with an empty city gives "12345".
        return cityLine ?? (string.IsNullOrWhiteSpace(additionalLine) ? null : additionalLine.Trim());
    }

    // Joins two field values with a single space, skipping blanks so nothing ends up with
    // a doubled space or a leading one; null only when both fields are empty.
    private static string? Join(string first, string second)
    {
        // Blank parts are dropped and the rest are trimmed, so (" Main St ", "") gives "Main St"
        // and ("Main St", "12") gives "Main St 12".
        var filled = new[] { first, second }.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()).ToList();
        return filled.Count == 0 ? null : string.Join(' ', filled);
    }

    /// <summary>True when both dates are known and the death date precedes the birth date.</summary>
    public static bool DeathBeforeBirth(DateOnly? birthDate, DateOnly? deathDate) =>
        birthDate is { } birth && deathDate is { } death && death < birth;

    /// <summary>Whether the organization field appears in the main step; true for network roles only.</summary>
    public static bool ShowOrganizationInMain(ParticipantRole role) => PersonRoles.IsNetworkRole(role);

    /// <summary>Counts the detail fields a person currently has filled in.</summary>
    /// <param name="details">What the person form collects.</param>
    /// <param name="includeOrganization">Whether the organization field is counted.</param>
    /// <returns>A count in the range zero through seven.</returns>
    public static int CountFilled(ParticipantDetails details, bool includeOrganization)
    {
        // A null record throws here instead of being counted as zero.
        ArgumentNullException.ThrowIfNull(details);

        var filled = 0;
        // The death date is counted whenever it is present, even if it falls before the birth
        // date.
        if (details.DeathDate is not null) { filled++; }
        if (!string.IsNullOrWhiteSpace(details.BirthPlace)) { filled++; }
        if (!string.IsNullOrWhiteSpace(details.Nationality)) { filled++; }
        if (details.MaritalStatus != MaritalStatus.Unknown) { filled++; }
        if (!string.IsNullOrWhiteSpace(details.HealthInsurance)) { filled++; }
        if (!string.IsNullOrWhiteSpace(details.ChildBenefitNumber)) { filled++; }
        // With the organization excluded the count tops out at six, and seven is reached only with
        // it included.
        if (includeOrganization && !string.IsNullOrWhiteSpace(details.Organization)) { filled++; }
        return filled;
    }

    /// <summary>Preferred ordering when presenting roles: child, parents, relatives, network, other.</summary>
    private static readonly ParticipantRole[] PreferredOrder =
    {
        ParticipantRole.Child,
        ParticipantRole.Mother,
        ParticipantRole.Father,
        ParticipantRole.Sibling,
        ParticipantRole.HalfSibling,
        ParticipantRole.StepParent,
        ParticipantRole.ParentPartner,
        ParticipantRole.Grandmother,
        ParticipantRole.Grandfather,
        ParticipantRole.Aunt,
        ParticipantRole.Uncle,
        ParticipantRole.Cousin,
        ParticipantRole.OtherRelative,
        ParticipantRole.FosterCarer,
        ParticipantRole.ReferencePerson,
        ParticipantRole.LegalGuardian,
        ParticipantRole.YouthWelfareOffice,
        ParticipantRole.ServiceProvider,
        ParticipantRole.School,
        ParticipantRole.Daycare,
        ParticipantRole.TherapeuticService,
        ParticipantRole.CounsellingCentre,
        ParticipantRole.OtherNetworkPartner,
        ParticipantRole.Other,
    };
}
