/*
 * Immutable record for one time entry with a required owner and date; Minutes is stored separately
 * from the optional Start and End, and the record never checks them against each other.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationTimeEntry(
    Guid Id,
    Guid? CaseId,
    Guid OwnerUserId,
    DateOnly Date,
    TimeOnly? Start,
    TimeOnly? End,
    int Minutes,
    string Kind,
    Guid? ActivityTypeId,
    string? ActivityDescription,
    string SignatureState,
    long Revision);
