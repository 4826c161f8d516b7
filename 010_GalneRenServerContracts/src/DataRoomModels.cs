namespace GalneRen.Server.Contracts;

/// <summary>
/// Public metadata for a Data Room source. No prefix or path scope is exposed;
/// callers address sources by id only.
/// </summary>
public sealed record DataRoomSourceDto
{
    /// <summary>
    /// Clients address a source by this id alone.
    /// </summary>
    public required Guid Id { get; init; }
    public required string Name { get; init; }
    public bool AllowOffline { get; init; }
}

/// <summary>
/// A source child entry. Path is source-relative, '/'-separated, normalized.
/// </summary>
public sealed record DataRoomEntryDto
{
    public required string Name { get; init; }
    /// <summary>
    /// Relative to the source root with '/' separators, never an absolute server path.
    /// </summary>
    public required string Path { get; init; }
    public bool IsFolder { get; init; }
    /// <summary>
    /// Null when unknown, and for folders.
    /// </summary>
    public long? Size { get; init; }
    public DateTimeOffset? ModifiedAt { get; init; }
    public string? ContentType { get; init; }
}
