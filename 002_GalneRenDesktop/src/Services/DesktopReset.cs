using System.Diagnostics;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Was nach einem Zurücksetzen übrigbleibt: die Lizenzdaten (auch wenn sie ein
/// anderes Betriebssystem wegräumen würde) und die Modelle.
/// </summary>
public static class DesktopReset
{
    public const string MarkerName = "reset-pending";

    /// <summary>Was beim Zurücksetzen stehen bleibt — die Lizenzdaten und die Modelle.</summary>
    private static readonly HashSet<string> Kept = new(StringComparer.OrdinalIgnoreCase)
    {
        "ai-models", "licensing", "licensing-secure", "licensing-dev", MarkerName,
    };

    /// <summary>
    /// The marker sits among the kept names, so it survives the deletion pass until everything else
    /// is gone.
    /// </summary>
    public static bool IsRequested(string appData) => File.Exists(Path.Combine(appData, MarkerName));

    /// <summary>Bittet um das Zurücksetzen — sofort tun wäre falsch: Der Kern hält die Datenbank offen.</summary>
    public static void Request(string appData)
    {
        Directory.CreateDirectory(appData);
        // The timestamp content is informational; only the file's existence is checked.
        File.WriteAllText(Path.Combine(appData, MarkerName), DateTimeOffset.UtcNow.ToString("O"));
    }

    /// <summary>
    /// Beim nächsten Start, bevor der Kern den Ordner öffnet. Ein Windows-Dienst kann
    /// eine Datei kurz nach dem Beenden des Prozesses noch festhalten — deshalb ein
    /// paar Versuche mit kurzer Pause, damit ein Reset nicht an einer noch offenen
    /// Datenbank hängenbleibt.
    /// </summary>
    public static int ApplyIfRequested(string appData, int attempts = 3, int retryDelayMilliseconds = 500)
    {
        var marker = Path.Combine(appData, MarkerName);
        if (!File.Exists(marker))
        {
            // Minus one means no reset was requested, as opposed to zero failures.
            return -1;
        }

        var failed = 0;
        // At least one pass runs even when attempts is zero or negative.
        for (var attempt = 0; attempt < Math.Max(1, attempts); attempt++)
        {
            if (attempt > 0)
            {
                Thread.Sleep(retryDelayMilliseconds);
            }

            // Each pass re-enumerates, so entries deleted earlier are not counted again; only the
            // last pass's failures are returned.
            failed = DeleteAllExceptKept(appData);
            if (failed == 0)
            {
                break;
            }
        }

        if (failed == 0)
        {
            // The marker stays while anything is left, so BlocksStartup keeps refusing startup and
            // the next start retries.
            File.Delete(marker);
        }
        else
        {
            DesktopDiagnostics.Record(new IOException($"{failed} entries could not be deleted."), "Reset.Incomplete");
        }

        return failed;
    }

    /// <summary>Ein offenes Zurücksetzen verbietet jeden weiteren Start.</summary>
    public static bool BlocksStartup(string appData) => IsRequested(appData);

    private static int DeleteAllExceptKept(string appData)
    {
        var failed = 0;
        // The listing is materialised before deleting so the enumeration is not affected by
        // removal.
        foreach (var entry in Directory.EnumerateFileSystemEntries(appData).ToList())
        {
            // Only top-level names are compared, case-insensitively; kept folders are preserved
            // with all their contents.
            if (Kept.Contains(Path.GetFileName(entry)))
            {
                continue;
            }

            try
            {
                if (Directory.Exists(entry))
                {
                    Directory.Delete(entry, recursive: true);
                }
                else
                {
                    File.Delete(entry);
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                failed++;
            }
        }

        return failed;
    }

    /// <summary>
    /// Nach dem Beenden neu starten, ohne den Pfad in den Skripttext einzusetzen:
    /// Windows ruft <c>powershell.exe</c> auf und reicht den Pfad über eine Umgebungsvariable,
    /// Linux ruft <c>/bin/sh</c> auf und reicht Prozess-ID und Pfad als Argumente.
    /// </summary>
    public static bool RelaunchAfterExit(string executable, int processId)
    {
        if (string.IsNullOrEmpty(executable))
        {
            return false;
        }

        try
        {
            ProcessStartInfo startInfo;
            if (OperatingSystem.IsWindows())
            {
                var powershell = Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "powershell.exe");
                startInfo = new ProcessStartInfo(powershell)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                };
                // The path travels in an environment variable, so quotes or spaces in it cannot
                // alter the PowerShell command.
                startInfo.Environment["RELAUNCH_EXECUTABLE"] = executable;
                startInfo.ArgumentList.Add("-NoProfile");
                startInfo.ArgumentList.Add("-Command");
                // The process id is an integer, so interpolating it into the script text is
                // harmless.
                startInfo.ArgumentList.Add(
                    $"Wait-Process -Id {processId} -ErrorAction SilentlyContinue; " +
                    "Start-Process -FilePath $env:RELAUNCH_EXECUTABLE");
            }
            else
            {
                // /bin/sh ist garantiert POSIX; Prozess-ID und Pfad gehen als Argumente hinein.
                startInfo = new ProcessStartInfo("/bin/sh") { UseShellExecute = false };
                startInfo.ArgumentList.Add("-c");
                // kill -0 only probes whether the process still exists; the loop ends once the old
                // instance has exited, then exec replaces the shell.
                startInfo.ArgumentList.Add($"while kill -0 \"$1\" 2>/dev/null; do sleep 0.2; done; exec \"$2\"");
                // This argument becomes $0, so the process id and path land in $1 and $2.
                startInfo.ArgumentList.Add("relaunch");
                startInfo.ArgumentList.Add(processId.ToString(System.Globalization.CultureInfo.InvariantCulture));
                startInfo.ArgumentList.Add(executable);
            }

            using var process = Process.Start(startInfo);
            // Success means only that the helper started, not that the app relaunched.
            return process is not null;
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or IOException)
        {
            DesktopDiagnostics.Record(ex, "Reset.Relaunch");
            return false;
        }
    }
}
