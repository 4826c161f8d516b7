using GalneRen.Client.Core;
using GalneRen.Core.Abstractions.Export;
using GalneRen.Core.Domain;
using GalneRen.Core.Domain.Export;
using GalneRen.Licensing.Contracts;
using GalneRen.Sync.Client;
using Microsoft.Extensions.Logging;

namespace GalneRen.App.Services;

/// <summary>Locks the workspace into standalone when its licence ends.</summary>
public sealed class LicenseEnforcer
{
    private readonly ILicenseService _license;
    private readonly IAuthenticationService _auth;
    private readonly IServerProfileService _profiles;
    private readonly ISyncScopeManager _syncScope;
    private readonly AppState _appState;
    private readonly ILogger<LicenseEnforcer> _logger;
    private readonly IEnumerable<IServerExportProfileStore> _serverExportProfiles;
    private readonly IOwnProLinkGate? _ownPro;

    /// <summary>
    /// Both optional dependencies may be absent. Without export stores the teardown loop does
    /// nothing. Without a link gate, a licence the earlier checks don't accept always ends as
    /// Blocked.
    /// </summary>
    public LicenseEnforcer(
        ILicenseService license,
        IAuthenticationService auth,
        IServerProfileService profiles,
        ISyncScopeManager syncScope,
        AppState appState,
        ILogger<LicenseEnforcer> logger,
        IEnumerable<IServerExportProfileStore>? serverExportProfiles = null,
        IOwnProLinkGate? ownPro = null)
    {
        _license = license;
        _auth = auth;
        _profiles = profiles;
        _syncScope = syncScope;
        _appState = appState;
        _logger = logger;
        _serverExportProfiles = serverExportProfiles ?? [];
        _ownPro = ownPro;
    }

    /// <summary>
    /// Unconditionally de-registers the device from the server and returns
    /// the workspace to standalone. Called after the server hard-deleted
    /// this device (the tombstone-GC path), where the license probe can
    /// never again surface the structured rejection code and the passive
    /// 401 path would throw away the pending migration's receipt handshake.
    /// Must run before the next <see cref="SyncManager.RunPendingImportAsync"/>.
    /// </summary>
    public Task LockRemoteAccessAsync(CancellationToken ct = default)
        => DisconnectAsync(ServerBindingState.Revoked, ct);

    /// <summary>
    /// Probes the licence and locks the workspace out of sync on a definitive
    /// rejection. <paramref name="forceProviderRefresh"/> bypasses the HWID
    /// cache - used by the explicit Refresh button and by the post-sign-in
    /// re-bind, where sync must never be decided on a possibly stale verdict.
    /// </summary>
    public async Task<LicenseGateResult> EnforceAsync(bool forceProviderRefresh, CancellationToken ct = default)
    {
        // Settings must be loaded before ServerBaseUrl is read. Otherwise the constructor
        // defaults, which have no URL, would pass as standalone.
        await _appState.EnsureInitializedAsync();
        if (string.IsNullOrEmpty(_appState.Settings.ServerBaseUrl))
            return LicenseGateResult.Ok;

        LicenseStatus status;
        try
        {
            // Every exception here, including cancellation, yields Ok with nothing torn down. A
            // failed probe is never grounds to disconnect.
            status = await _license.RefreshAsync(forceProviderRefresh, ct);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("License enforcement check failed ({Reason}); deferring to server-side enforcement.", ex.GetType().Name);
            return LicenseGateResult.Ok;
        }

        switch (status.Error)
        {
            // A revoked device is saved as Revoked and an over-limit one as None. Both paths
            // clear the URL, device id and user id.
            case "device.revoked":
                await DisconnectAsync(ServerBindingState.Revoked, ct);
                return LicenseGateResult.DeviceRevoked;
            case "device.limit_reached":
                await DisconnectAsync(ServerBindingState.None, ct);
                return LicenseGateResult.DeviceLimitReached;
        }
        // Any other error code is only logged and falls through to the checks below.
        if (!string.IsNullOrEmpty(status.Error))
            _logger.LogWarning("License check returned {Code}.", status.Error);

        // An unreachable licensing service is not evidence of a lapsed licence.
        // Keep the current authenticated local state; the server enforces again
        // on the next real sync request rather than locking during a blip.
        if (status.Error == "provider.unavailable" || !status.HasIdentity)
            return LicenseGateResult.Ok;

        // Client-side only: a locally expired MANAGED_CONFIDENTIALITY lease is
        // NO decision to lock the workspace. The server holds the entitlement,
        // re-checks the device on every authenticated request and is the sole
        // authority for actual confidentiality routing. Touching settings,
        // worklist or case rows from this entitlement would be the same
        // local-lock anti-pattern this forbids.
        if (status.Has(LicenseFeature.ManagedConfidentiality))
            return LicenseGateResult.Ok;

        // ManagedActivity itself is not complete client access. The OwnChecker
        // only closes a missing ManagedActivity/ManagedGroupware hole for OWN
        // client workspaces and never treats a confidentiality-only lease as cover.
        var linked = _ownPro is not null && await _ownPro.EnsureLinkedAsync(ct);
        // Blocked is returned without touching settings or the server binding. Any lockout is left
        // to the caller.
        return linked ? LicenseGateResult.Ok : LicenseGateResult.Blocked;
    }

