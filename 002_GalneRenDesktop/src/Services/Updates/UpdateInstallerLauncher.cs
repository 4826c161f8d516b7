using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace GalneRen.Desktop.Services.Updates;

/// <summary>Hands a fully verified installer to its platform and never runs an installer elevated.</summary>
public static class UpdateInstallerLauncher
{
    public const string RelaunchMarkerFileName = "update-relaunch";
    public const string MsiPathVariable = "FF_UPDATE_MSI";
    public const string RelaunchPathVariable = "FF_UPDATE_RELAUNCH";
    public const string ParentProcessVariable = "FF_UPDATE_PARENT_PID";
    public const string Sha256Variable = "FF_UPDATE_SHA256";
    public const string LogPathVariable = "FF_UPDATE_LOG";
    public const string InstallLogFileName = "msiexec.log";

    // Waits for the parent to exit, re-hashes the package, runs msiexec and optionally relaunches.
    internal const string WindowsHelperScript = "$ErrorActionPreference = 'SilentlyContinue'; $parent = [int]$env:FF_UPDATE_PARENT_PID; if ($parent -gt 0) { Wait-Process -Id $parent -Timeout 120; if (Get-Process -Id $parent) { exit 1 } }; $stream = $null; try { $stream = [IO.File]::Open($env:FF_UPDATE_MSI, [IO.FileMode]::Open, [IO.FileAccess]::Read, [IO.FileShare]::Read) } catch { exit 3 }; try { $sha = [Security.Cryptography.SHA256]::Create(); $hash = -join ($sha.ComputeHash($stream) | ForEach-Object { $_.ToString('x2') }); if (-not $env:FF_UPDATE_SHA256 -or $hash -ne $env:FF_UPDATE_SHA256) { exit 2 }; $msiexec = Join-Path ([Environment]::SystemDirectory) 'msiexec.exe'; $arguments = '/i \"' + $env:FF_UPDATE_MSI + '\" /passive /norestart /l*v \"' + $env:FF_UPDATE_LOG + '\"'; Start-Process -FilePath $msiexec -ArgumentList $arguments -Wait | Out-Null } finally { if ($stream) { $stream.Dispose() } }; if ($env:FF_UPDATE_RELAUNCH) { Start-Process -FilePath $env:FF_UPDATE_RELAUNCH }";

    public static IUpdateInstallerLauncher ForCurrentPlatform(string appDataDirectory) =>
        DesktopUpdateTarget.CurrentOperatingSystem switch
        {
            DesktopOperatingSystem.Windows => new WindowsMsiLauncher(StartDetached),
            DesktopOperatingSystem.MacOS => new MacPackageLauncher(Path.Combine(appDataDirectory, RelaunchMarkerFileName), StartDetached),
            DesktopOperatingSystem.Linux => new LinuxPackageLauncher(StartAndWait),
            _ => new UnsupportedLauncher(),
        };

    // Only native desktop processes are passed to the helper. During `dotnet run`, ProcessPath is
    // the command-host; launching it as the relaunch target would start the SDK rather than the app.
    public static string? RelaunchExecutable(string? processPath)
    {
        if (string.IsNullOrEmpty(processPath) || !File.Exists(processPath)) return null;
        return string.Equals(
            Path.GetFileNameWithoutExtension(processPath),
            "dotnet",
            StringComparison.OrdinalIgnoreCase) ? null : processPath;
    }

    /// <summary>
    /// Builds the per-user, hidden helper process. The parent process ID, verified MSI path, digest,
    /// relaunch executable path, and absolute log path are supplied only through environment
    /// variables. No path is spliced into the script source.
    /// </summary>
    public static ProcessStartInfo BuildWindowsHelper(
        string msiPath,
        string verifiedSha256,
        string? relaunchPath,
        int parentProcessId,
        string systemDirectory)
    {
        // PowerShell is taken from the given system directory rather than found by a command-name
        // lookup.
        var startInfo = new ProcessStartInfo(Path.Combine(
            systemDirectory,
            "WindowsPowerShell",
            "v1.0",
            "powershell.exe"))
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden,
        };
        // -EncodedCommand expects Base64 of UTF-16LE text, which is why Encoding.Unicode is used.
        foreach (var argument in new[]
        {
            "-NoProfile",
            "-NonInteractive",
            "-ExecutionPolicy",
            "Bypass",
            "-WindowStyle",
            "Hidden",
            "-EncodedCommand",
            Convert.ToBase64String(Encoding.Unicode.GetBytes(WindowsHelperScript)),
        })
            startInfo.ArgumentList.Add(argument);

