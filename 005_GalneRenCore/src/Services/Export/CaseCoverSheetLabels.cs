/*
 * Supplies the resource keys and localized text for a case cover sheet. Each constant is a key
 * into the assembly's CoreStrings resources, and Get turns a key into text for a culture. The
 * read-only lists fix which keys appear, and in what order, in each section's rows or table
 * columns, so a renderer can walk a list and call Get on each entry.
 */
using System.Globalization;
using System.Resources;

namespace GalneRen.Core.Services.Export;

/// <summary>
/// Lookup for the localized strings the case cover sheet renders with.
/// </summary>
public static class CaseCoverSheetLabels
{
    // The keys, by name.
    public const string Title = "CS_Title";
    public const string YouthOffice = "CS_YouthOffice";
    public const string Date = "CS_Date";
    public const string FileNumber = "CS_FileNumber";

    /// <summary>
    /// These keys and the four header keys above appear in none of the lists below, so they reach
    /// the page only through direct calls to Get.
    /// </summary>
    public const string YoungPerson = "CS_YoungPerson";
    public const string Parents = "CS_Parents";
    public const string Mother = "CS_Mother";
    public const string Father = "CS_Father";
    public const string SiblingsOutside = "CS_SiblingsOutside";
    public const string OthersInHousehold = "CS_OthersInHousehold";
    public const string OthersOutside = "CS_OthersOutside";

    /// <summary>
    /// Field keys shared across the lists: Name appears in all five lists and BirthDate in four.
    /// </summary>
    public const string Name = "CS_Name";
    public const string BirthDate = "CS_BirthDate";
    public const string BirthPlace = "CS_BirthPlace";
    public const string Gender = "CS_Gender";
    public const string Address = "CS_Address";
    public const string MobileNumber = "CS_MobileNumber";
    public const string Nationality = "CS_Nationality";
    public const string HealthInsurance = "CS_HealthInsurance";
    public const string ChildBenefitNumber = "CS_ChildBenefitNumber";
    public const string CurrentTask = "CS_CurrentTask";
    public const string DeathDate = "CS_DeathDate";
    public const string MaritalStatus = "CS_MaritalStatus";
    public const string Landline = "CS_Landline";
    public const string Mobile = "CS_Mobile";
    public const string ParticipantKind = "CS_ParticipantKind";
    public const string PostalAddress = "CS_PostalAddress";
    public const string LandlinePrivate = "CS_LandlinePrivate";
    public const string MobilePrivate = "CS_MobilePrivate";
    public const string LandlineWork = "CS_LandlineWork";
    public const string MobileWork = "CS_MobileWork";
    public const string MailWork = "CS_MailWork";

    /// <summary>The localized text for <paramref name="key"/>.</summary>
    public static string Get(string key, CultureInfo? culture = null) =>
        Manager.GetString(key, culture ?? CultureInfo.CurrentUICulture) ?? key;

    /// <summary>
    /// GetString returns null for a key the resources lack, so Get falls back to the key itself and
    /// an absent entry shows as its raw CS_ text; a null culture means the current UI culture.
    /// </summary>
    private static readonly ResourceManager Manager =
        new("GalneRen.Core.Resources.CoreStrings", typeof(CaseCoverSheetLabels).Assembly);

    /// <summary>The young person's guide lines, in page order.</summary>
    public static IReadOnlyList<string> YoungPersonRows { get; } =
    [
        Name, BirthDate, BirthPlace, Gender, Address, MobileNumber,
        Nationality, HealthInsurance, ChildBenefitNumber, CurrentTask,
    ];

    /// <summary>Mother and father share one row layout.</summary>
    public static IReadOnlyList<string> ParentRows { get; } =
    [
        Name, BirthDate, DeathDate, Address, MaritalStatus,
        Nationality, Landline, Mobile, HealthInsurance,
    ];

    /// <summary>Sisters and brothers not living in the household.</summary>
    public static IReadOnlyList<string> SiblingColumns { get; } =
    [ ParticipantKind, Name, BirthDate, PostalAddress ];

    /// <summary>
    /// The in-household table lists mobile numbers but no postal address, unlike the other two
    /// tables.
    /// </summary>
    public static IReadOnlyList<string> InHouseholdColumns { get; } =
    [ ParticipantKind, Name, BirthDate, MobilePrivate, MobileWork ];

    /// <summary>
    /// The widest table, with eight columns, and the only one with landline and work mail keys.
    /// </summary>
    public static IReadOnlyList<string> OutsideColumns { get; } =
    [
        ParticipantKind, Name, PostalAddress, LandlinePrivate,
        MobilePrivate, LandlineWork, MobileWork, MailWork,
    ];
}
