using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Pro subscription service: signs device challenges and delegates to the
/// Licensing API for checkout, portal and status.
/// Challenges are bound to the subscribing user.
/// </summary>
public sealed class ProBillingService : IProBillingService
{
    private readonly LicensingApiClient _api;
    private readonly IUserIdentityProvider _identityProvider;
    private readonly IDeviceKeyStore _deviceKeys;

    public ProBillingService(
        LicensingApiClient api,
        IUserIdentityProvider identityProvider,
        IDeviceKeyStore deviceKeys)
    {
        _api = api;
        _identityProvider = identityProvider;
        _deviceKeys = deviceKeys;
    }

    /// <summary>
    /// The interval string is passed through unchecked; only the signed challenge gates the call.
    /// </summary>
    public async Task<ProCheckoutResponse?> StartCheckoutAsync(string interval,
        CancellationToken ct = default)
    {
        var signed = await SignAsync("pro_checkout", ct);
        // A guest or missing identity yields null, so the checkout never starts and no request is
        // sent.
        if (signed is not { } s) return null;

        return await _api.StartProCheckoutAsync(
            new ProCheckoutRequest(s.UserId, s.DeviceId, s.ChallengeId, s.Signature, interval), ct);
    }

    public async Task<ProPortalResponse?> CreatePortalSessionAsync(CancellationToken ct = default)
    {
        var signed = await SignAsync("pro_portal", ct);
        if (signed is not { } s) return null;

        return await _api.CreateProPortalSessionAsync(
            new ProBillingRequest(s.UserId, s.DeviceId, s.ChallengeId, s.Signature), ct);
    }

    public async Task<ProStatusResponse?> GetStatusAsync(CancellationToken ct = default)
    {
        var signed = await SignAsync("pro_status", ct);
        if (signed is not { } s) return null;

        return await _api.GetProStatusAsync(
            new ProBillingRequest(s.UserId, s.DeviceId, s.ChallengeId, s.Signature), ct);
    }

    /// <summary>
    /// Creates a user-bound challenge and signs its nonce. Returns null unless the caller
    /// is logged in with a real account — Pro subscriptions are never guest-bound.
    /// </summary>
    private async Task<SignedChallenge?> SignAsync(string purpose, CancellationToken ct)
    {
        var identity = await _identityProvider.GetCurrentAsync(ct);
        // Only account identities are accepted; any other source is refused before a device key is
        // created or a challenge requested.
        if (identity is null || identity.Source != IdentitySource.Standalone)
            return null;

        var device = await _deviceKeys.GetOrCreateAsync(ct);
        // The purpose string binds the challenge to one operation, so a signature made for status
        // cannot start a checkout.
        var challenge = await _api.CreateChallengeAsync(
            new DeviceChallengeRequest(identity.UserId, device.DeviceRegistrationId.ToString("D"), purpose), ct);

        // The nonce is signed with the device key; the challenge id travels alongside so the
        // server can match nonce and signature.
        var signature = await _deviceKeys.SignAsync(challenge.Nonce, ct);
        return new SignedChallenge(identity.UserId, device.DeviceRegistrationId,
            challenge.ChallengeId, signature);
    }

    private readonly record struct SignedChallenge(
        Guid UserId, Guid DeviceId, string ChallengeId, string Signature);
}
