using GalneRen.Desktop.Services;

namespace GalneRen.App.Services;

/// <summary>Resolved filesystem paths for the dataroom's offline material.</summary>
public static class DataRoomPaths
{
    /// <summary>The desktop-local offline directory of the dataroom, under the app's own data root.</summary>
    public static string OfflineDirectory => Path.Combine(DesktopHost.ResolveAppData(), "dataroom");

    /// <summary>Removes every on-disk offline copy the dataroom screens left behind: the
    /// <c>OfflineDirectory</c> staging mirror and the preview cache.</summary>
    /// <remarks>I/O edge: best effort — a directory that cannot be removed (locked by an open
    /// viewer) must not fail the sign-out that called it.</remarks>
    public static void DeleteOfflineCopies()
    {
        // Only IOException and UnauthorizedAccessException are swallowed; any other exception
        // still reaches the sign-out caller.
        try
        {
            if (Directory.Exists(OfflineDirectory))
            {
                // Recursive, so the staged files and subfolders go with the directory.
                try
                {
                    Directory.Delete(OfflineDirectory, true);
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }

            // The preview cache is cleared even when no offline directory exists.
            DesktopPreviewCache.ClearAll();
        }
        catch (IOException)
        {
        }
        catch (UnauthorizedAccessException)
        {
        }
    }
}
