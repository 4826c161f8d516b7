namespace GalneRen.Core.Diagnostics;

/// <summary>
/// The crash logs waiting on this device for upload: one "*.log" file each in the queue folder,
/// oldest first.
/// </summary>
public static class CrashQueue
{
    /// <summary>The queued logs, oldest first; none when the folder does not exist.</summary>
    public static IReadOnlyList<string> List(string queueDirectory)
    {
        if (string.IsNullOrWhiteSpace(queueDirectory) || !Directory.Exists(queueDirectory)) return [];
        return Directory.GetFiles(queueDirectory, "*.log")
            .OrderBy(File.GetLastWriteTimeUtc)
            .ThenBy(path => path, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>Removes a log from the queue; a log already gone is no error.</summary>
    public static void Remove(string path)
    {
        if (File.Exists(path)) File.Delete(path);
    }
}
