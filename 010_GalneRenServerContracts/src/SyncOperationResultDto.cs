/*
 * Immutable record holding the result of one sync operation; OperationId and Outcome must be set
 * when it is created, and all other members stay null unless set.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalneRen.Server.Contracts;

public sealed record SyncOperationResultDto
{
    public required Guid OperationId { get; init; }
    public required SyncOperationOutcome Outcome { get; init; }
    public long? Revision { get; init; }
    public long? ServerChangeSequence { get; init; }
    public string? Code { get; init; }
    public string? Detail { get; init; }
    public string? ServerPayload { get; init; }
}
