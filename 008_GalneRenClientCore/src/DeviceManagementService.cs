using System;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Lists and revokes the household user's devices through the standalone passwordless
/// endpoints: each call proves it with a fresh server nonce signed by this device's key,
/// so only a device that actually holds a registered user device key can manage siblings.
/// </summary>
public sealed class DeviceManagementService : IDeviceManagementService
{
    private readonly LicensingApiClient _api;
    private readonly IUserIdentityProvider _identityProvider;
    private readonly IDeviceKeyStore _deviceKeys;

    /// <summary>Creates the service.</summary>
    public DeviceManagementService(
        LicensingApiClient api,
        IUserIdentityProvider identityProvider,
        IDeviceKeyStore deviceKeys)
    {
        _api = api;
        _identityProvider = identityProvider;
        _deviceKeys = deviceKeys;
    }

    /// <summary>This device's registration id, set when the devices are listed.</summary>
    public Guid ThisDeviceId { get; private set; }

    /// <inheritdoc />
    public async Task<OrganizationUserDevicesResponse?> ListAsync(CancellationToken ct = default)
    {
        // A missing identity yields null instead of an error, so callers can treat "not signed in"
        // as nothing to list.
        var identity = await _identityProvider.GetCurrentAsync(ct);
        if (identity is null)
        {
            return null;
        }

        var device = await _deviceKeys.GetOrCreateAsync(ct);
        // Set before the server call, so it is updated even if listing later fails.
        ThisDeviceId = device.DeviceRegistrationId;
        var (challengeId, signature) = await SignChallengeAsync(identity.UserId, device.DeviceRegistrationId, "list", identity.OrganizationAssertion, ct);
        return await _api.ListDevicesAsync(
            new StandaloneDeviceListRequest(identity.UserId, device.DeviceRegistrationId, challengeId, signature), ct);
    }

    /// <inheritdoc />
    public async Task<bool> RevokeAsync(Guid targetDeviceId, CancellationToken ct = default)
    {
        var identity = await _identityProvider.GetCurrentAsync(ct);
        if (identity is null)
        {
            return false;
        }

        var device = await _deviceKeys.GetOrCreateAsync(ct);
        // A fresh challenge is signed per call; the nonce is never reused between list and revoke.
        var (challengeId, signature) = await SignChallengeAsync(identity.UserId, device.DeviceRegistrationId, "revoke", identity.OrganizationAssertion, ct);
        var response = await _api.RevokeDeviceAsync(
            targetDeviceId,
            new StandaloneDeviceRevokeRequest(identity.UserId, device.DeviceRegistrationId, challengeId, signature, targetDeviceId), ct);
        // Any status other than "Revoked" (compared case-insensitively) reports false.
        return string.Equals(response.Status, "Revoked", StringComparison.OrdinalIgnoreCase);
    }

    private async Task<(string ChallengeId, string Signature)> SignChallengeAsync(
        Guid userId, Guid deviceId, string purpose, string? organizationAssertion, CancellationToken ct)
    {
        // The assertion (not the bare org id) scopes the challenge exactly like sign-in and
        // link, so a revoked or rejoined household's old challenge must not be replayable
        // against it either.
        var challenge = await _api.CreateChallengeAsync(
            new DeviceChallengeRequest(userId, deviceId.ToString("D"), purpose, null, organizationAssertion), ct);
        var signature = await _deviceKeys.SignAsync(challenge.Nonce, ct);
        return (challenge.ChallengeId, signature);
    }
}
