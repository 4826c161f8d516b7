using GalneRen.Client.Core;
using GalneRen.App.Services;
using GalneRen.App.Services.OwnPro;
using GalneRen.Licensing.Contracts;
using GalneRen.Server.Contracts;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>One read-model for every PRO surface (LICENSING.md A 17).</summary>
/// <param name="Server">Installation-wide licensing status (LICENSING.md A 14). Not user-dependent.</param>
/// <param name="Effective">Own-PRO gate result.</param>
/// <param name="Personal">The slot a personal purchase can land on — the local one offline, the
/// own-PRO personal slot while connected.</param>
/// <param name="PersonalUserId">Null while the identity is unresolvable (transport failure or
/// deleted account).</param>
/// <param name="Billing">Null until an identity exists.</param>
/// <param name="OwnProLinkOffered">True when a connected client may purchase personally, its
/// personal slot is premium and the organisation has no own PRO yet.</param>
public sealed record ProAccountSnapshot(
    bool Connected,
    LicensingStatusResponse? Server,
    ProPurchaseAvailability Availability,
    LicenseStatus Effective,
    LicenseStatus Personal,
    Guid? PersonalUserId,
    bool IdentityUnavailable,
    bool IdentityDeleted,
    ProStatusResponse? Billing,
    bool OwnProLinkOffered,
    string? OwnProLinkError);

/// <summary>Pro account read-model for every PRO surface (LICENSING.md A 17): organisation
/// switch, vendor identity, personal status, CheckoutSession, Portal and recovery.</summary>
public sealed class DesktopProAccount
{
    private readonly AppState _appState;
    private readonly ILicenseService _license;
    private readonly LicenseService _primary;
    private readonly OwnProLicense _ownPro;
    private readonly OwnProCoordinator _coordinator;
    private readonly StandaloneUserIdentityProvider _standalone;
    private readonly IProBillingService _billing;
    private readonly IStandaloneRecoveryService _recovery;

    public DesktopProAccount(AppState appState, ILicenseService license, LicenseService primary,
        OwnProLicense ownPro, OwnProCoordinator coordinator, StandaloneUserIdentityProvider standalone,
        IProBillingService billing, IStandaloneRecoveryService recovery)
    {
        _appState = appState;
        _license = license;
        _primary = primary;
        _ownPro = ownPro;
        _coordinator = coordinator;
        _standalone = standalone;
        _billing = billing;
        _recovery = recovery;
    }

    /// <summary>Raised after a recovery, an own-PRO link or an explicit <see cref="RaiseChanged"/>.</summary>
    public event Action? Changed;

    /// <summary>
    /// Reads the current settings every time, so a connection switch shows up without rebuilding
    /// this singleton.
    /// </summary>
    public bool IsConnected => DesktopLicensingRegistration.IsConnected(_appState.Settings);

