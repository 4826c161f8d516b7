/*
 * Immutable response records describing an organization user's registered devices alongside active
 * and maximum device counts, and the organization's assigned seat holders.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record OrganizationUserDevicesResponse(
    Guid UserId,
    int ActiveDeviceCount,
    int MaxDevices,
    IReadOnlyList<OrganizationDeviceResponse> Devices);

public sealed record OrganizationDeviceResponse(
    Guid DeviceRegistrationId,
    string Platform,
    string DisplayName,
    string Status,
    DateTimeOffset CreatedAtUtc,
    DateTimeOffset? LastSeenAtUtc,
    DateTimeOffset? LastValidatedAtUtc,
    string? AppVersion = null);

/// <summary>
/// LicensedUserIds is optional and defaults to null when omitted, so callers must distinguish it
/// from an empty list.
/// </summary>
public sealed record OrganizationSeatsResponse(
    IReadOnlyList<Guid> AssignedUserIds,
    IReadOnlyList<Guid>? LicensedUserIds = null);
