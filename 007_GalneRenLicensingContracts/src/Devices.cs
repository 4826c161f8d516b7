/*
 * Immutable records that carry the results of seat and device revocations, and a request that
 * pairs a signed challenge with the target device.
 */
namespace GalneRen.Licensing.Contracts;

/// <summary>
/// SponsoredSeats defaults to zero when callers leave it out.
/// </summary>
public sealed record SeatRevokeResponse(
    Guid UserId,
    long LicenseRevision,
    int AssignedSeats,
    int PurchasedSeats,
    int SponsoredSeats = 0);

public sealed record RevokeDeviceResponse(Guid DeviceRegistrationId, string Status);

public sealed record StandaloneDeviceRevokeRequest(
    Guid UserId,
    Guid ActingDeviceId,
    string ChallengeId,
    string SignedChallenge,
    Guid TargetDeviceId);
