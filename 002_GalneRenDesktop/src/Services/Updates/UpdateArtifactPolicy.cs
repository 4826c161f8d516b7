using System.IO;
using System.Text.RegularExpressions;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services.Updates;

/// Admits a remote update download. Every decision is made from the artifact's own
/// published name against the expected version and target.
public static class UpdateArtifactPolicy
{
    public const string ProductionHost = "static.downloads.example";
    public const string SignatureSuffix = ".sig";

    // Maps a contract target to the published artifact suffix. Unknown targets are never
    // admitted: the feed cannot invent a platform the client is not built for.
    static readonly Dictionary<string, string> SuffixByTarget = new(StringComparer.Ordinal)
    {
        ["windows"] = "x64.msi",
        ["windows_arm64"] = "arm64.msi",
        ["macos_apple"] = "AppleSilicon.pkg",
        ["macos_intel"] = "Intel.pkg",
        ["linux_deb"] = "amd64.deb",
        ["linux_deb_arm64"] = "arm64.deb",
        ["linux_rpm"] = "x86_64.rpm",
        ["linux_rpm_arm64"] = "aarch64.rpm",
    };

    /// <summary>
    /// The version has 2 to 4 numeric parts plus an optional tag without '-'.
    /// "FocusFamily-1.4.2-beta.1-x64.msi" gives version "1.4.2-beta.1" and suffix "x64.msi". The
    /// one-second timeout bounds matching time.
    /// </summary>
    static readonly Regex VersionPattern = new(
        @"^FocusFamily-(?<version>[0-9]+(?:\.[0-9]+){1,3}(?:-[0-9A-Za-z.]+)?)-(?<suffix>[A-Za-z0-9_]+\.(?:msi|pkg|deb|rpm))$",
        RegexOptions.CultureInvariant, TimeSpan.FromSeconds(1));

    /// <summary>
    /// An unknown target yields null, which makes ParseFileVersion reject every name.
    /// </summary>
    public static string? ExpectedSuffix(string target) =>
        SuffixByTarget.TryGetValue(target, out var suffix) ? suffix : null;

    /// A candidate download URL is admitted only when it is a plain `https` URL (a loopback
    /// `http` URL in development), carries nothing that could smuggle a second destination
    /// past the host check, names an allowlisted host, and names exactly the artifact whose
    /// suffix belongs to `target` and whose version matches the expected version.
    public static bool TryValidateDownloadUrl(
        string? url, string target, string expectedVersion,
        IReadOnlyCollection<string> allowedHosts, bool allowLoopbackHttp,
        out Uri uri, out string fileName)
    {
        uri = null!;
        fileName = null!;
        // A relative or unparsable URL is rejected.
        if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var parsed))
        {
            return false;
        }

        // Userinfo, query and fragment are rejected outright: `Uri.Host` would otherwise
        // report an allowlisted name while the request lands elsewhere.
        if (!string.IsNullOrEmpty(parsed.UserInfo) || !string.IsNullOrEmpty(parsed.Query) || !string.IsNullOrEmpty(parsed.Fragment))
        {
            return false;
        }

        var secure = parsed.Scheme == Uri.UriSchemeHttps;
        // Plain http counts only when the caller enables it and the host is loopback.
        var loopback = allowLoopbackHttp && parsed.Scheme == Uri.UriSchemeHttp && parsed.IsLoopback;
        if (!secure && !loopback)
        {
            return false;
        }

        if (!allowedHosts.Contains(parsed.Host, StringComparer.OrdinalIgnoreCase))
        {
            return false;
        }

        // The last segment is unescaped before checking. An encoded slash therefore becomes '/'
        // and is rejected, and a bare root path yields "/", which is rejected too.
        var name = Uri.UnescapeDataString(parsed.Segments.Length > 0 ? parsed.Segments[^1] : "");
        var fileVersion = ParseFileVersion(name, target);
        // The versions are compared ordinally, so "1.4" and "1.4.0" do not match.
        if (fileVersion is null || !string.Equals(fileVersion, expectedVersion, StringComparison.Ordinal))
        {
            return false;
        }

        uri = parsed;
        fileName = name;
        return true;
    }

    /// Splits an artifact file name into its version and target suffix. Returns
    /// null when the name is not `FocusFamily-<version>-<suffix>` for the expected target.
    public static string? ParseFileVersion(string? fileName, string target)
    {
        if (string.IsNullOrEmpty(fileName) || ExpectedSuffix(target) is not { } suffix)
        {
            return null;
        }
        // Names carrying path separators or characters invalid in file names are refused before
        // the regex runs.
        if (fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || fileName.Contains('/') || fileName.Contains('\\'))
        {
            return null;
        }

        var match = VersionPattern.Match(fileName);
        // The suffix must be exactly the target's own. For example, "arm64.msi" under target
        // "windows" is rejected.
        if (!match.Success || !string.Equals(match.Groups["suffix"].Value, suffix, StringComparison.Ordinal))
        {
            return null;
        }
        return match.Groups["version"].Value;
    }

    /// The numeric (SemVer-style) part of a version string, for newer-than comparisons.
    public static Version? NumericVersion(string? version)
    {
        if (string.IsNullOrWhiteSpace(version))
        {
            return null;
        }
        // Only the part before the first '-' is parsed. "2.1.0-rc.1" gives 2.1.0, while "2" alone
        // fails Version.TryParse and yields null.
        return Version.TryParse(version.Split('-')[0], out var parsed) ? parsed : null;
    }

    /// <summary>
    /// Any hyphen marks a prerelease.
    /// </summary>
    public static bool IsPrerelease(string? version) =>
        !string.IsNullOrWhiteSpace(version) && version.Contains('-', StringComparison.Ordinal);

    /// Newer means: build strictly greater, and version no older.
    public static bool IsNewer(string offeredVersion, int offeredBuild, string currentVersion, int currentBuild)
    {
        // The build number decides first. An equal or lower build is never newer, whatever the
        // version says.
        if (offeredBuild <= currentBuild)
        {
            return false;
        }
        var offered = NumericVersion(offeredVersion);
        var current = NumericVersion(currentVersion);
        if (offered is null)
        {
            return false;
        }
        // For example, offered 1.5.0 build 120 against current 1.5.0 build 118 is newer, and
        // offered 1.4.9 build 130 against current 1.5.0 is not. An unparsable current version
        // leaves the build alone to decide.
        return current is null || offered >= current;
    }
}
