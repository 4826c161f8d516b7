/*
 * Has the same four fields as the rotate request, plus the recovery code being checked.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneRecoveryVerifyRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge,
    string RecoveryCode);
