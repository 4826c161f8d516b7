/*
 * Defines an immutable record holding one staff member's contact card: a required identity and
 * display name, optional contact and address fields, a list of availability slots, sharing flags,
 * a revision number and an update timestamp.
 */
namespace GalneRen.Server.Contracts;

/// <summary>
/// Server-owned staff contact card read model.
/// </summary>
public sealed record StaffContactCardDto {
    public required Guid UserId { get; init; }
    public required string DisplayName { get; init; }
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
    /// Defaults to an empty array, so an initializer that omits the list yields no slots rather
    /// than null.
    /// </summary>
    public IReadOnlyList<ContactAvailabilitySlotDto> Availability { get; init; } = Array.Empty<ContactAvailabilitySlotDto>();
    public string? AvailabilityNote { get; init; }
    public string? EmergencyContact { get; init; }
    public string? Note { get; init; }
    /// <summary>
    /// Defaults to true when an initializer leaves it unset; SelfServiceEnabled does the same,
    /// while IsOwn defaults to false.
    /// </summary>
    public bool ShareEnabled { get; init; } = true;
    public bool IsOwn { get; init; }
    public bool SelfServiceEnabled { get; init; } = true;
    public long Revision { get; init; }
    public DateTimeOffset UpdatedAt { get; init; }
}
