/*
 * Declares two immutable positional records with value equality: a request carrying a signed
 * challenge and a user license summary response.
 */
using System;
using System.Collections.Generic;

namespace GalneRen.Licensing.Contracts;

public sealed record StandaloneDeviceListRequest(Guid UserId, Guid ActingDeviceId, string ChallengeId, string SignedChallenge);
/// <summary>
/// OrganizationId is nullable, so a response may carry no organization.
/// </summary>
public sealed record UserLicenseResponse(Guid UserId, string Plan, IReadOnlyList<string> Features, IReadOnlyList<string> Sources, Guid? OrganizationId, long LicenseRevision, int ActiveDeviceCount, int MaxDevices);
