/*
 * Immutable record carrying a device key rotation request: one challenge signed with the old and
 * new keys.
 */
using System;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Positional record, so equality compares all seven values by value.
/// </summary>
public sealed record DeviceKeyRotateRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallengeOldKey,
    string NewPublicKeyPem,
    string SignedChallengeNewKey,
    string OrganizationAssertion);
