namespace GalneRen.Sync.Client;

/// <summary>
/// PolicyVersion defaults to 0 and ExpiresAt to null when the status carries no details.
/// </summary>
public sealed record OfflineGrantValidationResult(
    OfflineGrantStatus Status,
    DateTimeOffset? ExpiresAt = null,
    int PolicyVersion = 0)
{
    /// <summary>
    /// True when the grant status is <see cref="OfflineGrantStatus.Valid"/>.
    /// </summary>
    public bool IsValid => Status is OfflineGrantStatus.Valid;
}
