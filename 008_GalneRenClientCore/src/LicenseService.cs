/*
 * Computes the license status of the current identity, and keeps the latest result in Current for
 * all callers. GetStatusAsync only reads the cached lease. RefreshAsync contacts the backend in
 * this order: resolve the identity, choose the endpoint, check that the server is compatible, load
 * or create the device key, then validate (registering the device first when the server does not
 * know it). It then evaluates grace from the lease's issue time and saves or clears the cache.
 * Failures split two ways: hard rejection codes clear the cache, while unavailable, unclassified,
 * transport and timeout failures fall back to a cached lease that matches the identity.
 */
using System.Net.Http;
using GalneRen.Licensing.Contracts;
using GalneRen.Licensing.Core;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace GalneRen.Client.Core;

/// <summary>
/// Orchestrates authenticated license status from a platform identity through
/// device registration, a server challenge, a signed validation request and a
/// confidentiality-protected lease cache.
/// </summary>
public sealed class LicenseService : ILicenseService
{
    /// <summary>
    /// Matched exactly with ordinal comparison. The IsProviderUnavailable catch is tested first, so
    /// a listed code that arrives with a status of 500 or above falls back to the cache instead of
    /// clearing it.
    /// </summary>
    private static readonly string[] HardRejectionCodes =
    [
        "device.revoked",
        "license.revoked",
        "user.disabled",
        "subscription.expired",
        "identity.invalid",
        "identity.recovery_failed",
        "assertion.invalid",
        "assertion.required",
        "organization.invalid",
        "organization.subscription_inactive",
        "organization.forbidden",
        "installation.invalid",
    ];

    private readonly LicensingApiClient _api;
    private readonly IUserIdentityProvider _identityProvider;
    private readonly IDeviceKeyStore _deviceKeys;
    private readonly ILicenseCache _cache;
    private readonly TimeProvider _clock;
    private readonly IOptions<LicensingClientOptions> _options;
    private readonly ILogger<LicenseService> _logger;

    public LicenseService(
        LicensingApiClient api,
        IUserIdentityProvider identityProvider,
        IDeviceKeyStore deviceKeys,
        ILicenseCache cache,
        TimeProvider clock,
        IOptions<LicensingClientOptions> options,
        ILogger<LicenseService> logger)
    {
        _api = api;
        _identityProvider = identityProvider;
        _deviceKeys = deviceKeys;
        _cache = cache;
        _clock = clock;
        _options = options;
        _logger = logger;
        // Until the first call completes, Current reports that there is no identity.
        Current = LicenseStatus.NoIdentity();
    }

    public LicenseStatus Current { get; private set; }

    public async Task<LicenseStatus> GetStatusAsync(CancellationToken ct = default)
    {
        var identity = await _identityProvider.GetCurrentAsync(ct);
        if (identity is null)
        {
            return Current = LicenseStatus.NoIdentity();
        }

        var cached = await _cache.LoadAsync(ct);
        // A cached lease is used only when it belongs to this identity; otherwise the identity is
        // known but unlicensed. It is marked offline because no server was contacted.
        Current = cached is not null && LeaseMatchesIdentity(cached.Lease, identity)
            ? FromLease(cached.Lease, cached.Grace, offline: true)
            : LicenseStatus.None();
        return Current;
    }

    public async Task<LicenseStatus> DiscardCachedLeaseAsync(CancellationToken ct = default)
    {
        await _cache.ClearAsync(ct);
        // HasIdentity is taken from the previous Current rather than queried again, so this method
        // does no identity lookup.
        return Current = Current.HasIdentity ? LicenseStatus.None() : LicenseStatus.NoIdentity();
    }

