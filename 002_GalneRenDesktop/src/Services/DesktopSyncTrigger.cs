namespace GalneRen.Desktop.Services;

/// <summary>
/// Starts a sync in the background after a local change (a case imported, a document filed),
/// when the app is connected to a server.
/// </summary>
public static class DesktopSyncTrigger
{
    /// <summary>
    /// Runs <see cref="DesktopSyncService.SyncNowAsync"/> without waiting for it. The service is
    /// taken from <paramref name="services"/>, else from the app's services; without either
    /// nothing happens. A failure is recorded under <paramref name="reason"/>.
    /// </summary>
    public static void Request(string reason, IServiceProvider? services)
    {
        if ((services ?? App.Services)?.GetService(typeof(DesktopSyncService)) is not DesktopSyncService sync)
            return;
        _ = RunAsync(sync, reason);
    }

    private static async Task RunAsync(DesktopSyncService sync, string reason)
    {
        try
        {
            await sync.SyncNowAsync();
        }
        catch (Exception ex)
        {
            DesktopDiagnostics.Record(ex, reason);
        }
    }
}
