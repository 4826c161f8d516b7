namespace GalneRen.Server.Contracts;

/// <summary>Container for uploading a batch of local SyncOperations to the target server. The server processes the batch idempotently by OperationId.</summary>
public sealed record SyncPushRequest
{
    /// <summary>Stable identifier the device discovered during pairing. The server rejects requests whose value does not match the current deployment, blocking accidental cross-pushes after server migration.</summary>
    public required string ServerInstanceId { get; init; }

    /// <summary>Ordered list of operations to apply. Order within the batch is preserved when applied; atomic groups are supplied with the same <see cref="SyncOperationDto.AtomicGroupId"/> value.</summary>
    public IReadOnlyList<SyncOperationDto> Operations { get; init; } = [];
}
