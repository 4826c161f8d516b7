/*
 * Immutable records that carry one case: the case holds an optional approval with minutes, period
 * and date range, an optional caseworker, its areas and a revision number, and records compare by
 * value.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationApproval(
    int? Minutes,
    string? Period,
    DateOnly? From,
    DateOnly? To);

public sealed record IntegrationCaseworker(
    string? Name,
    string? Contact);

public sealed record IntegrationArea(
    Guid Id,
    string Name);

/// <summary>
/// Areas is declared non-nullable, while ExternalReferences and most other members may be null.
/// </summary>
public sealed record IntegrationCase(
    Guid Id,
    string? FileNumber,
    string? Alias,
    string? Status,
    string? HelpType,
    string? CustomHelpType,
    DateOnly? StartDate,
    DateOnly? EndDate,
    IntegrationApproval? Approval,
    string? ResponsibleAuthority,
    IntegrationCaseworker? Caseworker,
    IReadOnlyList<IntegrationArea> Areas,
    IReadOnlyDictionary<string, string>? ExternalReferences,
    long Revision,
    DateTimeOffset UpdatedAt);
