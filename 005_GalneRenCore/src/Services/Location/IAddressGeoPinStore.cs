namespace GalneRen.Core.Services.Location;

/// <summary>Device-local store of the geocoded address pins.</summary>
public interface IAddressGeoPinStore
{
    /// <summary>
    /// Returns every stored pin; SaveAsync takes the whole list, so callers load, change and save
    /// the full set.
    /// </summary>
    Task<IReadOnlyList<AddressGeoPin>> LoadAsync(CancellationToken ct = default);

    Task SaveAsync(IReadOnlyList<AddressGeoPin> pins, CancellationToken ct = default);

    /// <summary>
    /// Removes every pin on the device.
    /// </summary>
    Task DeleteAllAsync(CancellationToken ct = default);
}
