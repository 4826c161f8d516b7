/*
 * Turns domain enum values into display labels for the current language by looking up keys built
 * from a prefix and the enum's integer value, such as Status_2. Array properties are rebuilt on
 * every read, so each access reflects Localizer.Instance.LanguageIndex at that moment, and array
 * position i holds the label for enum value i. Single-value methods use the same keys, while a few
 * labels come from PersonRoles or CoreStrings instead.
 */
using System.Linq;
using GalneRen.Core.Domain;
using GalneRen.Core.Localization;
using GalneRen.Core.Services.Casework;
using GalneRen.Desktop.Localization;

namespace GalneRen.Desktop.ViewModels;

/// <summary>
/// Uebersetzbare Beschriftungen fuer Domaenen-Enums, reaktiv an die aktuelle Sprache gebunden.
/// Die Index-Reihenfolge entspricht jeweils den Enum-Zahlenwerten.
/// </summary>
public static class DomainLabels
{
    private static int Lang => Localizer.Instance.LanguageIndex;

    public static string[] HelpTypes => Build<HelpType>("Help_");
    /// <summary>
    /// These fixed counts are not derived from the enums, so each must equal the number of values
    /// its enum defines for the indices to line up.
    /// </summary>
    public static string[] Statuses => Build("Status_", 4);
    public static string[] AppointmentKinds => Build("Appt_", 13);
    public static string[] WorkTimeKinds => Build("Work_", 5);
    public static string[] Priorities => Build("Prio_", 3);
    public static string[] Roles => Build<ParticipantRole>("Role_");
    public static string[] PhoneLabels => Build<PhoneLabel>("PhoneLabel_");

    public static string[] EmailLabels => Build("EmailLabel_", 3);
    public static string[] MeasureStatuses => Build("MeasureStatus_", 5);

    public static string Help(HelpType v) => Strings.Get("Help_" + (int)v, Lang);
    public static string Status(CaseStatus v) => Strings.Get("Status_" + (int)v, Lang);
    public static string Kind(AppointmentKind v) => Strings.Get("Appt_" + (int)v, Lang);
    public static string Kind(WorkTimeKind v) => Strings.Get("Work_" + (int)v, Lang);
    public static string Priority(TaskPriority v) => Strings.Get("Prio_" + (int)v, Lang);
    public static string Role(ParticipantRole v) => Strings.Get("Role_" + (int)v, Lang);

    /// <summary>
    /// Rollenanzeige inklusive Abstammungsrichtung an Elternteilen (SGB VIII), z. B.
    /// "Mutter (ehelich)".
    /// </summary>
    public static string Role(ParticipantRole v, FamilyLineage lineage)
    {
        var baseLabel = Role(v);
        // Lineage is appended only when the role supports it and a lineage is given; otherwise the
        // plain role label is returned.
        return !PersonRoles.SupportsLineage(v) || lineage == FamilyLineage.Unspecified
            ? baseLabel
            : CoreStrings.Format("Role_WithLineageFormat", baseLabel, PersonRoles.LineageLabel(lineage));
    }

    /// <summary>
    /// Produces one label per defined value, in the order Enum.GetValues yields them.
    /// </summary>
    public static string[] Genders => System.Enum.GetValues<PersonGender>()
        .Select(PersonRoles.GenderLabel).ToArray();
    public static string[] Lineages => System.Enum.GetValues<FamilyLineage>()
        .Select(PersonRoles.LineageLabel).ToArray();
    public static string[] MaritalStatuses => System.Enum.GetValues<MaritalStatus>()
        .Select(PersonRoles.MaritalStatusLabel).ToArray();

    public static string PhoneLabelText(PhoneLabel v) => Strings.Get("PhoneLabel_" + (int)v, Lang);
    public static string EmailLabelText(EmailLabel v) => Strings.Get("EmailLabel_" + (int)v, Lang);
    public static string MeasureStatus(MeasureStatus v) => Strings.Get("MeasureStatus_" + (int)v, Lang);

    public static string[] BillingUnits => Build("BillingUnit_", 6);
    public static string[] RoundingRules => Build("RoundingRule_", 4);

    public static string Activity(ActivityType a)
    {
        var key = "Activity_" + a.TechnicalCode;
        var localized = Strings.Get(key, Lang);
        // A lookup that returns the key unchanged is treated as a missing translation, and the
        // activity's own DisplayName is used instead.
        return localized == key ? a.DisplayName : localized;
    }

    public static string BillingStatusLabel(BillingStatus v) => Strings.Get("BillingStatus_" + (int)v, Lang);
    public static string BillingUnitLabel(BillingUnit v) => Strings.Get("BillingUnit_" + (int)v, Lang);
    public static string RoundingRuleLabel(RoundingRuleKind v) => Strings.Get("RoundingRule_" + (int)v, Lang);

    private static string[] Build<TEnum>(string prefix) where TEnum : struct, System.Enum
    {
        // Sizes the array by the largest value plus one rather than by the value count, so gaps
        // still get slots. For example, values 0, 1 and 3 yield four entries, with index 2
        // included. An enum with no values gives an empty array.
        var indices = System.Enum.GetValues<TEnum>().Select(v => System.Convert.ToInt32(v)).OrderBy(v => v).ToArray();
        var count = indices.Length == 0 ? 0 : indices[^1] + 1;
        var result = new string[count];
        for (var i = 0; i < count; i++)
            result[i] = Strings.Get(prefix + i, Lang);
        return result;
    }

    private static string[] Build(string prefix, int count)
    {
        var result = new string[count];
        for (var i = 0; i < count; i++)
            result[i] = Strings.Get(prefix + i, Lang);
        return result;
    }
}

public sealed record CaseOption(System.Guid Id, string Name);
