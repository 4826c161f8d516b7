using System.Text.Json.Serialization;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Represents a young person's information for the case cover sheet.
/// All string fields contain POPULATED text values only.
/// </summary>
/// <param name="Name">Salutation + firstname + lastname (for header)</param>
/// <param name="BirthDate">dd.MM.yyyy</param>
/// <param name="BirthPlace">City of birth</param>
/// <param name="Gender">weiblich/männlich/divers (checkbox state determined by Renderer)</param>
/// <param name="Address">street + zip + city</param>
/// <param name="MobileNumber">if given</param>
/// <param name="Nationality">Staatsangehörigkeit</param>
/// <param name="HealthInsurance">Krankenversicherung</param>
/// <param name="ChildBenefitNumber">Kindergeldnummer</param>
/// <param name="CurrentTask">Derzeitige Beschulung</param>
public sealed record CaseCoverSheetYoungPerson(
    string Name,
    string BirthDate,
    string BirthPlace,
    string Gender,
    string Address,
    string MobileNumber,
    string Nationality,
    string HealthInsurance,
    string ChildBenefitNumber,
    string CurrentTask)
{
    /// <summary>
    /// The Person.Id for cross-linking. Never rendered.
    /// Excluded from JSON serialization as it's internal metadata,
    /// not content that should be anonymized or sent to AI.
    /// </summary>
    [property: JsonIgnore] public Guid? PersonId { get; init; }
}
