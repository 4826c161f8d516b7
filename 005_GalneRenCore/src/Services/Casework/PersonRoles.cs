using GalneRen.Core.Domain;
using GalneRen.Core.Localization;

namespace GalneRen.Core.Services.Casework;

/// <summary>
/// Domain-level vocabulary for the typed participants of a case: which role a person acts in
/// ([ParticipantRole] replaces the flat <c>IsChild</c> flag) and which relative they
/// are on the maternal or paternal line ([FamilyLineage]).
/// </summary>
public static class PersonRoles
{
    // The classification buckets, written once so the predicates below cannot drift apart: which
    // roles are network partners rather than family, and which relation roles invite a lineage.
    private static readonly ParticipantRole[] NetworkRoles =
    [
        ParticipantRole.YouthWelfareOffice,
        ParticipantRole.School,
        ParticipantRole.Daycare,
        ParticipantRole.TherapeuticService,
        ParticipantRole.CounsellingCentre,
        ParticipantRole.OtherNetworkPartner,
        ParticipantRole.ServiceProvider
    ];

    /// <summary>
    /// HalfSibling and Cousin carry a lineage but imply no gender, so Label may show a line while
    /// ImpliedGender stays Unspecified.
    /// </summary>
    private static readonly ParticipantRole[] LineageRoles =
    [
        ParticipantRole.HalfSibling, ParticipantRole.Grandmother, ParticipantRole.Grandfather,
        ParticipantRole.Aunt, ParticipantRole.Uncle, ParticipantRole.Cousin
    ];

    /// <summary>
    /// Sibling, StepParent and ParentPartner count as relatives but take no lineage; StepParent and
    /// ParentPartner also count as caregivers, so a person can be both.
    /// </summary>
    private static readonly ParticipantRole[] RelativeRoles =
    [
        ParticipantRole.Sibling, ParticipantRole.HalfSibling, ParticipantRole.Grandmother,
        ParticipantRole.Grandfather, ParticipantRole.Aunt, ParticipantRole.Uncle,
        ParticipantRole.StepParent, ParticipantRole.ParentPartner, ParticipantRole.Cousin,
        ParticipantRole.OtherRelative
    ];

    /// <summary>
    /// The role a person is primarily taken for — the first entry of <see cref="Person.Roles"/>, or
    /// <see cref="Person.Role"/> for records without one (legacy rows that never persisted a list).
    /// </summary>
    public static ParticipantRole Primary(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        IReadOnlyList<ParticipantRole>? roles = person.Roles;
        // A non-null but empty list counts as absent, so such a record falls back to the single
        // Role rather than failing on index 0.
        return roles is { Count: > 0 } ? roles[0] : person.Role;
    }

    /// <summary>Whether the person carries the role either as primary role or in their role list.</summary>
    public static bool Has(Person person, ParticipantRole role) =>
        person.Role == role || (person.Roles?.Contains(role) ?? false);

    /// <summary>Whether the person is a child of the case — by role, or by the legacy <see cref="Person.IsChild"/> flag.</summary>
    public static bool IsChild(Person person) => person.IsChild || Has(person, ParticipantRole.Child);

    /// <summary>Whether the person is involved as a partner of the case's network rather than as family.</summary>
    public static bool IsNetwork(Person person) => !IsChild(person) && NetworkRoles.Contains(Primary(person));

    /// <summary>Whether the person carries any caregiver role (family side of the case).</summary>
    public static bool IsCaregiver(Person person) =>
        Has(person, ParticipantRole.Mother) || Has(person, ParticipantRole.Father)
        || Has(person, ParticipantRole.FosterCarer) || Has(person, ParticipantRole.LegalGuardian)
        || Has(person, ParticipantRole.ReferencePerson) || Has(person, ParticipantRole.StepParent)
        || Has(person, ParticipantRole.ParentPartner);

    /// <summary>Whether the role invites a lineage statement ("mother's mother" vs. "father's mother").</summary>
    public static bool SupportsLineage(ParticipantRole role) => LineageRoles.Contains(role);

    /// <summary>Whether the role describes a relative to the child (the family-system tab of the case map groups these).</summary>
    public static bool IsRelative(ParticipantRole role) => RelativeRoles.Contains(role);

    /// <summary>Whether the role is a partner of the case's network (authority, school, provider, …) rather than family.</summary>
    public static bool IsNetworkRole(ParticipantRole role) => NetworkRoles.Contains(role);

    /// <summary>
    /// The lineage a person effectively carries: for lineage-aware roles (grandparent/aunt/uncle/
    /// cousin/half sibling) the declared <see cref="Person.Lineage"/>, otherwise
    /// <see cref="FamilyLineage.Unspecified"/>. For every other role the lineage is always
    /// unspecified, whatever the record says — read-time normalisation: roles that never surface a
    /// lineage control carry none, even on records saved before that fix.
    /// </summary>
    public static FamilyLineage EffectiveLineage(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        // Lineage follows the primary role only: a person whose first role is Mother keeps
        // Unspecified even when a later role in the list is Grandmother and a lineage is stored.
        return SupportsLineage(Primary(person)) ? person.Lineage : FamilyLineage.Unspecified;
    }

