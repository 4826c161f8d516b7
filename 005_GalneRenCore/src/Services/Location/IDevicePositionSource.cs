/*
 * Location seam with an authorization check and a current fix whose wait is bounded by a
 * caller-supplied timeout.
 */
namespace GalneRen.Core.Services.Location;

/// <summary>The device's current position.</summary>
public interface IDevicePositionSource
{
    Task<bool> IsAuthorizedAsync(CancellationToken ct = default);

    Task<GeoFix> GetCurrentAsync(TimeSpan timeout, CancellationToken ct = default);
}
