using GalneRen.Core.Domain;
using GalneRen.Core.Support;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services;

/// <summary>Desktop adapter for the shared support-request policy contract.</summary>
public static class DesktopSupportPolicy
{
    /// <summary>Apply the server policy and return whether local settings changed.</summary>
    public static bool Apply(WorkspaceSettings settings, PolicyDto policy)
    {
        var allowed = SupportRequestPolicy.AllowedByServer(policy.AllowSupportRequests);
        // Writes only on a real change, so a true result tells the caller the settings need
        // saving.
        if (settings.ServerAllowsSupportRequests == allowed) return false;
        settings.ServerAllowsSupportRequests = allowed;
        return true;
    }
}