        startInfo.Environment[MsiPathVariable] = msiPath;
        startInfo.Environment[Sha256Variable] = verifiedSha256;
        // The log is written beside the MSI in its staging directory. A path without a directory
        // part yields a bare relative file name.
        startInfo.Environment[LogPathVariable] = Path.Combine(
            Path.GetDirectoryName(msiPath) ?? string.Empty,
            InstallLogFileName);
        // An empty value makes the script skip the relaunch step.
        startInfo.Environment[RelaunchPathVariable] = relaunchPath ?? string.Empty;
        // Formatted with the invariant culture so the script's [int] cast parses it.
        startInfo.Environment[ParentProcessVariable] =
            parentProcessId.ToString(CultureInfo.InvariantCulture);
        return startInfo;
    }

    public static ProcessStartInfo BuildMacOpen(string packagePath) => new("/usr/bin/open")
    {
        UseShellExecute = false,
        ArgumentList = { packagePath },
    };

    public static ProcessStartInfo BuildLinuxOpen(string packagePath) => new("xdg-open")
    {
        UseShellExecute = false,
        ArgumentList = { packagePath },
    };

    /// <summary>
    /// Reports only whether the process started; disposing the Process object does not end the
    /// child.
    /// </summary>
    private static bool StartDetached(ProcessStartInfo info)
    {
        try
        {
            using var process = Process.Start(info);
            return process is not null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            DesktopDiagnostics.Record(ex, "Updates.Launch");
            return false;
        }
    }

    private static bool StartAndWait(ProcessStartInfo info)
    {
        try
        {
            using var process = Process.Start(info);
            if (process is null) return false;
            // A process still running after 15 seconds counts as started. Only a non-zero exit
            // within that window counts as failure.
            if (!process.WaitForExit(TimeSpan.FromSeconds(15))) return true;
            return process.ExitCode == 0;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            DesktopDiagnostics.Record(ex, "Updates.Launch");
            return false;
        }
    }

    private sealed class UnsupportedLauncher : IUpdateInstallerLauncher
    {
        public bool RelaunchesAutomatically => false;
        public UpdateLaunchOutcome Launch(string installerPath, string verifiedSha256) => UpdateLaunchOutcome.Failed;
    }

}

/// <summary>
/// Runs a hidden per-user msiexec /passive /norestart once the parent has exited. The parent PID,
/// relaunch executable, package path, and expected digest arrive as process environment data,
/// never script source. Failure never elevates.
/// </summary>
public sealed class WindowsMsiLauncher : IUpdateInstallerLauncher
{
    private readonly Func<ProcessStartInfo, bool> _start;

    public WindowsMsiLauncher(Func<ProcessStartInfo, bool> start) => _start = start;

    public bool RelaunchesAutomatically => true;

    public UpdateLaunchOutcome Launch(string installerPath, string verifiedSha256)
    {
        // The current PID lets the helper wait for this app to exit before msiexec runs. The
        // relaunch path is null under a command-host run.
        var startInfo = UpdateInstallerLauncher.BuildWindowsHelper(
            installerPath,
            verifiedSha256,
            UpdateInstallerLauncher.RelaunchExecutable(Environment.ProcessPath),
            Environment.ProcessId,
            Environment.SystemDirectory);
        return _start(startInfo) ? UpdateLaunchOutcome.Started : UpdateLaunchOutcome.Failed;
    }
}

/// <summary>
/// Opens a .pkg with /usr/bin/open after writing a relaunch marker. If launch fails, the marker
/// is removed so the next normal launch does not relaunch into an update prompt.
/// </summary>
public sealed class MacPackageLauncher : IUpdateInstallerLauncher
{
    private readonly string _relaunchMarkerPath;
    private readonly Func<ProcessStartInfo, bool> _start;

    public MacPackageLauncher(string relaunchMarkerPath, Func<ProcessStartInfo, bool> start)
    {
        _relaunchMarkerPath = relaunchMarkerPath;
        _start = start;
    }

    public bool RelaunchesAutomatically => true;

    public UpdateLaunchOutcome Launch(string installerPath, string verifiedSha256)
    {
        try
        {
            // A marker that cannot be written is only logged; the package is still opened.
            var markerDirectory = Path.GetDirectoryName(_relaunchMarkerPath);
            if (!string.IsNullOrEmpty(markerDirectory)) Directory.CreateDirectory(markerDirectory);
            File.WriteAllText(_relaunchMarkerPath, DateTimeOffset.UtcNow.ToString("O", CultureInfo.InvariantCulture));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            DesktopDiagnostics.Record(ex, "Updates.RelaunchMarker");
        }

        if (_start(UpdateInstallerLauncher.BuildMacOpen(installerPath))) return UpdateLaunchOutcome.Started;
        // The marker is removed after a failed open so a later normal start does not act as a
        // relaunch.
        try { File.Delete(_relaunchMarkerPath); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return UpdateLaunchOutcome.Failed;
    }
}

/// <summary>
/// Hands the package to the desktop environment's default handler through xdg-open.
/// A non-zero exit within the wait period is treated as a failed launch.
/// </summary>
public sealed class LinuxPackageLauncher : IUpdateInstallerLauncher
{
    private readonly Func<ProcessStartInfo, bool> _start;

    public LinuxPackageLauncher(Func<ProcessStartInfo, bool> start) => _start = start;

    /// <summary>
    /// xdg-open only hands the package to a handler, and nothing here restarts the app afterwards.
    /// </summary>
    public bool RelaunchesAutomatically => false;

    public UpdateLaunchOutcome Launch(string installerPath, string verifiedSha256) =>
        _start(UpdateInstallerLauncher.BuildLinuxOpen(installerPath))
            ? UpdateLaunchOutcome.Started
            : UpdateLaunchOutcome.Failed;
}