    /// <summary>
    /// The gender a person effectively carries: the explicit <see cref="Person.Gender"/> when
    /// present, otherwise the one implied by a gender-bearing role.
    /// </summary>
    public static PersonGender EffectiveGender(Person person)
    {
        ArgumentNullException.ThrowIfNull(person);

        // An explicit gender always wins, even when it contradicts the role; the role only fills
        // in when no gender was recorded.
        return person.Gender != PersonGender.Unspecified
            ? person.Gender
            : ImpliedGender(Primary(person));
    }

    /// <summary>The gender implied by a role on its own.</summary>
    public static PersonGender ImpliedGender(ParticipantRole role) => role switch
    {
        ParticipantRole.Mother or ParticipantRole.Grandmother or ParticipantRole.Aunt => PersonGender.Female,
        ParticipantRole.Father or ParticipantRole.Grandfather or ParticipantRole.Uncle => PersonGender.Male,
        _ => PersonGender.Unspecified
    };

    /// <summary>The role's display label in the current culture.</summary>
    public static string Label(ParticipantRole role) => CoreStrings.Get("Role_" + role);

    /// <summary>
    /// Every role in display order — child, mother and father at the very top, "Other" at the
    /// very bottom, and all remaining roles in between sorted case-insensitively by their label in
    /// the current culture. The order depends on the current culture, so it is computed fresh on
    /// every call.
    /// </summary>
    public static IReadOnlyList<ParticipantRole> DisplayOrder() => DisplayOrder(Label);

    /// <summary>
    /// <see cref="DisplayOrder()"/> by an explicit label used to sort the roles between the fixed
    /// head and the trailing "Other".
    /// </summary>
    public static IReadOnlyList<ParticipantRole> DisplayOrder(Func<ParticipantRole, string> label)
    {
        ArgumentNullException.ThrowIfNull(label);

        ParticipantRole[] head = [ParticipantRole.Child, ParticipantRole.Mother, ParticipantRole.Father];
        // The head roles and Other are filtered out here so that each role appears exactly once in
        // the result; a role added to the enum lands in the sorted middle automatically.
        IOrderedEnumerable<ParticipantRole> rest = Enum.GetValues<ParticipantRole>()
            .Where(r => !head.Contains(r) && r != ParticipantRole.Other)
            .OrderBy(label, StringComparer.Create(System.Globalization.CultureInfo.CurrentCulture, ignoreCase: true));
        // Child, Mother and Father always lead in that fixed order and Other always comes last,
        // whatever their labels sort to; only the roles between them follow the label order.
        return [.. head, .. rest, ParticipantRole.Other];
    }

    /// <summary>
    /// Full relation label including lineage — "Grandmother (maternal line)" — for a person's
    /// effective lineage; non-lineage roles (and an unspecified lineage) keep their plain label.
    /// </summary>
    public static string Label(ParticipantRole role, FamilyLineage lineage)
    {
        // An unspecified lineage falls back to the plain label, so the format string is only used
        // when there is a real lineage to show.
        if (!SupportsLineage(role) || lineage == FamilyLineage.Unspecified)
        {
            return Label(role);
        }

        // The format receives the role label first and the lineage label second, so every
        // culture's format string must place those two arguments.
        return CoreStrings.Format("Role_WithLineageFormat", Label(role), LineageLabel(lineage));
    }

    /// <summary>The lineage's display label ("maternal line").</summary>
    public static string LineageLabel(FamilyLineage lineage) => CoreStrings.Get("Lineage_" + lineage);

    /// <summary>The lineage at a position of the lineage choice (declaration order); unspecified when out of range.</summary>
    public static FamilyLineage LineageFor(int index) =>
        Enum.IsDefined((FamilyLineage)index) ? (FamilyLineage)index : FamilyLineage.Unspecified;

    /// <summary>The gender's display label.</summary>
    public static string GenderLabel(PersonGender gender) => CoreStrings.Get("Gender_" + gender);

    /// <summary>The marital status' display label.</summary>
    public static string MaritalStatusLabel(MaritalStatus status) => CoreStrings.Get("MaritalStatus_" + status);

    /// <summary>
    /// Advisory age from an optional birth date, in whole years as of <paramref name="today"/>
    /// (the <paramref name="today"/> is injected rather than read from the clock, keeping the
    /// helper cheap to test). Null without a birth date — and never an exception: imports and
    /// hand-typed records legitimately lack one.
    /// A future birth date (data entry error) yields null instead of a negative age.
    /// </summary>
    public static int? AgeYears(Person person, DateOnly today)
    {
        // A birth date later than today yields null rather than a negative age; a birth date equal
        // to today yields 0.
        if (person.BirthDate is not { } birthDate || birthDate > today)
        {
            return null;
        }

        int years = today.Year - birthDate.Year;
        // Drops a year when this year's birthday is still ahead: born 2010-08-15, on 2024-08-14
        // the year difference is 14, but 2024-08-15 is later, so the age is 13. A 29 February
        // birth date becomes 28 February in a non-leap year, so that birthday counts from the
        // 28th.
        if (today < birthDate.AddYears(years))
        {
            years--;
        }

        return years;
    }
}
