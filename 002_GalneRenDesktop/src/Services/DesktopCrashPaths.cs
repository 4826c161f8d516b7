namespace GalneRen.Desktop.Services;

/// <summary>Where diagnostic records wait for upload (<see cref="DesktopDiagnostics"/>, the sync's crash-report upload).</summary>
public static class DesktopCrashPaths
{
    /// <summary>Set by <see cref="DesktopHost.ResolveAppData"/> when <c>FF_DESKTOP_APPDATA</c> names another data folder.</summary>
    public static string? OverrideRoot { get; set; }

    /// <summary>The data folder: the override, else the per-user one <see cref="DesktopHost.ResolveAppData"/> uses.</summary>
    public static string Root => OverrideRoot
        ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GalneRen");

    /// <summary>One file per record, oldest first by name.</summary>
    public static string QueueDirectory => Path.Combine(Root, "crash-reports");
}
