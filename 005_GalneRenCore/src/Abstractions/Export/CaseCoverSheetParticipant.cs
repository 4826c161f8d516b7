using System.Text.Json.Serialization;

namespace GalneRen.Core.Abstractions.Export;

/// <summary>
/// One Tatbeteiligter row of the case cover sheet (the "Kind" comes from a module —
/// see <see cref="CaseCoverSheetSection"/>). Resolved address / phone projections.
/// </summary>
public sealed record CaseCoverSheetParticipant(
    string Kind,   // Aufgliederung Kind (from module datalist)
    string Name,   // Nachname Vorname
    string BirthDate, // yyyy-MM-dd or ""
    string Address, // single line
    string LandlinePrivate,
    string MobilePrivate,
    string LandlineWork,
    string MobileWork,
    string MailWork)
{
    /// <summary>Case-person id — drives inter-participant Verwandtschaftsverhältnis. Not serialized.</summary>
    [JsonIgnore]
    public Guid? PersonId { get; init; }
}
