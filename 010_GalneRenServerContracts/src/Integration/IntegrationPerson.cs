/*
 * Immutable record of a person's names, optional birth date, flags, integer roles and revision.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationPerson(
    Guid Id,
    string DisplayName,
    string GivenName,
    string FamilyName,
    DateOnly? BirthDate,
    bool IsChild,
    bool IsActive,
    IReadOnlyList<int> Roles,
    long Revision);
