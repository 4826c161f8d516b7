/*
 * Contract for listing an organization user's devices, revoking one by its id, and reporting this
 * device's own id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public interface IDeviceManagementService
{
    Task<OrganizationUserDevicesResponse> ListAsync(CancellationToken ct = default);
    Task<bool> RevokeAsync(Guid targetDeviceId, CancellationToken ct = default);
    Guid ThisDeviceId { get; }
}
