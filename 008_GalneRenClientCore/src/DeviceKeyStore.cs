namespace GalneRen.Client.Core;

/// <summary>
/// The device's enrolled signing key, as the platform supplies it to the client.
/// </summary>
public sealed record DeviceKeyInfo(Guid DeviceRegistrationId, string PublicKeyPem);

/// <summary>
/// Holds the device's signing key. The private key never crosses this interface;
/// <see cref="SignAsync"/> is the only member that uses it.
/// </summary>
public interface IDeviceKeyStore
{
    /// <summary>Returns the existing key, creating one if there is none.</summary>
    Task<DeviceKeyInfo> GetOrCreateAsync(CancellationToken ct = default);

    /// <summary>
    /// Signs <paramref name="data"/> with the device key and returns the signature.
    /// </summary>
    Task<string> SignAsync(string data, CancellationToken ct = default);

    /// <summary>
    /// Creates a fresh key pair, replacing any existing one, and returns it.
    /// </summary>
    Task<DeviceKeyInfo> RecreateAsync(CancellationToken ct = default);

    /// <summary>
    /// Forgets the device's stored signing key. The default implementation does nothing.
    /// </summary>
    Task ForgetAsync(CancellationToken ct = default) => Task.CompletedTask;
}
