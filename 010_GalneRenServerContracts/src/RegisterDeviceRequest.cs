/*
 * Init-only request record for registering a device. Only platform and app version are required;
 * the rest stay null when omitted.
 */
namespace GalneRen.Server.Contracts;

public sealed record RegisterDeviceRequest
{
    public required string Platform { get; init; }

    public required string AppVersion { get; init; }

    public string? DeviceName { get; init; }

    public Guid? LicensingDeviceId { get; init; }

    public string? PublicKeyPem { get; init; }

    public Guid? EnrollmentChallengeId { get; init; }

    public string? EnrollmentChallengeSignature { get; init; }
}
