/*
 * Immutable value-equal record carrying server, organization, user and device identifiers, plus a
 * minimum policy version defaulting to zero.
 */
namespace GalneRen.Sync.Client;

public sealed record OfflineGrantExpectations(
    string ServerInstanceId,
    Guid OrganizationId,
    Guid UserId,
    Guid DeviceId,
    int MinimumPolicyVersion = 0);
