namespace GalneRen.Server.Contracts;

/// <summary>
/// Whether a compatible build is available for the client's target, and where
/// to fetch it.
/// </summary>
public sealed record ClientUpdateInfo
{
    /// <summary>No compatible build is waiting (or the channel is empty).</summary>
    public static ClientUpdateInfo None { get; } = new();

    /// <summary>
    /// True only when Version, Build and DownloadUrl are all set; None leaves all three null.
    /// </summary>
    public bool Available { get; init; }
    public string? Version { get; init; }
    public int? Build { get; init; }
    public string? DownloadUrl { get; init; }
}
