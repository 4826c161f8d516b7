using System.Text.Json.Serialization;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// Represents a parent's information for the case cover sheet.
/// All string fields contain POPULATED text values only.
/// </summary>
/// <param name="Name">Salutation + firstname + lastname (for header)</param>
/// <param name="BirthDate">Geburtsdatum dd.MM.yyyy</param>
/// <param name="DeathDate">Sterbedatum dd.MM.yyyy</param>
/// <param name="Address">street + zip + city</param>
/// <param name="MaritalStatus">verheiratet/geschieden/ledig/verwitwet</param>
/// <param name="Nationality">Staatsangehörigkeit</param>
/// <param name="Landline">Festnetzrufnummer</param>
/// <param name="Mobile">Mobilfunkrufnummer</param>
/// <param name="HealthInsurance">Krankenversicherung</param>
public sealed record CaseCoverSheetParent(
    string Name,
    string BirthDate,
    string DeathDate,
    string Address,
    string MaritalStatus,
    string Nationality,
    string Landline,
    string Mobile,
    string HealthInsurance)
{
    /// <summary>
    /// One shared instance with every text field empty and PersonId null. Sharing it works because
    /// the record is immutable. Records compare by value, so any parent built with all-empty fields
    /// and no PersonId is equal to Empty.
    /// </summary>
    public static CaseCoverSheetParent Empty { get; } = new(
        string.Empty, string.Empty, string.Empty, string.Empty,
        string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);

    /// <summary>
    /// The Person.Id for cross-linking. Never rendered.
    /// Excluded from JSON serialization as it's internal metadata,
    /// not content that should be anonymized or sent to AI.
    /// </summary>
    [property: JsonIgnore] public Guid? PersonId { get; init; }
}
