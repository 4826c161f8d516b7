namespace GalneRen.Server.Contracts;

/// <summary>Reply to a push. The device uses it to migrate local <c>PendingSyncOperations</c> to <c>SyncAcknowledgements</c>, surface rejections in the conflict center, and learn the latest server revision for the next pull cycle.</summary>
public sealed record SyncPushResponse
{
    /// <summary>One <see cref="SyncOperationResultDto"/> per requested operation, in the same order. Idempotent retries return the same list with the same statuses and <c>LoggedAt</c> values.</summary>
    public IReadOnlyList<SyncOperationResultDto> Results { get; init; } = [];

    /// <summary>Most recent log sequence on the server for this deployment. Helps the device decide whether a subsequent pull is needed.</summary>
    public long ServerHeadSequence { get; init; }
}
