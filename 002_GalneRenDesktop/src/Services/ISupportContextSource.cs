using GalneRen.Core.Support;

namespace GalneRen.Desktop.Services;

/// <summary>What the support form needs from the running app (<see cref="DesktopSupportContextSource"/>).</summary>
public interface ISupportContextSource
{
    /// <summary>Whether support requests are allowed by the current policy.</summary>
    bool IsAllowed { get; }

    /// <summary>The signed-in account's e-mail, offered as reply address.</summary>
    string AccountEmail { get; }

    /// <summary>The UI language code.</summary>
    string Culture { get; }

    /// <summary>The technical context sent with a request.</summary>
    Task<SupportRequestContext> BuildAsync(CancellationToken ct = default);
}
