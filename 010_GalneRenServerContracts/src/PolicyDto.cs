namespace GalneRen.Server.Contracts;

/// <summary>
/// The organization's policy as the server hands it to a signed-in client.
/// </summary>
public sealed record PolicyDto
{
    /// <summary>Version of the policy; a change raises it.</summary>
    public int PolicyVersion { get; init; }

    /// <summary>True when every user must sign in with a second factor.</summary>
    public bool MfaRequired { get; init; }

    /// <summary>True when the client must keep its local app lock switched on.</summary>
    public bool AppLockRequired { get; init; }

    /// <summary>How often a client syncs, in seconds.</summary>
    public int SyncIntervalSeconds { get; init; }

    /// <summary>
    /// Whether users may send support requests; null when the server does not say, which the
    /// client reads as allowed.
    /// </summary>
    public bool? AllowSupportRequests { get; init; }
}
