/*
 * Init-only records for case delegations: one returns a stored delegation, the other carries a
 * creation request. Required members must be set in every object initializer.
 */
namespace GalneRen.Server.Contracts;

public sealed record CaseDelegationDto
{
    public required Guid Id { get; init; }

    public required Guid CaseId { get; init; }

    public required Guid UserId { get; init; }

    public required string UserDisplayName { get; init; }

    public required DateTimeOffset ValidFromUtc { get; init; }

    public required DateTimeOffset ValidUntilUtc { get; init; }

    public required string State { get; init; }

    /// <summary>
    /// This member is not required, so an initializer that omits it leaves the type's default
    /// value.
    /// </summary>
    public Guid CreatedByUserId { get; init; }

    public DateTimeOffset CreatedAt { get; init; }
}

public sealed record CreateCaseDelegationRequest
{
    public required Guid UserId { get; init; }

    public Guid? AbsentUserId { get; init; }

    public required DateTimeOffset ValidFromUtc { get; init; }

    public required DateTimeOffset ValidUntilUtc { get; init; }
}
