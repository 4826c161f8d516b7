using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace GalneRen.Desktop.Services;

/// <summary>
/// The desktop's diagnostics log: every recorded failure becomes one text file in
/// <see cref="DesktopCrashPaths.QueueDirectory"/>, which the sync uploads as a crash report when
/// the user allows it. A record names the time, the source tag and the exception; the upload
/// sanitises it before anything leaves the device.
/// </summary>
public static class DesktopDiagnostics
{
    /// <summary>The queue keeps this many records; older ones are dropped first.</summary>
    internal const int MaxQueued = 100;

    private static readonly object Gate = new();

    /// <summary>Records <paramref name="ex"/> under <paramref name="source"/>; never throws.</summary>
    public static void Record(Exception ex, string source)
    {
        Trace.WriteLine($"[{source}] {ex.GetType().FullName}: {ex.Message}");
        try
        {
            var now = DateTimeOffset.UtcNow;
            var text = new StringBuilder()
                .Append("Timestamp: ").AppendLine(now.ToString("O", CultureInfo.InvariantCulture))
                .Append("Context: ").AppendLine(source)
                .Append("Exception: ").AppendLine(ex.GetType().FullName)
                .AppendLine()
                .AppendLine(ex.ToString())
                .ToString();
            lock (Gate)
            {
                var directory = DesktopCrashPaths.QueueDirectory;
                Directory.CreateDirectory(directory);
                // The name sorts by time, so the queue lists records in the order they happened.
                var name = $"{now:yyyyMMddTHHmmssfffffff}-{Guid.NewGuid():N}.log";
                File.WriteAllText(Path.Combine(directory, name), text);
                var queued = Directory.GetFiles(directory, "*.log").Order(StringComparer.Ordinal).ToList();
                foreach (var old in queued.Take(Math.Max(0, queued.Count - MaxQueued)))
                    File.Delete(old);
            }
        }
        catch (Exception write) when (write is IOException or UnauthorizedAccessException)
        {
            // A record that cannot be written must not turn the handled failure into a new one.
            Trace.WriteLine($"[DesktopDiagnostics] record not written: {write.Message}");
        }
    }
}
