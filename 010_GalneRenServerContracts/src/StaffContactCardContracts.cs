namespace GalneRen.Server.Contracts;

/// <summary>
/// Persoenliche Kontaktkarte. Jeder Mitarbeiter darf die EIGENE Karte
/// teilen. Alle Felder sind optional. ExpectedRevision schuetzt gegen
/// stilles Ueberschreiben.
/// </summary>
public sealed record StaffContactCardWriteRequest
{
    /// <summary>
    /// Every text field is a nullable string, so a client can send only the parts of the card it
    /// has and leave the rest out.
    /// </summary>
    public string? JobTitle { get; init; }

    public string? OrganizationName { get; init; }

    public string? Department { get; init; }

    public string? OfficePhone { get; init; }

    public string? MobilePhone { get; init; }

    public string? Email { get; init; }

    public string? Website { get; init; }

    public string? Street { get; init; }

    public string? HouseNumber { get; init; }

    public string? PostalCode { get; init; }

    public string? City { get; init; }

    public string? AddressAdditionalLine { get; init; }

    public string? CountryCode { get; init; }

    /// <summary>
    /// The empty-array default means an omitted Availability property reads as an empty slot list
    /// instead of null.
    /// </summary>
    public IReadOnlyList<ContactAvailabilitySlotDto> Availability { get; init; }
        = Array.Empty<ContactAvailabilitySlotDto>();

    public string? AvailabilityNote { get; init; }

    public string? EmergencyContact { get; init; }

    public string? Note { get; init; }

    /// <summary>Teilen eingeschaltet (Standard: true).</summary>
    public bool ShareEnabled { get; init; } = true;

    /// <summary>Optimistische Sperre: die zuletzt gesehene Revision.</summary>
    public long? ExpectedRevision { get; init; }
}

/// <summary>Vertretungseintrag: abwesender Mitarbeiter, Vertretung und
/// Gueltigkeitszeitraum.</summary>
public sealed record StaffSubstitutionDto
{
    /// <summary>
    /// The required members make System.Text.Json reject a payload that omits any of them, so every
    /// substitution carries both users, both display names and both bounds.
    /// </summary>
    public required Guid Id { get; init; }
    public required Guid AbsentUserId { get; init; }
    public required string AbsentDisplayName { get; init; }
    public required Guid SubstituteUserId { get; init; }
    public required string SubstituteDisplayName { get; init; }
    /// <summary>
    /// Both bounds are required, so this contract cannot express an open-ended substitution.
    /// </summary>
    public required DateTimeOffset ValidFromUtc { get; init; }
    public required DateTimeOffset ValidUntilUtc { get; init; }
    public string? Note { get; init; }
    /// <summary>Directory (manuell) oder Case (aus einem Vorgang).</summary>
    public string Origin { get; init; } = "Directory";
    /// <summary>
    /// Origin defaults to Directory when absent. CaseId stays nullable whatever Origin holds.
    /// </summary>
    public Guid? CaseId { get; init; }
}
