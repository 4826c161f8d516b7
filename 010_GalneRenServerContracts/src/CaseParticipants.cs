/*
 * Init-only records that describe a case participant and the requests that share or transfer a
 * case to a user id.
 */
namespace GalneRen.Server.Contracts;

public sealed record CaseParticipantDto
{
    public required Guid UserId { get; init; }

    public required string DisplayName { get; init; }

    public bool ViaTeam { get; init; }

    public bool IsOwner { get; init; }

    public bool CaseIsPrivate { get; init; }
}

public sealed record ShareCaseRequest
{
    public required Guid UserId { get; init; }
}

public sealed record TransferCaseRequest
{
    public required Guid UserId { get; init; }

    /// <summary>
    /// Optional; false unless set.
    /// </summary>
    public bool KeepAccess { get; init; }
}