    public async Task<LicenseStatus> RefreshAsync(bool forceProviderRefresh = false, CancellationToken ct = default)
    {
        UserIdentity? identity;
        try
        {
            identity = await _identityProvider.GetCurrentAsync(ct);
            if (identity is null)
            {
                return Current = LicenseStatus.NoIdentity();
            }

            // Sets or clears the override on the shared API client before any request in this
            // refresh, so a previous identity's endpoint cannot carry over.
            ApplyLicensingEndpoint(identity);
            var info = await _api.GetServerInfoAsync(ct);
            if (!info.Compatible)
            {
                // An incompatible server is handled like an unreachable one: a matching cached
                // lease, or None("provider.unavailable").
                return await OfflineFallbackAsync(identity, ct);
            }

            var device = await _deviceKeys.GetOrCreateAsync(ct);
            var response = await ValidateOrRegisterAsync(identity, device, forceProviderRefresh, ct);
            var now = _clock.GetUtcNow();
            // Grace is measured from the lease's IssuedAtUtc against the local clock, not from
            // when the response arrived.
            var grace = GraceEvaluator.Evaluate(response.Lease.IssuedAtUtc, now);

            if (grace.Level == GraceLevel.Expired)
            {
                // Clear the lease for anonymous devices, and one delivered for a
                // different or not-yet-resolved identity. A matching stale profile
                // keeps its transport-independent proof for offline fallback.
                if (identity.Source != IdentitySource.Organization
                    || response.Lease.OrganizationId != identity.OrganizationId)
                {
                    await _cache.ClearAsync(ct);
                }
                // Returns None with no error code, whether or not the cache was kept.
                return Current = LicenseStatus.None();
            }

            // Stores the raw token together with the server's verification keys, so a later
            // offline load can check the lease.
            await _cache.SaveAsync(response.LeaseToken, info.VerificationKeys, ct);
            return Current = FromLease(response.Lease, grace, offline: false);
        }
        catch (LicensingApiException exception) when (exception.IsProviderUnavailable)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, exception, "License refresh could not reach the backend; falling back to the cached lease.");
            // The identity is fetched again because the local variable is not definitely assigned
            // in a catch block.
            return await OfflineFallbackAsync(await _identityProvider.GetCurrentAsync(ct), ct);
        }
        catch (LicensingApiException exception) when (HardRejectionCodes.Contains(exception.Code, StringComparer.Ordinal))
        {
            // A definitive rejection removes the lease and reports its code in the status.
            await _cache.ClearAsync(ct);
            return Current = LicenseStatus.None(exception.Code);
        }
        catch (LicensingApiException exception)
        {
            // Unclassified 409/422 or another soft rejection: a still-offline
            // client keeps its cached premium access (bounded by the grace window).
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, exception, "License refresh rejected with an unclassified code; falling back to the cached lease.");
            return await OfflineFallbackAsync(await _identityProvider.GetCurrentAsync(ct), ct);
        }
        catch (HttpRequestException exception)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, exception, "License refresh failed at the transport level; falling back to the cached lease.");
            return await OfflineFallbackAsync(await _identityProvider.GetCurrentAsync(ct), ct);
        }
        catch (TaskCanceledException) when (!ct.IsCancellationRequested)
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, "License refresh timed out; falling back to the cached lease.");
            return await OfflineFallbackAsync(await _identityProvider.GetCurrentAsync(ct), ct);
        }
    }

    private void ApplyLicensingEndpoint(UserIdentity identity)
    {
        // The Flutter standalone backend serves exactly the v1 contract the
        // base client already uses, so standalone identities always call it.
        if (identity.Source != IdentitySource.Organization || string.IsNullOrWhiteSpace(identity.LicensingBaseUri))
        {
            _api.BaseUriOverride = null;
            return;
        }

        // Accepts an absolute https URI, or http only when the debug endpoint override is enabled.
        if (!Uri.TryCreate(identity.LicensingBaseUri, UriKind.Absolute, out var licensingUri)
            || (licensingUri.Scheme != Uri.UriSchemeHttps
                && !(licensingUri.Scheme == Uri.UriSchemeHttp && _options.Value.AllowDebugEndpointOverride)))
        {
            Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, "License refresh: ignoring unusable licensing endpoint '{Uri}' from installation.", identity.LicensingBaseUri);
            _api.BaseUriOverride = null;
            return;
        }

        // The same debug-only loopback rewrite as the host client: emulators
        // cannot reach the host's 127.0.0.1 directly.
        if (_options.Value.AllowDebugEndpointOverride
            && _options.Value.DebugLoopbackHostRewrite is { Length: > 0 } debugHost
            && licensingUri.IsLoopback)
        {
            licensingUri = new UriBuilder(licensingUri) { Host = debugHost }.Uri;
        }

        _api.BaseUriOverride = licensingUri;
    }

    /// <summary>
    /// Registers at most once: if the second validate still fails, its exception propagates to
    /// RefreshAsync.
    /// </summary>
    private async Task<LicenseValidateResponse> ValidateOrRegisterAsync(
        UserIdentity identity,
        DeviceKeyInfo device,
        bool forceProviderRefresh,
        CancellationToken ct)
    {
        try
        {
            return await ValidateAsync(identity, device, forceProviderRefresh, ct);
        }
        catch (LicensingApiException exception) when (exception.Code == "device.not_found")
        {
            // Never create a device for an identity the userscript has since
            // switched away from (the validate call above would fail the user
            // lock anyway, but registering under the stale identity must not
            // happen at all).
            if (!await IdentityUnchangedAsync(identity, ct))
            {
                Microsoft.Extensions.Logging.LoggerExtensions.LogWarning(_logger, "License refresh: identity changed while refreshing; skipping device registration for the stale identity.");
                // Raised as provider.unavailable with status 503, so RefreshAsync falls back to
                // the cache rather than clearing it as a hard rejection.
                throw new LicensingApiException(503, "provider.unavailable", "Identity changed during refresh.");
            }

            await RegisterAsync(identity, device, ct);
            return await ValidateAsync(identity, device, forceProviderRefresh, ct);
        }
    }

    /// <summary>True when the current identity is still the one being refreshed.</summary>
    private async Task<bool> IdentityUnchangedAsync(UserIdentity identity, CancellationToken ct)
    {
        var current = await _identityProvider.GetCurrentAsync(ct);
        // Only Source and UserId are compared; an organization change under the same user id
        // counts as unchanged.
        return current is not null
            && current.Source == identity.Source
            && current.UserId == identity.UserId;
    }

    private async Task RegisterAsync(UserIdentity identity, DeviceKeyInfo device, CancellationToken ct)
    {
        // The register challenge carries the public-key fingerprint and the enrollment
        // authorization; the validate challenge carries neither.
        var publicKeyFingerprint = DeviceKeyFingerprint.TrySha256Hex(device.PublicKeyPem);
        var challenge = await _api.CreateChallengeAsync(new DeviceChallengeRequest(
            identity.UserId, device.DeviceRegistrationId.ToString("D"), "register",
            publicKeyFingerprint, identity.OrganizationAssertion, identity.EnrollmentAuthorization), ct);
        // Signing the server nonce with the device key proves possession of the key that is being
        // registered.
        var signature = await _deviceKeys.SignAsync(challenge.Nonce, ct);
        // A blank configured name is sent as null rather than as whitespace.
        var deviceName = string.IsNullOrWhiteSpace(_options.Value.DeviceName)
            ? null : _options.Value.DeviceName;

        await _api.RegisterDeviceAsync(new DeviceRegisterRequest(
            identity.UserId, device.DeviceRegistrationId, device.PublicKeyPem, _options.Value.Platform,
            _options.Value.AppVersion, deviceName, challenge.ChallengeId, signature,
            identity.OrganizationAssertion), ct);
    }

    private async Task<LicenseValidateResponse> ValidateAsync(
        UserIdentity identity,
        DeviceKeyInfo device,
        bool forceProviderRefresh,
        CancellationToken ct)
    {
        var challenge = await _api.CreateChallengeAsync(new DeviceChallengeRequest(
            identity.UserId, device.DeviceRegistrationId.ToString("D"), "validate", null,
            identity.OrganizationAssertion), ct);
        var signature = await _deviceKeys.SignAsync(challenge.Nonce, ct);
        // forceProviderRefresh is passed through to the server in the request.
        var request = new LicenseValidateRequest(
            identity.UserId, device.DeviceRegistrationId, challenge.ChallengeId, signature,
            _options.Value.AppVersion, forceProviderRefresh, identity.OrganizationAssertion);
        return await _api.ValidateAsync(request, ct);
    }

    private async Task<LicenseStatus> OfflineFallbackAsync(UserIdentity? identity, CancellationToken ct)
    {
        var cached = await _cache.LoadAsync(ct);
        // A null identity and a mismatched lease both produce None("provider.unavailable").
        return cached is not null && identity is not null && LeaseMatchesIdentity(cached.Lease, identity)
            ? FromLease(cached.Lease, cached.Grace, offline: true)
            : LicenseStatus.None("provider.unavailable");
    }

    private static bool LeaseMatchesIdentity(LicenseLease lease, UserIdentity identity)
        => lease.UserId == identity.UserId
            && (identity.Source != IdentitySource.Organization || lease.OrganizationId == identity.OrganizationId);

    /// <summary>
    /// Always reports an identity and no error; the plan and features come from the lease, and the
    /// timestamps from the grace evaluation.
    /// </summary>
    private static LicenseStatus FromLease(LicenseLease lease, GraceEvaluation grace, bool offline)
        => new(
            HasIdentity: true,
            Plan: lease.Plan,
            Features: lease.Features,
            Grace: grace.Level,
            WarningAtUtc: grace.WarningAtUtc,
            ExpiresAtUtc: grace.ExpiresAtUtc,
            Offline: offline,
            Error: null);
}
