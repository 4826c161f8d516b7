/*
 * Checks and rotates the standalone recovery code by proving possession of the personal device
 * key. Each operation loads the stored identity, gets a challenge tied to user, device and a
 * purpose string, signs its nonce and sends the signed request. Rotation stores the new code only
 * if the same identity is still stored.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// CheckAsync fills Code only for the Current state.
/// </summary>
public sealed record RecoveryCodeCheck(RecoveryCodeState State, string? Code = null);

public interface IStandaloneRecoveryService
{
    Task<RecoveryCodeCheck> CheckAsync(CancellationToken ct = default);

    Task<string?> RotateAsync(CancellationToken ct = default);
}

public sealed class StandaloneRecoveryService : IStandaloneRecoveryService
{
    private readonly LicensingApiClient _api;
    private readonly StandaloneUserIdentityProvider _standalone;
    private readonly IDeviceKeyStore _personalKeys;

    public StandaloneRecoveryService(
        LicensingApiClient api,
        StandaloneUserIdentityProvider standalone,
        IDeviceKeyStore personalKeys)
    {
        _api = api;
        _standalone = standalone;
        _personalKeys = personalKeys;
    }

    public async Task<RecoveryCodeCheck> CheckAsync(CancellationToken ct = default)
    {
        var identity = await _standalone.GetCurrentAsync(ct);
        if (identity is null) return new(RecoveryCodeState.NoIdentity);
        // A blank stored code is reported as Missing without contacting the server.
        if (string.IsNullOrWhiteSpace(identity.EnrollmentAuthorization))
        {
            return new(RecoveryCodeState.Missing);
        }

        try
        {
            var (deviceId, challengeId, signature) = await SignAsync(identity.UserId, "recovery_verify", ct);
            var check = await _api.VerifyRecoveryCodeAsync(new StandaloneRecoveryVerifyRequest(
                identity.UserId,
                deviceId,
                challengeId,
                signature,
                identity.EnrollmentAuthorization), ct);
            return check.Current
                ? new RecoveryCodeCheck(RecoveryCodeState.Current, identity.EnrollmentAuthorization)
                : new RecoveryCodeCheck(RecoveryCodeState.Stale);
        }
        catch (Exception ex) when (ex is LicensingApiException or HttpRequestException
                                   || ex is TaskCanceledException && !ct.IsCancellationRequested)
        {
            return new(RecoveryCodeState.Unknown);
        }
    }

    /// <summary>
    /// Returns null if no identity is stored or the stored id changed before saving; API errors
    /// propagate.
    /// </summary>
    public async Task<string?> RotateAsync(CancellationToken ct = default)
    {
        var identity = await _standalone.GetCurrentAsync(ct);
        if (identity is null) return null;

        var (deviceId, challengeId, signature) = await SignAsync(identity.UserId, "recovery_rotate", ct);
        var response = await _api.RotateRecoveryCodeAsync(new(
            identity.UserId,
            deviceId,
            challengeId,
            signature), ct);
        // A reply for another user or with a blank code becomes an identity.invalid error with
        // status 401, and nothing is stored.
        if (response.FokusUserId != identity.UserId || string.IsNullOrWhiteSpace(response.RecoveryCode))
        {
            throw new LicensingApiException(401, "identity.invalid", "Rotation answered for a different identity.");
        }

        return await _standalone.StoreRotatedRecoveryCodeAsync(identity.UserId, response.RecoveryCode, ct)
            ? response.RecoveryCode
            : null;
    }

    /// <summary>
    /// Gets or creates the device key first, so the device id sent with the challenge belongs to
    /// the key that signs the nonce.
    /// </summary>
    private async Task<(System.Guid DeviceId, string ChallengeId, string Signature)> SignAsync(
        System.Guid userId, string purpose, CancellationToken ct)
    {
        var device = await _personalKeys.GetOrCreateAsync(ct);
        var challenge = await _api.CreateChallengeAsync(new(
            userId, device.DeviceRegistrationId.ToString("D"), purpose), ct);
        var signature = await _personalKeys.SignAsync(challenge.Nonce, ct);
        return (device.DeviceRegistrationId, challenge.ChallengeId, signature);
    }
}
