namespace GalneRen.Infrastructure.Persistence.Sync;

/// <summary>
/// Why the last transfer of a blob failed, in which direction, and the server's code if it gave one.
/// </summary>
public sealed record BlobTransferIssue(BlobTransferDirection Direction, BlobIssueKind Kind, string? Code);
