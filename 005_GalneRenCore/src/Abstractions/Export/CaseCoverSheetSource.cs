using GalneRen.Core.Domain;

namespace GalneRen.Core.Abstractions.Export;

// Input: alles, was das Falldeckblatt rendert —
// Fallzeile, Klientinnen, Haushalt mit Kontakten, Maßnahmen
// und das Ausdruckdatum.
public sealed record CaseCoverSheetSource(
    Case Case,
    IReadOnlyList<Person> Persons,
    IReadOnlyList<Household> Households,
    IReadOnlyDictionary<Guid, IReadOnlyList<PhoneContact>> Phones,
    IReadOnlyDictionary<Guid, IReadOnlyList<EmailContact>> Emails,
    IReadOnlyList<CaseMeasure> Measures,
    DateOnly Today,
    WorkspaceSettings? Settings = null);
