/*
 * Declares what the licensing core needs from RevenueCat: reading a customer (optionally forcing a
 * refresh), granting and revoking an entitlement by identifier, and reading a billing user's seat
 * quantity.
 */
namespace GalneRen.Licensing.Core;

/// <summary>
/// Provider adapter for RevenueCat.
/// </summary>
public interface IRevenueCatProvider
{
    Task<RevenueCatCustomerInfo> GetCustomerAsync(string appUserId, bool forceRefresh, CancellationToken ct);

    Task GrantEntitlementAsync(string appUserId, string entitlementIdentifier, CancellationToken ct);

    Task RevokeEntitlementAsync(string appUserId, string entitlementIdentifier, CancellationToken ct);

    Task<int> GetSeatQuantityAsync(string billingAppUserId, CancellationToken ct);
}
