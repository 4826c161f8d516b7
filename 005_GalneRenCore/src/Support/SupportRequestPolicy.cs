using GalneRen.Core.Domain;

namespace GalneRen.Core.Support;

public static class SupportRequestPolicy
{
    /// <summary>
    /// Support requests default to allowed when a server put nothing in the
    /// system-information document, and are denied only by an explicit
    /// opt-out - the server policy owns this flag, not the client.
    /// </summary>
    public static bool AllowedByServer(bool? serverValue) => serverValue ?? true;

    /// <summary>
    /// With no server URL configured, requests are always available; otherwise the server flag
    /// decides.
    /// </summary>
    public static bool IsAvailable(WorkspaceSettings settings) =>
        string.IsNullOrWhiteSpace(settings.ServerBaseUrl)
        || settings.ServerAllowsSupportRequests;
}
