using System;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Stands an existing personal Pro up for an organization holder. Always the personal
/// slot's key: this is personal identity, regardless of which shell is reporting.
/// </summary>
public sealed class OwnProLinker
{
    private readonly LicensingApiClient _api;
    private readonly StandaloneUserIdentityProvider _identities;
    private readonly IDeviceKeyStore _personalKeys;

    /// <summary>Builds the linker from its collaborators.</summary>
    public OwnProLinker(
        LicensingApiClient api,
        StandaloneUserIdentityProvider identities,
        IDeviceKeyStore personalKeys)
    {
        _api = api;
        _identities = identities;
        _personalKeys = personalKeys;
    }

    /// <summary>Links the device to the personal subscription that backs its requests.</summary>
    public async Task<ProLinkResponse?> LinkAsync(
        string? linkRequest,
        Uri licensingBaseUri,
        bool explicitRequest = false,
        CancellationToken ct = default)
    {
        // A missing personal identity is raised as a 401-style API error instead of returning
        // null, unlike device management.
        var identity = await _identities.GetCurrentAsync(ct)
            ?? throw new LicensingApiException(401, "identity.invalid", "No personal licence identity on this device.");
        var device = await _personalKeys.GetOrCreateAsync(ct);
        // Mutates the shared client's base URI, so later calls on the same client also go to this
        // address.
        _api.BaseUriOverride = licensingBaseUri;

        var challenge = await _api.CreateChallengeAsync(
            new DeviceChallengeRequest(identity.UserId, device.DeviceRegistrationId.ToString("D"), "pro_link"), ct);
        // The signing key must be the same personal store that produced the device id, or the
        // server cannot match the signature.
        var signature = await _personalKeys.SignAsync(challenge.Nonce, ct);

        return await _api.LinkProAsync(
            new ProLinkRequest(identity.UserId, device.DeviceRegistrationId, challenge.ChallengeId, signature, linkRequest, explicitRequest), ct);
    }
}
