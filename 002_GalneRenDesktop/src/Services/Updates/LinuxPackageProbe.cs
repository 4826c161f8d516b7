/*
 * Exposes the file-existence and file-read operations used for the Linux native-package decision
 * as delegates, with System backed by the real file system.
 */
namespace GalneRen.Desktop.Services.Updates;

/// <summary>
/// File-system seam for <see cref="UpdateInstallerLauncher"/>'s Linux native-package decision.
/// </summary>
public sealed record LinuxPackageProbe(
    Func<string, bool> FileExists,
    Func<string, string?> ReadFile)
{
    public static LinuxPackageProbe System { get; } = new(
        File.Exists,
        path =>
        {
            // A missing file, or an I/O or permission error, yields null; any other exception
            // propagates.
            try { return File.Exists(path) ? File.ReadAllText(path) : null; }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
        });
}
