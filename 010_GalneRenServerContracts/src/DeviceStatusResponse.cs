/*
 * Response giving a device id, its approval and status as free strings, and an optional lockout
 * reset time.
 */
namespace GalneRen.Server.Contracts;

public sealed record DeviceStatusResponse
{
    public required Guid DeviceId { get; init; }
    public required string Approval { get; init; }
    public required string Status { get; init; }
    public DateTimeOffset? AppLockLockoutResetAtUtc { get; init; }
}
