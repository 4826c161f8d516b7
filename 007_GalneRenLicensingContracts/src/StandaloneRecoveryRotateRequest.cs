/*
 * Immutable request that pairs user and device identifiers with a challenge identifier and its
 * signed form.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneRecoveryRotateRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge);