    /// <summary>
    /// The Settings instance is changed in place, so readers of AppState.Settings see the new
    /// binding before the save finishes. Each teardown step has its own catch, so one failing step
    /// never skips the rest.
    /// </summary>
    private async Task DisconnectAsync(ServerBindingState finalState, CancellationToken ct)
    {
        var settings = _appState.Settings;
        settings.ServerBinding = finalState;
        settings.ServerBaseUrl = null;
        settings.ServerDeviceId = null;
        settings.ServerDeviceRebindPending = false;
        settings.ServerUserId = null;
        // A save failure propagates before any teardown runs. The in-memory settings have already
        // changed by then.
        await _appState.SaveSettingsAsync(settings);
        // Cancellation during reset or logout is swallowed like any other error, and teardown
        // continues.
        try { await _syncScope.ResetAsync(ct); }
        catch (Exception ex) { LogSuppressed(ex); }
        try { await _auth.LogoutAsync(ct); }
        catch (Exception ex) { LogSuppressed(ex); }
        try { await _profiles.SetStandaloneAsync(); }
        catch (Exception ex) { LogSuppressed(ex); }
        // The server's workflow branch set is gone with it - the branch picker
        // must not offer branches from the now-disconnected server, in any tab.
        foreach (var store in _serverExportProfiles)
        {
            try { store.SetServerProfiles(Array.Empty<ExportProfile>()); }
            catch (Exception ex) { LogSuppressed(ex); }
        }
    }

    /// <summary>
    /// This method is static, so it writes to Trace instead of the injected logger. Only the
    /// exception type and message are recorded.
    /// </summary>
    private static void LogSuppressed(Exception ex)
    {
        System.Diagnostics.Trace.WriteLine(
            $"[LicenseEnforcer] suppressed teardown error: {ex.GetType().Name}: {ex.Message}");
    }
}

/// <summary>
/// Supplies the organisation identity from the server's licensing assertion and caches it for
/// offline use. Without a server URL it delegates to the standalone provider.
/// </summary>
public sealed class ServerBackedUserIdentityProvider : IUserIdentityProvider
{
    private readonly AppState _appState;
    private readonly IAccessTokenProvider _tokens;
    private readonly ISecureKeyValueStore _store;
    private readonly StandaloneUserIdentityProvider _standalone;
    private readonly ILogger<ServerBackedUserIdentityProvider> _logger;

    private const string OrgUserIdKey = "ffl.org.user.id";
    private const string OrgIdKey = "ffl.org.id";
    // Issuer is server_settings-controlled (EffectiveFflicenseBaseUri),
    // never a build constant - a dev server's own licensing instance
    // must be reachable straight after sign-in.
    private const string OrgLicensingUriKey = "ffl.org.licensing.uri";

