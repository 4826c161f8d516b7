namespace GalneRen.Client.Core;

/// <summary>
/// Display names for the platform string values sent in licensing requests. Only user-visible
/// rendering goes through here; the raw values stay unchanged.
/// </summary>
public static class PlatformNames
{
    /// <summary>
    /// Friendly display name for a platform constant; unknown values pass through unchanged,
    /// empty ones become the shared "unknown" dash.
    /// </summary>
    public static string Friendly(string? platform) => (platform ?? "").ToLowerInvariant() switch
    {
        "ios" => "iOS",
        "android" => "Android",
        "windows" => "Windows",
        "macos" => "macOS",
        "" or "unknown" => "—",
        _ => platform!
    };
}
