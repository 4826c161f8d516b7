/*
 * Immutable reply that returns a user identifier together with a recovery code string.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneRecoveryRotateResponse(
    Guid FokusUserId,
    string RecoveryCode);
