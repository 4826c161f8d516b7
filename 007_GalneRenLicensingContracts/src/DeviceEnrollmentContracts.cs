/*
 * Immutable record contracts for device enrollment: a challenge request yields a challenge id,
 * nonce and expiry, and a register request then carries that id with a signed challenge and the
 * device's PEM public key.
 */
using System;

namespace GalneRen.Licensing.Contracts;

public sealed record DeviceChallengeRequest(
    Guid UserId,
    string DeviceRegistrationId,
    string Purpose,
    string? PublicKeySha256 = null,
    string? OrganizationAssertion = null,
    string? EnrollmentAuthorization = null);

public sealed record DeviceChallengeResponse(
    string ChallengeId,
    string Nonce,
    DateTimeOffset ExpiresAtUtc);

public sealed record DeviceRegisterRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string PublicKeyPem,
    string Platform,
    string AppVersion,
    string? DisplayName,
    string ChallengeId,
    string SignedChallenge,
    string? OrganizationAssertion);

/// <summary>
/// Returns the registered device id with its active device count and the maximum allowed.
/// </summary>
public sealed record DeviceRegisterResponse(
    Guid DeviceRegistrationId,
    int ActiveDeviceCount,
    int MaxDevices);