    /// <summary>
    /// In Server mode the app never holds a signing key - the user
    /// id comes from TheServer's licensing assertion. The id is cached in the
    /// local KV store once a connection has run, so edit/comment/assignment
    /// flows keep working for a cached organization member while offline.
    /// </summary>
    public ServerBackedUserIdentityProvider(
        AppState appState, IAccessTokenProvider tokens, ISecureKeyValueStore store,
        StandaloneUserIdentityProvider standalone,
        ILogger<ServerBackedUserIdentityProvider> logger)
    {
        _appState = appState;
        _tokens = tokens;
        _store = store;
        _standalone = standalone;
        _logger = logger;
    }

    public async Task<UserIdentity?> GetCurrentAsync(CancellationToken ct = default)
    {
        await _appState.EnsureInitializedAsync();
        var baseUrl = _appState.Settings.ServerBaseUrl?.Trim().TrimEnd('/');
        if (string.IsNullOrEmpty(baseUrl))
            return await _standalone.GetCurrentAsync(ct);

        // Only a fully registered workspace (confirmed device binding) is a
        // server organization member; a Locked/PendingRebind state must not
        // masquerade as identity - the composed provider falls through to
        // the standalone (personal) identity instead.
        if (_appState.Settings.ServerBinding != ServerBindingState.Bound)
            return null;

        try
        {
            // Without an access token no request is made and the cached identity is used. A fresh
            // assertion overwrites both ids. An empty licensing URI leaves the previously cached
            // one in place.
            if (!string.IsNullOrEmpty(await _tokens.GetAccessTokenAsync(ct)))
            {
                using var http = new System.Net.Http.HttpClient
                    { BaseAddress = new Uri(baseUrl + "/"), Timeout = TimeSpan.FromSeconds(20) };
                var assertion = await new GalneRen.Sync.Client.ServerApiClient(http, _tokens)
                    .GetLicensingAssertionAsync(ct);
                await _store.SetAsync(OrgUserIdKey, assertion.UserId.ToString("D"), ct);
                await _store.SetAsync(OrgIdKey, assertion.OrganizationId.ToString("D"), ct);
                if (!string.IsNullOrWhiteSpace(assertion.FflicenseBaseUri))
                    await _store.SetAsync(OrgLicensingUriKey, assertion.FflicenseBaseUri!, ct);
                return new UserIdentity(assertion.UserId, IdentitySource.Organization,
                    OrganizationId: assertion.OrganizationId, OrganizationAssertion: assertion.Assertion,
                    LicensingBaseUri: assertion.FflicenseBaseUri);
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a cancelled fetch, falls through to the cache reads below.
            _logger.LogWarning("Licensing assertion fetch failed ({Reason}); falling back to cached organization identity.", ex.GetType().Name);
        }

        // Offline fallback: reuse the cached organization identity.
        var cachedUser = await _store.GetAsync(OrgUserIdKey, ct);
        var cachedOrg = await _store.GetAsync(OrgIdKey, ct);
        var cachedLicensing = await _store.GetAsync(OrgLicensingUriKey, ct);
        // Both ids must parse as GUIDs. The licensing URI may be null. A cached identity carries
        // no OrganizationAssertion.
        if (Guid.TryParse(cachedUser, out var uid) && Guid.TryParse(cachedOrg, out var oid))
            return new UserIdentity(uid, IdentitySource.Organization, OrganizationId: oid,
                LicensingBaseUri: cachedLicensing);

        return null;
    }

    public async Task<UserIdentity?> TryReplaceInvalidIdentityAsync(UserIdentity invalid, CancellationToken ct = default)
    {
        await _appState.EnsureInitializedAsync();
        // Only a workspace with no server URL may replace an invalid identity. Connected
        // workspaces get null.
        if (!string.IsNullOrEmpty(_appState.Settings.ServerBaseUrl?.Trim()))
            return null;
        return await _standalone.TryReplaceInvalidIdentityAsync(invalid, ct);
    }

    /// <summary>
    /// After this the offline fallback has nothing to return, so GetCurrentAsync yields null until
    /// the next successful assertion fetch.
    /// </summary>
    public async Task ClearOrganizationCacheAsync(CancellationToken ct = default)
    {
        await _store.RemoveAsync(OrgUserIdKey, ct);
        await _store.RemoveAsync(OrgIdKey, ct);
        await _store.RemoveAsync(OrgLicensingUriKey, ct);
    }
}
