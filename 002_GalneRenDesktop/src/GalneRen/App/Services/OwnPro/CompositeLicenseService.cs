using GalneRen.Client.Core;

namespace GalneRen.App.Services.OwnPro;

/// <summary>
/// The single <see cref="ILicenseService"/> registered app-wide:
/// it merges the primary TheServer-based <see cref="LicenseService"/>
/// with the app-owned <see cref="OwnProLicense"/>, which is a genuinely SEPARATE
/// licence (own slot "Pro (App)", own cache) - never a second source launched
/// from the same slot. Gates everywhere read a feature set, not a provider name.
/// </summary>
public sealed class CompositeLicenseService : ILicenseService
{
    private readonly LicenseService _primary;
    private readonly OwnProLicense _ownPro;
    private readonly AppState _appState;
    /// <summary>
    /// Only the async methods update this flag. Current uses the last value, so before any async
    /// call it shows the primary status alone.
    /// </summary>
    private bool _connected;

    public CompositeLicenseService(LicenseService primary, OwnProLicense ownPro, AppState appState)
    {
        _primary = primary;
        _ownPro = ownPro;
        _appState = appState;
    }

    public LicenseStatus Current
        => _connected
            ? LicenseStatusMerge.Merge(_primary.Current, _ownPro.Current)
            : _primary.Current;

    public async Task<LicenseStatus> GetStatusAsync(CancellationToken ct = default)
    {
        // The primary licence is always consulted. The personal one is read and merged only while
        // connected.
        var primary = await _primary.GetStatusAsync(ct).ConfigureAwait(false);
        if (!await RefreshConnectedAsync().ConfigureAwait(false))
            return primary;
        var personal = await _ownPro.GetStatusAsync(ct).ConfigureAwait(false);
        return LicenseStatusMerge.Merge(primary, personal);
    }

    public async Task<LicenseStatus> RefreshAsync(bool forceProviderRefresh = false, CancellationToken ct = default)
    {
        var primary = await _primary.RefreshAsync(forceProviderRefresh, ct).ConfigureAwait(false);
        if (!await RefreshConnectedAsync().ConfigureAwait(false))
            return primary;
        var personal = await _ownPro.RefreshAsync(forceProviderRefresh, ct).ConfigureAwait(false);
        return LicenseStatusMerge.Merge(primary, personal);
    }

    /// <summary>
    /// After linking, one single personal
    /// entitlement surface must refresh uniformly - the primary, organization
    /// and personal identities all drop their own cached lease and only EXACTLY
    /// their respective holder lease is merged back. TheServer's link API
    /// contract stays unchanged; this is purely the client refresh strategy.
    /// </summary>
    public async Task<LicenseStatus> DiscardCachedLeaseAsync(CancellationToken ct = default)
    {
        // Both leases are discarded whatever the connection state. Only the merge depends on it.
        var primary = await _primary.DiscardCachedLeaseAsync(ct).ConfigureAwait(false);
        var personal = await _ownPro.DiscardCachedLeaseAsync(ct).ConfigureAwait(false);
        return await RefreshConnectedAsync().ConfigureAwait(false)
            ? LicenseStatusMerge.Merge(primary, personal)
            : primary;
    }

    private async Task<bool> RefreshConnectedAsync()
    {
        await _appState.EnsureInitializedAsync().ConfigureAwait(false);
        // Assigning inside the return keeps Current consistent with the answer just given.
        return _connected = ServerConnection.IsConnected(_appState.Settings);
    }
}
