/*
 * Immutable record for a rate agreement that always names its case, with optional legal basis,
 * validity dates, cost bearer and currency, plus an active flag.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationRateAgreement(
    Guid Id,
    Guid CaseId,
    string Name,
    string? LegalBasis,
    DateOnly? StartDate,
    DateOnly? EndDate,
    string? CostBearerName,
    string? Currency,
    bool IsActive,
    long Revision);
