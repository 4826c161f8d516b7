/*
 * Records for store offers, purchase and restore outcomes, and entitlement snapshots.
 * StoreSubscriptionStateMapper reduces a list of snapshots to one subscription state.
 */
namespace GalneRen.Client.Core;

public sealed record SubscriptionOption(
    string PackageIdentifier,
    string ProductIdentifier,
    string Title,
    string PriceLocalized,
    SubscriptionBillingPeriod Period,
    string PeriodLabel,
    bool HasFreeTrial,
    string TrialText);

public sealed record PurchaseResult(PurchaseStatus Status, string? ErrorCode = null);

public sealed record RestoreResult(RestoreStatus Status, string? ErrorCode = null);

public readonly record struct StoreEntitlementSnapshot(bool IsActive, bool WillRenew, bool UnsubscribeDetected);

public static class StoreSubscriptionStateMapper
{
    public static StoreSubscriptionState Map(IReadOnlyList<StoreEntitlementSnapshot> entitlements)
    {
        // A null list gives Unknown, which differs from None for an empty list.
        if (entitlements is null)
        {
            return StoreSubscriptionState.Unknown;
        }

        var active = entitlements.Where(e => e.IsActive).ToList();
        if (active.Count == 0)
        {
            return StoreSubscriptionState.None;
        }

        // Among active entitlements, one that will renew with no unsubscribe detected makes the
        // state ActiveRenewing. For example, a lone active entitlement with WillRenew and
        // UnsubscribeDetected both true counts as ActiveCancelled.
        return active.Any(e => e.WillRenew && !e.UnsubscribeDetected)
            ? StoreSubscriptionState.ActiveRenewing
            : StoreSubscriptionState.ActiveCancelled;
    }
}
