/*
 * Holds the updater's settings as an immutable record with built-in defaults, and layers optional
 * environment-variable overrides on top through non-destructive `with` copies. CreateDefault
 * starts from the defaults and passes Environment.GetEnvironmentVariable as the lookup.
 * ApplyDebugOverrides takes that lookup as a delegate, so other callers can supply their own
 * values. Each override applies only when its variable is present and parses, so a malformed value
 * leaves the default in place.
 */
namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// Explicitly configured updater inputs.
/// </summary>
public sealed record DesktopUpdateOptions
{
    public const string DefaultFeedEndpoint = "https://api.updates.example/GetFocusFamilyVersions";

    public Uri FeedEndpoint { get; init; } = new(DefaultFeedEndpoint);
    public IReadOnlyCollection<string> AllowedDownloadHosts { get; init; } = ["static.updates.example"];
    public IReadOnlyList<string> TrustedPublicKeyPems { get; init; } = UpdateSigningKeys.Production;
    public bool AllowLoopbackHttp { get; init; }

    public TimeSpan CheckInterval { get; init; } = TimeSpan.FromHours(12);
    public TimeSpan RetryInterval { get; init; } = TimeSpan.FromHours(1);
    public TimeSpan StartupDelay { get; init; } = TimeSpan.FromSeconds(20);
    public TimeSpan RequestTimeout { get; init; } = TimeSpan.FromSeconds(20);
    public TimeSpan DownloadHeadersTimeout { get; init; } = TimeSpan.FromSeconds(30);
    public TimeSpan DownloadStallTimeout { get; init; } = TimeSpan.FromSeconds(60);
    /// <summary>
    /// The L suffix keeps the arithmetic in long, giving 1,073,741,824 bytes (1 GiB).
    /// </summary>
    public long MaxInstallerBytes { get; init; } = 1024L * 1024 * 1024;

    public string CurrentVersion { get; init; } = AppVersionInfo.VersionName;
    /// <summary>
    /// Falls back to build 0 when the version code is not an integer.
    /// </summary>
    public int CurrentBuild { get; init; } = int.TryParse(AppVersionInfo.VersionCode, out var build)
        ? build
        : 0;

    public static DesktopUpdateOptions CreateDefault() => ApplyDebugOverrides(new(), Environment.GetEnvironmentVariable);

    /// <summary>
    /// Applies diagnostic overrides read from environment variables to an existing options object.
    /// `CurrentVersion` and `MaxInstallerBytes` are never overridden here.
    /// </summary>
    internal static DesktopUpdateOptions ApplyDebugOverrides(DesktopUpdateOptions options, Func<string, string?> env)
    {
        var endpoint = env("FF_UPDATE_FEED_ENDPOINT");
        // A valid absolute endpoint also turns on AllowLoopbackHttp; a relative or unparsable
        // value is ignored and changes neither setting.
        if (!string.IsNullOrWhiteSpace(endpoint) && Uri.TryCreate(endpoint, UriKind.Absolute, out var uri))
            options = options with { FeedEndpoint = uri, AllowLoopbackHttp = true };

        var hosts = env("FF_UPDATE_ALLOWED_HOSTS");
        if (!string.IsNullOrWhiteSpace(hosts))
            options = options with
            {
                AllowedDownloadHosts = hosts.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries),
            };

        var keyFile = env("FF_UPDATE_PUBLIC_KEY_FILE");
        if (!string.IsNullOrWhiteSpace(keyFile) && File.Exists(keyFile))
        {
            var keys = options.TrustedPublicKeyPems;
            // The file's text is appended, so the existing keys stay trusted alongside it; a path
            // that does not exist is skipped.
            options = options with { TrustedPublicKeyPems = [.. keys, File.ReadAllText(keyFile)] };
        }

        var delay = env("FF_UPDATE_STARTUP_DELAY_SECONDS");
        // Zero is accepted and removes the startup wait; negative or non-numeric values are
        // ignored.
        if (int.TryParse(delay, out var seconds) && seconds >= 0)
            options = options with { StartupDelay = TimeSpan.FromSeconds(seconds) };

        var build = env("FF_UPDATE_CURRENT_BUILD");
        // Only a strictly positive build replaces the default.
        if (int.TryParse(build, out var currentBuild) && currentBuild > 0)
            options = options with { CurrentBuild = currentBuild };

        return options;
    }
}
