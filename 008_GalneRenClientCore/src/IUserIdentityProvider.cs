namespace GalneRen.Client.Core;

/// <summary>
/// Supplies the identity the licensing client acts for; null while this device has none.
/// </summary>
public interface IUserIdentityProvider
{
    Task<UserIdentity?> GetCurrentAsync(CancellationToken ct = default);
}
