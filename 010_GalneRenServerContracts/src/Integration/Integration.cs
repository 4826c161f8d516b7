/*
 * Declares immutable, value-compared records for integration data: users with their team Guids,
 * teams, catalog items, change entries and inbox statuses.
 */
namespace GalneRen.Server.Contracts.Integration;

public sealed record IntegrationUser(Guid Id, string DisplayName, string Email, bool Active, IReadOnlyList<Guid> TeamIds);

public sealed record IntegrationTeam(Guid Id, string Name, bool Active);

public sealed record IntegrationCatalogItem(Guid Id, string Code, string Name, string? Description, bool Active);

/// <summary>
/// EntityId and CaseId are both nullable, so a change entry can carry either, both or neither.
/// </summary>
public sealed record IntegrationChange(
    long Sequence,
    string Kind,
    string EntityType,
    Guid? EntityId,
    Guid? CaseId,
    DateTimeOffset OccurredAt);

/// <summary>
/// ReviewedAt, Reason, ExternalId and ResultEntityId may all be null, unlike CreatedAt.
/// </summary>
public sealed record IntegrationInboxStatus(
    Guid Id,
    string Kind,
    string State,
    Guid? CaseId,
    string? ExternalId,
    Guid? ResultEntityId,
    string? Reason,
    DateTimeOffset CreatedAt,
    DateTimeOffset? ReviewedAt);
