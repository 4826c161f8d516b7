/*
 * Request carrying a PEM public key, a challenge id and its signature, plus an optional
 * re-enrollment code.
 */
namespace GalneRen.Server.Contracts;

public sealed record BindDeviceKeyRequest
{
    public required string PublicKeyPem { get; init; }
    public required Guid ChallengeId { get; init; }
    public required string ChallengeSignature { get; init; }
    public string? ReEnrollmentCode { get; init; }
}
