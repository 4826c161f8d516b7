using GalneRen.App.Services;
using GalneRen.App.Services.Sync;
using GalneRen.Core.Domain;
using GalneRen.Sync.Client;

namespace GalneRen.Desktop.Services;

/// <summary>
/// Desktop Datenraum: a server client for connected operations plus
/// DataRoomOfflineStore for the local cache. When the server binding is gone,
/// the local cache is cleared.
/// </summary>
public sealed class DesktopDataRoom
{
    public const string DirectoryName = "dataroom";

    private readonly ServerApiClientFactory factory;
    private readonly AppState appState;
    private readonly DataRoomOfflineStore offline;

    public DesktopDataRoom(ServerApiClientFactory factory, AppState appState, DataRoomOfflineStore offline)
    {
        this.factory = factory;
        this.appState = appState;
        this.offline = offline;
    }

    public DataRoomOfflineStore Offline => offline;

    /// <summary>
    /// Needs both the Connected state and a non-blank base URL; either one alone counts as unbound
    /// and leads to a cache wipe.
    /// </summary>
    public bool IsConnected =>
        appState.Settings.ServerBinding == ServerBindingState.Bound
        && !string.IsNullOrWhiteSpace(appState.Settings.ServerBaseUrl);

    public IDataRoomClient? Client()
    {
        if (!IsConnected)
        {
            return null;
        }
        // Returns null when the created client does not implement IDataRoomClient.
        return factory.Create() as IDataRoomClient;
    }

    /// <summary>
    /// Runs once settings are loaded, so a binding not yet read from disk is never taken as unbound
    /// and the cache is not wiped by mistake.
    /// </summary>
    public async Task EnforceBindingAsync()
    {
        await appState.EnsureInitializedAsync();
        if (IsConnected || !Directory.Exists(offline.Directory))
        {
            return;
        }

        try
        {
            // The store is cleared before the previews, so if the store throws, the previews stay
            // and the clear can be retried on the next call.
            await offline.ClearAsync();
            // Drop the local cache and rendered previews on unbind.
            DesktopPreviewCache.ClearAll();
        }
        catch (IOException ex)
        {
            DesktopDiagnostics.Record(ex, "DataRoomClear");
        }
        catch (UnauthorizedAccessException ex)
        {
            DesktopDiagnostics.Record(ex, "DataRoomClear");
        }
    }
}
