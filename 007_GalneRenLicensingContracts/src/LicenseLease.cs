namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Capability lease used by self-hosted offline editions. The signed lease authorizes a device
/// to keep using gated features for a bounded period without a fresh online request.
/// </summary>
public sealed record LicenseLease(
    string LeaseId,
    Guid UserId,
    Guid DeviceId,
    Guid? OrganizationId,
    string Plan,
    IReadOnlyList<string> Features,
    DateTimeOffset IssuedAtUtc,
    DateTimeOffset WarningAtUtc,
    DateTimeOffset ExpiresAtUtc,
    long LicenseRevision);
