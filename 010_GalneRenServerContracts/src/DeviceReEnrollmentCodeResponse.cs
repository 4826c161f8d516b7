/*
 * Response holding a re-enrollment code string and the time it expires.
 */
namespace GalneRen.Server.Contracts;

public sealed record DeviceReEnrollmentCodeResponse
{
    public required string Code { get; init; }
    public required DateTimeOffset ExpiresAt { get; init; }
}
