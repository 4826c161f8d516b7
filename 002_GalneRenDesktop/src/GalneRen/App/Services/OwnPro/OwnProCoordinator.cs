using GalneRen.App.Services.Sync;
using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;
using GalneRen.Server.Contracts;
using GalneRen.Sync.Client;
using Microsoft.Extensions.Logging;
namespace GalneRen.App.Services.OwnPro;
/// <summary>
/// Keeps server-connected installations on their authenticated server
/// OwnChecker and links as a personal holder only after a server proof and
/// explicit server authorisation. The only OwnProLicense service is launched
/// from the personal profile - no new licence fields.
/// </summary>
public sealed class OwnProCoordinator : IOwnProLinkGate
{
    private readonly AppState _appState;
    private readonly ServerApiClientFactory _factory;
    private readonly OwnProLicense _ownPro;
    private readonly ILogger<OwnProCoordinator> _logger;
    /// <summary>
    /// Serialises EnsureLinkedAsync, so concurrent callers can't both send a link request.
    /// RefreshServerStatusAsync called directly is not gated.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    public OwnProCoordinator(
        AppState appState,
        ServerApiClientFactory factory,
        OwnProLicense ownPro,
        ILogger<OwnProCoordinator> logger)
    {
        _appState = appState;
        _factory = factory;
        _ownPro = ownPro;
        _logger = logger;
    }

    /// <summary>The current TheServer decision, or <c>null</c> when not connected.</summary>
    public LicensingStatusResponse? ServerStatus { get; private set; }

    /// <summary>
    /// The last rejection the server returned on a link attempt (e.g.
    /// <c>missing_share_info</c>), so the UI can guide the user precisely
    /// instead of a bare "already linked" refusal. <c>null</c> when the last
    /// attempt succeeded or none was made.
    /// </summary>
    public string? LastLinkError { get; private set; }

    /// <summary>
    /// True when a Pro link through TheServer can actually succeed: the server
    /// enforces, this installation holds no server share, OwnChecker is on,
    /// and <c>own_workspace_requires_client</c> is off.
    /// </summary>
    public bool OwnProUsable =>
        ServerStatus is { LicensingEnabled: true, HasSeat: false, OwnProAllowed: true };

    /// <summary>
    /// Reads the server's licensing status. Called after every established
    /// pairing, every server-data-authorisation change and every status
    /// refresh - the status is never cached locally.
    /// </summary>
    public async Task<LicensingStatusResponse?> RefreshServerStatusAsync(CancellationToken ct = default)
    {
        if (!await IsConnectedAsync())
        {
            // Clearing the status makes OwnProUsable false as soon as the workspace disconnects.
            ServerStatus = null;
            return null;
        }
        var client = _factory.Create();
        // With no client the previous status is returned unchanged rather than cleared.
        if (client is null)
            return ServerStatus;
        try
        {
            // On failure ServerStatus keeps its last value. Cancellation propagates to the caller.
            ServerStatus = await client.GetLicensingStatusAsync(ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogInformation("Own Pro: licensing status unavailable ({Reason}).", ex.GetType().Name);
        }
        return ServerStatus;
    }

    /// <summary>
    /// True when the personally linked Pro lease is currently usable as the
    /// OwnChecker. Proactive, confidentiality and encrypted marketing capabilities
    /// never count: OwnChecker is exclusively ManagedActivity + ManagedGroupware,
    /// provider-neutral. A locally expired lease is no local-lock decision
    /// either way - the server is re-asked per request.
    /// </summary>
    public bool PersonalProActive
        => _ownPro.Current.Has(LicenseFeature.OwnChecker);

    /// <summary>
    /// Ensures this installation holds the personally linked Pro lease when it
    /// may eligibly link one - a <b>best-effort convenience layer</b>, never a
    /// gate. Linking happens automatically only when the server says so;
    /// TheServer needs no changes when the device already has a valid
    /// ManagedActivity/ManagedGroupware lease, can't reach the licensing service, or
    /// returns any other error: the call then simply yields <c>false</c> and leaves the
    /// organisational world untouched. Never blocks the caller on failure.
    /// </summary>
    public Task<bool> EnsureLinkedAsync(CancellationToken ct = default)
        => EnsureLinkedAsync(explicitRequest: false, ct);

    /// <summary>
    /// <paramref name="explicitRequest"/>
    /// is true only when the user pressed "Request / link now" - the sole
    /// path that may hand the server an unauthorized link request. Ambient
    /// recheck/refresh flows keep the default <c>false</c> (pure no-op when
    /// not authorized). Account identity is NEVER part of this decision.
    /// </summary>
    public async Task<bool> EnsureLinkedAsync(bool explicitRequest, CancellationToken ct = default)
    {
        await _gate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            var status = await RefreshServerStatusAsync(ct).ConfigureAwait(false);
            if (status is null || !status.LicensingEnabled)
                return false;                        // server not connected / no enforcement
            // A seat is checked before OwnProAllowed, so a seat covers the device even when Pro
            // links are forbidden.
            if (status.HasSeat)
                return true;                         // organisational world covers the device
            if (!status.OwnProAllowed)
                return false;                        // server forbids a Pro link entirely
            if (status.OwnProActive)
                return true;                         // already linked earlier this session
            // The personal lease is refreshed before any link request. Without a lease that has
            // OwnChecker, no server call is made.
            if (!(await _ownPro.RefreshAsync(ct: ct).ConfigureAwait(false)).Has(LicenseFeature.OwnChecker))
                return false;                        // not linked yet and no valid personal lease
            var client = _factory.Create();
            if (client is null)
                return false;
            try
            {
                // The server issues the canonical fflicense URL in a
                // server-domain, server-bound, client-signed request;
                // this client never substitutes a default for it.
                var request = await client.RequestProLinkAsync(ct).ConfigureAwait(false);
                var issuerUri = Uri.TryCreate(
                    request.FflicenseBaseUri, UriKind.Absolute, out var parsedIssuer) ? parsedIssuer : null;
                await _ownPro.LinkAsync(request.LinkRequest, issuerUri!, explicitRequest, ct).ConfigureAwait(false);
                LastLinkError = null;
            }
            catch (LicensingApiException ex)
            {
                // Only licensing API errors record a code. Other failures leave LastLinkError as
                // it was.
                LastLinkError = ex.Code;
                _logger.LogWarning("Own Pro: linking failed ({Code}).", ex.Code);
                return false;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning("Own Pro: linking failed ({Reason}).", ex.GetType().Name);
                return false;
            }
            // Re-read rather than trusting the just-issued proof: the
            // server must have accepted the link for the status to change.
            status = await RefreshServerStatusAsync(ct).ConfigureAwait(false);
            // If this re-read fails, the earlier ServerStatus is returned. A null status counts as
            // not linked.
            return status?.OwnProActive ?? false;
        }
        finally { _gate.Release(); }
    }

    private async Task<bool> IsConnectedAsync()
    {
        await _appState.EnsureInitializedAsync().ConfigureAwait(false);
        return ServerConnection.IsConnected(_appState.Settings);
    }
}
