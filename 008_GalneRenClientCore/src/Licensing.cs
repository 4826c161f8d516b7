/*
 * Contracts for the licensing client: a cache that saves a lease token together with verification
 * keys, a service exposing the current license status with refresh and cache discard, and a store
 * purchase service covering purchase, restore, offers and subscription state.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

public interface ILicenseCache
{
    /// <summary>
    /// The nullable result means callers must handle the case of no cached lease.
    /// </summary>
    Task<CachedLease?> LoadAsync(CancellationToken ct = default);
    Task SaveAsync(string leaseToken, IReadOnlyList<VerificationKey> verificationKeys, CancellationToken ct = default);
    Task ClearAsync(CancellationToken ct = default);
}

public interface ILicenseService
{
    LicenseStatus Current { get; }
    Task<LicenseStatus> GetStatusAsync(CancellationToken ct = default);
    Task<LicenseStatus> RefreshAsync(bool forceProviderRefresh = false, CancellationToken ct = default);
    Task<LicenseStatus> DiscardCachedLeaseAsync(CancellationToken ct = default);
}

public interface IPurchaseService
{
    /// <summary>
    /// Two purchase and restore pairs exist: bool-returning by product identifier, and
    /// result-returning by package identifier.
    /// </summary>
    Task<bool> PurchaseAsync(string productIdentifier, CancellationToken ct = default);

    Task<bool> RestoreAsync(CancellationToken ct = default);

    Task<IReadOnlyList<SubscriptionOption>> GetSubscriptionOptionsAsync(CancellationToken ct = default);

    Task<PurchaseResult> PurchasePackageAsync(string packageIdentifier, CancellationToken ct = default);

    Task<RestoreResult> RestorePurchasesAsync(CancellationToken ct = default);

    Task<StoreSubscriptionState> GetSubscriptionStateAsync(CancellationToken ct = default);
}
