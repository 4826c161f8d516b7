namespace GalneRen.Desktop.Services;

/// <summary>
/// The desktop's disk-decrypted bytes and where they live. Two deliberately
/// different lifetimes:
///
/// <list type="bullet">
///   <item><description>
///     <see cref="Root"/> / <c>AppData/preview-cache/&lt;session&gt;/</c> — the SESSION
///     cache. The Case-File PDF renderers and the KG merge materialise the attachments
///     they need under <see cref="SessionDirectory"/>; it is INVALIDATED the moment the
///     member changes anything (a re-unlock, a member switch, a document import /
///     encrypt / delete).
///   </description></item>
///   <item><description>
///     <see cref="AttachmentTempDirectory"/> / <c>AppData/att-temp/</c> — the
///     just-in-time cache behind the attachment Preview button, with its own root
///     beside the session cache. It mirrors Android's <c>.../attachment-cache/</c>.
///   </description></item>
/// </list>
///
/// Both live under <c>AppData</c> (never <c>TEMP</c>): the same macOS reason as the
/// PIN setup file and the Gemma download — the App Sandbox redirects <c>TEMP</c> away
/// from the user's real cache directory. <see cref="ClearAll"/> also sweeps the
/// <c>TEMP</c> copies an older build left behind, so an upgraded install wipes them on exit.
/// </summary>
public static class DesktopPreviewCache
{
    /// <summary>The session-cache directory (renderers + KG merge).</summary>
    public const string DirectoryName = "preview-cache";

    /// <summary>The just-in-time attachment cache — see <see cref="AttachmentTempDirectory"/>.</summary>
    public const string AttachmentTempDirectoryName = "att-temp";

    /// <summary>Tests only — repoint both roots at a disposable directory.</summary>
    internal static string? RootOverride { get; set; }

    /// <summary>The session-cache root, <c>AppData/preview-cache</c> (it may hold the
    /// user's decrypted documents).</summary>
    public static string Root
        => Path.Combine(RootOverride ?? DesktopHost.ResolveAppData(), DirectoryName);

    /// <summary>This run's session directory — distinct per run, so bytes a previous
    /// run could not delete (a still-open preview) are never reused or trampled.</summary>
    public static string SessionDirectory => Path.Combine(Root, SessionName);

    /// <summary>The just-in-time attachment cache root,
    /// <c>AppData/att-temp</c> (cleared with the session and on exit).</summary>
    public static string AttachmentTempDirectory
        => Path.Combine(RootOverride ?? DesktopHost.ResolveAppData(), AttachmentTempDirectoryName);

    /// <summary>A fresh per-render scope under this run's session directory.</summary>
    public static PreviewScope CreateScope()
        => new(Path.Combine(SessionDirectory, Guid.NewGuid().ToString("N")));

    /// <summary>
    /// The lock-screen / case-switch copy: the member has logged out and must
    /// re-authenticate, so every PLAINTEXT copy of a decrypted document — the
    /// session cache AND the just-in-time attachment temps — goes with the
    /// session ("clear on lock + on exit").
    /// </summary>
    public static void ClearSession()
    {
        // Only this run's session folder goes here; folders earlier runs failed to delete stay
        // until the exit sweep removes the whole root.
        Delete(SessionDirectory);
        Delete(AttachmentTempDirectory);
    }

    /// <summary>
    /// Exit copy: the whole session-cache root (every run's sessions), the
    /// attachment cache, and the <c>TEMP</c> remnants older builds left behind.
    /// </summary>
    public static void ClearAll()
    {
        // Deleting the root also takes this run's session folder and every earlier run's leftover
        // session folders.
        Delete(Root);
        Delete(AttachmentTempDirectory);
        foreach (var legacy in LegacyDirectories)
            Delete(Path.Combine(Path.GetTempPath(), legacy));
    }

    /// <summary>
    /// Delete never throws for a missing folder or a file still held open. The recursive delete may
    /// stop partway, and whatever remains waits for a later clear.
    /// </summary>
    internal static void Delete(string directory)
    {
        try
        {
            // The existence check makes clearing twice, or clearing a scope that never wrote, a
            // no-op.
            if (Directory.Exists(directory))
                Directory.Delete(directory, recursive: true);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Fixed once per process as 32 hex digits, so every member of this class sees the same session
    /// folder for the whole run.
    /// </summary>
    private static readonly string SessionName = Guid.NewGuid().ToString("N");

    /// <summary>Directories older builds wrote under <c>TEMP</c> — remnants swept on
    /// every exit so an upgraded install does not keep them forever.</summary>
    private static readonly string[] LegacyDirectories = ["ff-casefile-preview", "ff-casefile-evidence"];
}

/// <summary>
/// Owns one render's on-disk working copies: created under the session directory on
/// first write, and removed on dispose — i.e. the moment the preview window closes.
/// </summary>
public sealed class PreviewScope : IDisposable
{
    private readonly string _directory;

    public PreviewScope(string directory) => _directory = directory;

    public string FullPath => _directory;

    /// <summary>Write the bytes under a collision-proof name and return that path.</summary>
    public async Task<string> WriteAsync(byte[] bytes, string extension, CancellationToken ct = default)
    {
        // The folder is created lazily on each write, so a scope that never writes leaves nothing
        // on disk. A folder removed by ClearSession in between is recreated here.
        Directory.CreateDirectory(_directory);
        // The GUID name keeps two writes with the same extension from overwriting each other. The
        // extension passes through SanitizeExtension before it becomes part of the path.
        var path = Path.Combine(
            _directory, $"{Guid.NewGuid():N}.{GalneRen.Core.Storage.SafeBlobPath.SanitizeExtension(extension)}");
        await File.WriteAllBytesAsync(path, bytes, ct).ConfigureAwait(false);
        return path;
    }

    /// <summary>
    /// Removes every file this scope wrote in one step; disposing again does nothing.
    /// </summary>
    public void Dispose() => DesktopPreviewCache.Delete(_directory);
}
