/*
 * Shapes the client pull exchange: a request names the server instance and a sequence position,
 * and the response returns change items with the next sequence and a flag for further batches.
 */
using System.Text.Json.Serialization;

namespace GalneRen.Server.Contracts;

/// <summary>
/// Pull-Request der Clients. ServerInstanceId ist die vom Server vergebene
/// Instanz-ID (aus dem letzten Pull).
/// </summary>
public sealed record SyncPullRequest
{
    public required string ServerInstanceId { get; init; }
    public long SinceSequence { get; init; }
    /// <summary>
    /// Stays 500 when the sender does not set it.
    /// </summary>
    public int MaxBatch { get; init; } = 500;
    public bool FullResync { get; init; }
}

public sealed record SyncPullResponse
{
    /// <summary>
    /// Defaults to an empty array, so an unset list reads as empty rather than null.
    /// </summary>
    public IReadOnlyList<SyncChangeItem> Items { get; init; } = Array.Empty<SyncChangeItem>();
    public long NextSequence { get; init; }
    public bool HasMore { get; init; }
    public int? PolicyVersion { get; init; }
}

public sealed record SyncChangeItem
{
    /// <summary>
    /// Only Kind and the sequence must be set; every other field is optional and may be absent.
    /// </summary>
    public required SyncChangeKind Kind { get; init; }
    public required long ServerChangeSequence { get; init; }
    public Guid? EntityId { get; init; }
    public string? EntityType { get; init; }
    public Guid? CaseId { get; init; }
    public Guid? OwnerId { get; init; }
    public long? Revision { get; init; }
    public VisibilityScope? Visibility { get; init; }
    public string? Payload { get; init; }
    public DateTimeOffset? ServerModifiedAt { get; init; }
    /// <summary>Nur bei Kind=ScopeRevoked gesetzt — wird in die SQLCipher-SyncLog übernommen.</summary>
    public string? RevocationReason { get; init; }
    public Guid? ActorUserId { get; init; }
}
