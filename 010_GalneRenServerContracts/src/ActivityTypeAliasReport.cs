/*
 * Records that pair a local Guid with a server Guid, gathered into a single report list.
 */
namespace GalneRen.Server.Contracts;

public sealed record ActivityTypeAliasEntry
{
    public required Guid LocalId { get; init; }
    public required Guid ServerId { get; init; }
}

public sealed record ActivityTypeAliasReport
{
    /// <summary>
    /// Starts as an empty list, so a report built without aliases is not null.
    /// </summary>
    public List<ActivityTypeAliasEntry> Aliases { get; init; } = new();
}
