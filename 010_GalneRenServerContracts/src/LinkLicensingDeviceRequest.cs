/*
 * Request with one required Guid that names the licensing device to link.
 */
namespace GalneRen.Server.Contracts;

public sealed record LinkLicensingDeviceRequest
{
    public required Guid LicensingDeviceId { get; init; }
}