    /// <summary>True when a connected client's purchase rule does not allow a personal purchase
    /// (LICENSING.md A 14).</summary>
    public async Task<bool> UpsellIsManagedAsync(CancellationToken ct = default)
    {
        // Settings must be loaded before IsConnected reads them.
        await _appState.EnsureInitializedAsync();
        if (!IsConnected) return false;
        LicensingStatusResponse? server = null;
        // A failed refresh leaves server null, and Evaluate treats that as
        // OrganizationUnreachable, so the upsell counts as managed. Cancellation still propagates.
        try { server = await _coordinator.RefreshServerStatusAsync(ct); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
        // Passes true because the offline case has already returned false.
        return DesktopPurchasePolicy.UpsellIsManaged(true, server);
    }

    /// <summary>
    /// Builds the snapshot without throwing for partial failures. Each failing part becomes a null
    /// or a flag; only cancellation escapes. With ensureIdentity false, an identity is never
    /// created.
    /// </summary>
    public async Task<ProAccountSnapshot> LoadAsync(bool ensureIdentity, CancellationToken ct = default)
    {
        await _appState.EnsureInitializedAsync();
        bool connected = IsConnected;

        LicensingStatusResponse? server = null;
        if (connected)
        {
            // Status failures leave server null, which the policy reports as
            // OrganizationUnreachable.
            try { server = await _coordinator.RefreshServerStatusAsync(ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
        }

        var availability = DesktopPurchasePolicy.Evaluate(connected, server);

        // Resolve first; an identity is only created when asked for.
        Guid? userId = null;
        bool unavailable = false, deleted = false;
        // A transport failure sets unavailable, which also skips the creation attempt below.
        try { userId = (await _standalone.GetCurrentAsync(ct))?.UserId; }
        catch (Exception ex) when (ex is not OperationCanceledException) { unavailable = true; }

        // Create only when requested, a personal purchase is allowed and the user did not delete it.
        if (userId is null && !unavailable && ensureIdentity && availability == ProPurchaseAvailability.Allowed)
        {
            // The deletion check runs only when creation would otherwise happen, so deleted stays
            // false on every other path.
            deleted = await _standalone.WasDeletedByUserAsync(ct);
            if (!deleted)
            {
                try { userId = (await _standalone.EnsureCreatedAsync(ct)).Item1.UserId; }
                catch (Exception ex) when (ex is not OperationCanceledException) { unavailable = true; }
            }
        }

        LicenseStatus effective;
        // If the refresh fails, this falls back to the current status, and failing that to
        // None("provider.unavailable"). The snapshot always carries an effective status.
        try { effective = await _license.RefreshAsync(false, ct); }
        catch (Exception ex) when (ex is not OperationCanceledException) { effective = await SafeStatusAsync(ct); }

        // While connected the personal slot is the own-PRO one; offline it is the primary one.
        var personal = connected ? _ownPro.Current : _primary.Current;

        ProStatusResponse? billing = null;
        // Billing is queried only with an identity, an allowed purchase and an identity on the
        // slot. A failed query leaves it null.
        if (userId is not null && availability == ProPurchaseAvailability.Allowed && personal.HasIdentity)
        {
            try { billing = await _billing.GetStatusAsync(ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
        }

        // The property pattern is false for a null server, so an unreachable organisation never
        // offers the link.
        bool linkOffered = connected
            && availability == ProPurchaseAvailability.Allowed
            && personal.PremiumActive
            && server is { OwnProActive: false };

        // The link error is reported only while the link is offered; otherwise it is null.
        return new ProAccountSnapshot(
            connected,
            server,
            availability,
            effective,
            personal,
            userId,
            unavailable,
            deleted,
            billing,
            linkOffered,
            linkOffered ? _coordinator.LastLinkError : null);
    }

    public async Task<string> StartCheckoutAsync(string interval, CancellationToken ct = default)
    {
        // The identity is created and the slot refreshed first so billing has an identity to
        // charge. A null session is reported as 401 identity.invalid.
        await _standalone.EnsureCreatedAsync(ct);
        await RefreshPersonalAsync(ct);

        var session = await _billing.StartCheckoutAsync(interval, ct)
            ?? throw new LicensingApiException(401, "identity.invalid", "No personal licence identity on this device.");
        return session.CheckoutUrl;
    }

    public async Task<ProPortalResponse> CreatePortalSessionAsync(CancellationToken ct = default)
        => await _billing.CreatePortalSessionAsync(ct)
           ?? throw new LicensingApiException(401, "identity.invalid", "No personal licence identity on this device.");

    public async Task<ProStatusResponse?> TryGetBillingStatusAsync(CancellationToken ct = default)
    {
        try { return await _billing.GetStatusAsync(ct); }
        catch (Exception ex) when (ex is not OperationCanceledException) { return null; }
    }

    /// <summary>Rebinds this device to the recovered identity. Raises <see cref="Changed"/> so
    /// every surface binds the new identity.</summary>
    public async Task<(Guid UserId, string Authorization)> RecoverAsync(
        Guid userId, string recoveryCode, CancellationToken ct = default)
    {
        // Only the code is trimmed; the user id is passed as given.
        var identity = await _standalone.RecoverAsync(userId, recoveryCode.Trim(), ct);
        // Adopt the recovered identity's licence now; on a failure the next refresh adopts it.
        try { await RefreshPersonalAsync(ct, force: true); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
        // Raised even when the refresh above failed, because the identity has changed either way.
        Changed?.Invoke();
        // A missing enrolment authorization is returned as an empty string, never null.
        return (identity.UserId, identity.EnrollmentAuthorization ?? string.Empty);
    }

    public Task<RecoveryCodeCheck> CheckRecoveryCodeAsync(CancellationToken ct = default)
        => _recovery.CheckAsync(ct);

    /// <summary>A rotate "device.not_found" means the cached device id is stale — refresh the
    /// enrolment and retry once (LICENSING.md A 11).</summary>
    public async Task<string> RotateRecoveryCodeAsync(CancellationToken ct = default)
    {
        // Only device.not_found is retried, and only once. A second failure, or any other code,
        // propagates.
        try { return await _recovery.RotateAsync(ct); }
        catch (LicensingApiException ex) when (ex.Code == "device.not_found")
        {
            await RefreshPersonalAsync(ct);
            return await _recovery.RotateAsync(ct);
        }
    }

    public async Task<bool> PersonalProActiveAsync(CancellationToken ct = default)
        => (await RefreshPersonalAsync(ct)).PremiumActive;

    /// <summary>Activates the organisation's own licence onto this device and raises
    /// <see cref="Changed"/> so every PRO surface updates.</summary>
    public async Task<bool> LinkOwnProAsync(CancellationToken ct = default)
    {
        // Offline there is no organisation to link, so this returns false without raising Changed.
        if (!IsConnected) return false;
        // explicitRequest: true: the user asked to link, so an unauthorized link request may be sent.
        bool linked = await _coordinator.EnsureLinkedAsync(explicitRequest: true, ct);
        try { await _license.RefreshAsync(forceProviderRefresh: false, ct); }
        catch (Exception ex) when (ex is not OperationCanceledException) { }
        // Raised whether or not linking succeeded, so surfaces can show LastLinkError.
        Changed?.Invoke();
        return linked;
    }

    public string? LastLinkError => _coordinator.LastLinkError;

    /// <summary>For actions whose own outcome (success or failure) depends on this account's
    /// state — e.g. restoring a purchase — so the whole PRO surface re-renders once.</summary>
    public void RaiseChanged() => Changed?.Invoke();

    /// <summary>Refreshes the personal slot — the own-PRO one while connected, the local one
    /// offline.</summary>
    /// <returns>The refreshed personal slot.</returns>
    private async Task<LicenseStatus> RefreshPersonalAsync(CancellationToken ct, bool force = false)
    {
        await _appState.EnsureInitializedAsync();
        if (IsConnected)
        {
            var personal = await _ownPro.RefreshAsync(force, ct);
            // Re-read the gate so it picks up the refreshed personal slot; failures keep what
            // OwnPro just gave us.
            try { await _license.GetStatusAsync(ct); }
            catch (Exception ex) when (ex is not OperationCanceledException) { }
            return personal;
        }
        // Offline, the refresh goes through the composite, and then the primary slot it updated is
        // read.
        await _license.RefreshAsync(force, ct);
        return _primary.Current;
    }

    private async Task<LicenseStatus> SafeStatusAsync(CancellationToken ct)
    {
        try { return await _license.GetStatusAsync(ct); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        { return LicenseStatus.None("provider.unavailable"); }
    }
}
