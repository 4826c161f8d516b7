namespace GalneRen.Core.Services.CaseImport;

/// <summary>
/// Every person field the label vocabulary can produce, independent of which model owns the row.
/// </summary>
internal enum ImportField
{
    // Person
    Name,
    /// <summary>
    /// Fields are grouped by target model; values follow declaration order, so inserting a field
    /// shifts every later value.
    /// </summary>
    GivenName,
    FamilyName,
    BirthDate,
    BirthPlace,
    DeathDate,
    Gender,

    // Addresses
    Address,

    // Phone
    PhoneMobile,
    PhoneLandline,
    PhoneWorkLandline,
    PhoneWorkMobile,

    // Email
    EmailPrivate,
    EmailWork,

    // ParticipantProfile
    Nationality,
    MaritalStatus,
    HealthInsurance,
    ChildBenefitNumber,
    Organization,
    Role,
    Lineage,
    Note,

    // Case
    CurrentTask,
    HelpType,
    LegalBasis,
    StartDate,
    FileNumber,
    Caseworker,
    Authority,
    DocumentDate,
    Alias,
}
