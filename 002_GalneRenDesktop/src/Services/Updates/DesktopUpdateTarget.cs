using System.Linq;
using System.Runtime.InteropServices;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services.Updates;

/// Resolves the running desktop build to its server contract target.
public static class DesktopUpdateTarget
{
    /// <summary>
    /// Anything other than Windows, macOS or Linux becomes Unknown, which Resolve maps to null, so
    /// such a build is never offered an update.
    /// </summary>
    public static DesktopOperatingSystem CurrentOperatingSystem =>
        OperatingSystem.IsWindows() ? DesktopOperatingSystem.Windows :
        OperatingSystem.IsMacOS() ? DesktopOperatingSystem.MacOS :
        OperatingSystem.IsLinux() ? DesktopOperatingSystem.Linux :
        DesktopOperatingSystem.Unknown;

    /// The deb trees that are fully tracked by the package manager (via their file list
    /// under `/var/lib/dpkg/info/`). A per-package install marker is authoritative.
    static readonly string[] DebInstalledMarkers =
    {
        "/var/lib/dpkg/info/focusfamily.list",
        "/var/lib/dpkg/info/focusfamily:amd64.list",
        "/var/lib/dpkg/info/focusfamily:arm64.list",
    };

    // Exact known families only — no fuzzy "deb*/rpm*" matching.
    static readonly string[] DebFamilies =
    {
        "debian", "ubuntu", "linuxmint", "pop", "elementary", "raspbian",
        "kali", "neon", "zorin",
    };

    static readonly string[] RpmFamilies =
    {
        "fedora", "rhel", "centos", "rocky", "almalinux", "suse", "opensuse",
        "sles", "mageia", "ol", "amzn", "nobara",
    };

    /// <summary>
    /// The package format is probed only on Linux. Elsewhere it stays Unknown, which the Windows
    /// and macOS arms of Resolve ignore.
    /// </summary>
    public static string? Current()
    {
        var probe = LinuxPackageProbe.System;
        var format = CurrentOperatingSystem == DesktopOperatingSystem.Linux
            ? DetectLinuxPackageFormat(probe)
            : LinuxPackageFormat.Unknown;
        return Resolve(CurrentOperatingSystem, RuntimeInformation.OSArchitecture, format);
    }

    /// Maps an OS and architecture to a contract target, or null where there is none (so the
    /// panel reports "no update artifact" instead of offering a package the OS cannot
    /// install).
    public static string? Resolve(DesktopOperatingSystem os, Architecture osArchitecture,
        LinuxPackageFormat linuxFormat) =>
        (os, osArchitecture, linuxFormat) switch
        {
            (DesktopOperatingSystem.Windows, Architecture.X64, _) => "windows",
            (DesktopOperatingSystem.Windows, Architecture.Arm64, _) => "windows_arm64",
            (DesktopOperatingSystem.MacOS, Architecture.X64, _) => "macos_intel",
            (DesktopOperatingSystem.MacOS, Architecture.Arm64, _) => "macos_apple",
            (DesktopOperatingSystem.Linux, Architecture.X64, LinuxPackageFormat.Deb) => "linux_deb",
            (DesktopOperatingSystem.Linux, Architecture.Arm64, LinuxPackageFormat.Deb) => "linux_deb_arm64",
            (DesktopOperatingSystem.Linux, Architecture.X64, LinuxPackageFormat.Rpm) => "linux_rpm",
            (DesktopOperatingSystem.Linux, Architecture.Arm64, LinuxPackageFormat.Rpm) => "linux_rpm_arm64",
            _ => null,
        };

    /// Decides deb/rpm vs. the manual path: a per-package install is authoritative;
    /// otherwise `os-release` decides, and only on unknown families are the
    /// package-manager databases probed.
    public static LinuxPackageFormat DetectLinuxPackageFormat(LinuxPackageProbe probe)
    {
        // The installed-package marker is checked before os-release, so a deb install wins even on
        // a distribution whose family is rpm.
        if (DebInstalledMarkers.Any(probe.FileExists))
        {
            return LinuxPackageFormat.Deb;
        }

        // The second file is read only when the first read yields null. A present but empty
        // /etc/os-release gives no families and falls through to the database probe.
        var families = OsReleaseFamilies(
            probe.ReadFile("/etc/os-release") ?? probe.ReadFile("/usr/lib/os-release"));
        // Deb is tested before rpm, so an ID/ID_LIKE list naming families from both resolves to
        // Deb. The ordinal match relies on OsReleaseFamilies having lowercased the values.
        if (families.Any(id => DebFamilies.Contains(id, StringComparer.Ordinal)))
        {
            return LinuxPackageFormat.Deb;
        }
        if (families.Any(id => RpmFamilies.Contains(id, StringComparer.Ordinal)))
        {
            return LinuxPackageFormat.Rpm;
        }

        // Unknown family: trust only package-manager *databases*, never a bare client binary.
        if (probe.FileExists("/var/lib/dpkg/status"))
        {
            return LinuxPackageFormat.Deb;
        }
        if (probe.FileExists("/var/lib/rpm/rpmdb.sqlite")
            || probe.FileExists("/var/lib/rpm/Packages")
            || probe.FileExists("/usr/lib/sysimage/rpm/rpmdb.sqlite"))
        {
            return LinuxPackageFormat.Rpm;
        }
        // Unknown makes Resolve return null on Linux, so no package is offered.
        return LinuxPackageFormat.Unknown;
    }

    /// The `ID` and space-separated `ID_LIKE` values of an os-release document, lowercased.
    internal static IReadOnlyList<string> OsReleaseFamilies(string? osRelease)
    {
        // Null, empty or whitespace input yields no families rather than throwing.
        if (string.IsNullOrWhiteSpace(osRelease))
        {
            return [];
        }

        var families = new List<string>();
        foreach (var rawLine in osRelease.Split('\n'))
        {
            // Trimming also drops the '\r' of CRLF line endings.
            var line = rawLine.Trim();
            string? value = null;
            // "ID=" does not match "ID_LIKE=" or "VERSION_ID=", so each key is picked up only by
            // its own branch.
            if (line.StartsWith("ID=", StringComparison.Ordinal))
            {
                value = line["ID=".Length..];
            }
            else if (line.StartsWith("ID_LIKE=", StringComparison.Ordinal))
            {
                value = line["ID_LIKE=".Length..];
            }
            if (value is null)
            {
                continue;
            }
            // Only the outer quotes are stripped. For example, `ID_LIKE="rhel centos fedora"` adds
            // "rhel", "centos" and "fedora".
            families.AddRange(
                value.Trim().Trim('"', '\'')
                    .ToLowerInvariant()
                    .Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
        }
        return families;
    }
}
