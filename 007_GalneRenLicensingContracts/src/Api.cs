/*
 * Immutable positional records carry the license-validation, device-key-rotation and
 * assertion-exchange messages; they hold data only, with no logic or checks.
 */
namespace GalneRen.Licensing.Contracts;

/// <summary>
/// AppVersion is the only nullable field, and every other string must be supplied.
/// </summary>
public sealed record LicenseValidateRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge,
    string? AppVersion,
    bool ForceProviderRefresh,
    string OrganizationAssertion);

public sealed record LicenseValidateResponse(string LeaseToken, LicenseLease Lease);

public sealed record DeviceKeyRotateResponse(Guid DeviceRegistrationId, string Status);

public sealed record AssertionExchangeRequest(string Assertion);

public sealed record AssertionExchangeResponse(
    Guid UserId,
    Guid OrganizationId,
    DateTimeOffset ExpiresAtUtc);
