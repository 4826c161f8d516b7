namespace GalneRen.Server.Contracts;

/// <summary>Wire shape of a device-originated SyncOperation. It mirrors the local <c>PendingSyncOperation</c> but carries enough envelope metadata for the server to resolve conflicts deterministically and for the device to mark its local row as acknowledged.</summary>
public sealed record SyncOperationDto
{
    /// <summary>Idempotency key generated on the device. Matches <c>PendingSyncOperation.OperationId</c>.</summary>
    public required Guid OperationId { get; init; }

    /// <summary>Identifier of the entity the operation targets.</summary>
    public required Guid EntityId { get; init; }

    /// <summary>Entity type passed through to the server's registry. Must match a registered <c>SyncEntityId</c> value.</summary>
    public required string EntityType { get; init; }

    /// <summary>Insert, update, or delete.</summary>
    public required SyncOperationType OperationType { get; init; }

    /// <summary>Baseline revision the device edited against. Used by the conflict resolver to decide whether the local change wins, loses, or branches into a conflict case. May be null for inserts.</summary>
    public long? BaseRevision { get; init; }

    /// <summary>When set, operations sharing this value form one group that the server handles as all-or-nothing.</summary>
    public Guid? AtomicGroupId { get; init; }

    /// <summary>Identifier of the parent issue's case. Set on operations that move an issue between child and case folders.</summary>
    public Guid? CaseId { get; init; }

    /// <summary>Visibility used by the server for routing (case versus child scope).</summary>
    public VisibilityScope? Visibility { get; init; }

    /// <summary>Opaque JSON body of the operation. The <c>EntityType</c> drives the server-side parser, mirroring the client's typed <c>SyncPayloadJson</c> factory methods.</summary>
    public string? Payload { get; init; }

    /// <summary>Client timestamp recorded when the local operation was queued. Used as a tiebreaker for last-write-wins (clock-skew protection bounds it server-side).</summary>
    public DateTimeOffset ClientModifiedAt { get; init; }

    /// <summary>Marks the operation as a full delete-then-insert rewrite of the entity's current state. Used by the post-pair resync after a server switch; the server applies the same delete-then-insert rewrite.</summary>
    public bool Recreate { get; init; }
}
