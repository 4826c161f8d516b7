/*
 * Immutable positional record with value equality that carries an activity report's identity, its
 * optional case, owner, period and closing time, and a revision number.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationActivityReport(
    Guid Id,
    Guid? CaseId,
    Guid? OwnerUserId,
    DateOnly? PeriodStart,
    DateOnly? PeriodEnd,
    string? Number,
    DateTimeOffset? ClosedAt,
    long Revision);
