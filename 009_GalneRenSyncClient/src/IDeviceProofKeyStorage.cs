namespace GalneRen.Sync.Client;

/// <summary>Opaque text store for the device proof key, backed by the secret store.</summary>
public interface IDeviceProofKeyStorage
{
    Task<string?> GetAsync(CancellationToken ct = default);
    /// <summary>
    /// A null value is accepted here, since the parameter is nullable.
    /// </summary>
    Task SetAsync(string? value, CancellationToken ct = default);
}
