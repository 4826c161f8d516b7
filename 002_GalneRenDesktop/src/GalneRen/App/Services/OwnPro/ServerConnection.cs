using GalneRen.Core.Domain;

namespace GalneRen.App.Services.OwnPro;

/// <summary>
/// The single standalone/server-connected decision the Pro modules hang on:
/// a configured, successfully connected TheServer workspace. Connecting is
/// what enables these modules; there is no cached feature state to drift.
/// </summary>
public static class ServerConnection
{
    /// <summary>
    /// Revoked with a URL counts as disconnected. Any other binding with a URL counts as
    /// connected. A whitespace-only URL counts as no URL.
    /// </summary>
    public static bool IsConnected(WorkspaceSettings settings)
        => !string.IsNullOrWhiteSpace(settings.ServerBaseUrl)
           && settings.ServerBinding != ServerBindingState.Revoked;

    public static Func<CancellationToken, Task<bool>> Predicate(AppState appState)
        => async _ =>
        {
            await appState.EnsureInitializedAsync().ConfigureAwait(false);
            return IsConnected(appState.Settings);
        };
}
