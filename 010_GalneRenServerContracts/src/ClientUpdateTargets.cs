namespace GalneRen.Server.Contracts;

/// <summary>
/// Client-update targets. The <c>client-updates.json</c> guide maps each
/// platform to its latest compatible build; target keys map onto exactly one
/// guide platform.
/// </summary>
public static class ClientUpdateTargets
{
    /// <summary>API path serving <see cref="ClientUpdateInfo"/>.</summary>
    public const string Path = "/api/v1/client-updates";

    public const string Windows = "windows";
    public const string WindowsArm64 = "windows_arm64";
    public const string MacIntel = "macos_intel";
    public const string MacAppleSilicon = "macos_apple";
    public const string LinuxDeb = "linux_deb";
    public const string LinuxDebArm64 = "linux_deb_arm64";
    public const string LinuxRpm = "linux_rpm";
    public const string LinuxRpmArm64 = "linux_rpm_arm64";

    // Guide platform keys (client-updates.json).
    public const string WindowsPlatform = "windows";
    public const string MacPlatform = "macos";
    public const string LinuxPlatform = "linux";

    /// <summary>
    /// Several targets share one guide platform, e.g. all four Linux keys read the single "linux"
    /// entry.
    /// </summary>
    private static readonly Dictionary<string, string> PlatformByTarget =
        new(StringComparer.Ordinal)
        {
            [Windows] = WindowsPlatform,
            [WindowsArm64] = WindowsPlatform,
            [MacIntel] = MacPlatform,
            [MacAppleSilicon] = MacPlatform,
            [LinuxDeb] = LinuxPlatform,
            [LinuxDebArm64] = LinuxPlatform,
            [LinuxRpm] = LinuxPlatform,
            [LinuxRpmArm64] = LinuxPlatform,
        };

    /// <summary>All known target keys.</summary>
    public static IReadOnlyCollection<string> All { get; } = PlatformByTarget.Keys;

    /// <summary>Guide platform for a target key, or null when unknown.</summary>
    public static string? PlatformOf(string target) =>
        target is not null && PlatformByTarget.TryGetValue(target, out var platform)
            ? platform
            : null;

    /// <summary>
    /// Evaluate a target. Available only when the guide knows the target's
    /// platform with a positive build and a version, and the target has a usable
    /// absolute URL (HTTPS unless <paramref name="requireHttps"/> is false);
    /// otherwise <see cref="ClientUpdateInfo.None"/>.
    /// </summary>
    public static ClientUpdateInfo Evaluate(
        IReadOnlyDictionary<string, ClientUpdateFeedEntry> latestCompatible,
        IReadOnlyDictionary<string, string> downloadUrls,
        string target,
        bool requireHttps = true)
    {
        // An unknown or null target yields None before either dictionary is read, so a missing map
        // never throws here.
        var platform = PlatformOf(target);
        if (platform is null || latestCompatible is null || downloadUrls is null)
            return ClientUpdateInfo.None;
        // A build of zero or less, or a blank version, is treated as an empty channel rather than
        // an error.
        if (!latestCompatible.TryGetValue(platform, out var entry) ||
            entry is null ||
            entry.Build <= 0 ||
            string.IsNullOrWhiteSpace(entry.Version))
            return ClientUpdateInfo.None;
        // URLs are looked up by the full target key, not the platform, so each architecture and
        // package format needs its own link.
        if (!downloadUrls.TryGetValue(target, out var rawUrl) ||
            string.IsNullOrWhiteSpace(rawUrl))
            return ClientUpdateInfo.None;
        // Relative or malformed links are rejected; with requireHttps on, an http link counts as
        // no update at all.
        if (!Uri.TryCreate(rawUrl, UriKind.Absolute, out var uri) ||
            (requireHttps && uri.Scheme != Uri.UriSchemeHttps))
            return ClientUpdateInfo.None;
        return new ClientUpdateInfo
        {
            Available = true,
            Version = entry.Version,
            Build = entry.Build,
            DownloadUrl = uri.AbsoluteUri,
        };
    }
}
