using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GalneRen.Client.Core;

/// <summary>
/// No-op <see cref="IPurchaseService"/> default, added only when the app binds none,
/// so a shell without store support still resolves. Every call reports unavailable,
/// failed or empty — it never purchases, restores or shows UI.
/// </summary>
public sealed class NullPurchaseService : IPurchaseService
{
    /// <summary>Always reports unavailable; nothing is purchased.</summary>
    public Task<bool> PurchaseAsync(string productIdentifier, CancellationToken ct = default) =>
        Task.FromResult(false);

    /// <summary>Always reports unavailable; nothing is restored.</summary>
    public Task<bool> RestoreAsync(CancellationToken ct = default) =>
        Task.FromResult(false);

    /// <summary>Always empty; the standalone wallet needs offerings from a real binding.</summary>
    public Task<IReadOnlyList<SubscriptionOption>> GetSubscriptionOptionsAsync(
        CancellationToken ct = default) => Task.FromResult<IReadOnlyList<SubscriptionOption>>(Array.Empty<SubscriptionOption>());

    /// <summary>Always reports unavailable; nothing is purchased.</summary>
    public Task<PurchaseResult> PurchasePackageAsync(string packageIdentifier, CancellationToken ct = default) =>
        Task.FromResult(new PurchaseResult(PurchaseStatus.Unavailable, null));

    /// <summary>Always reports a failure; restores nothing.</summary>
    public Task<RestoreResult> RestorePurchasesAsync(CancellationToken ct = default) =>
        Task.FromResult(new RestoreResult(RestoreStatus.Failed, null));

    /// <summary>Always none; store state needs a real binding.</summary>
    public Task<StoreSubscriptionState> GetSubscriptionStateAsync(CancellationToken ct = default) =>
        Task.FromResult(StoreSubscriptionState.None);
}
