using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// A subscriber is only ever managed on the store the app is running in. The wording
/// follows the server's billing record; the live store entitlement of this device
/// decides whether the subscription counts as managed here.
/// </summary>
public static class ProManagementPolicy
{
    /// <summary>Maps a platform name onto the server's manager vocabulary.</summary>
    public static string? StoreManagerFor(string platform) => platform?.Trim().ToLowerInvariant() switch
    {
        "ios" or "ipados" => "app_store",
        "android" => "google_play",
        _ => null,
    };

    /// <summary>
    /// True when Pro stays active but someone else is billing: a foreign-store customer on
    /// another platform, or a Paddle/web customer on this one. A live store entitlement on
    /// this device always counts as managed here.
    /// </summary>
    public static bool IsManagedOutsideStore(
        ProStatusResponse? status, string platformStore, StoreSubscriptionState localStoreState)
    {
        // No status, inactive Pro or an unknown platform store never counts as managed elsewhere.
        if (status is null || !status.ProActive || string.IsNullOrEmpty(platformStore))
            return false;
        // A live store entitlement on this device wins over whatever the server record says.
        if (ManageSubscriptionPolicy.StoreEntitlementActive(localStoreState))
            return false;

        var managed = status.ManagedBy ?? Array.Empty<string>();
        // Ordinal match: platformStore must already be in the server vocabulary, e.g. "app_store"
        // from StoreManagerFor("iOS").
        if (managed.Contains(platformStore, StringComparer.Ordinal))
            return false;
        // Managers outside the billed set never make the subscription foreign.
        return managed.Any(IsBilledManager);
    }

    /// <summary>
    /// True when the subscription is managed outside this store and still renews there,
    /// so subscribing here would charge twice.
    /// </summary>
    public static bool RenewsOutsideStore(ProStatusResponse? status, string platformStore,
        StoreSubscriptionState localStoreState)
    {
        if (!IsManagedOutsideStore(status, platformStore, localStoreState))
            return false;
        // Actively renewing Paddle subscription: switching is needless — it still works
        // here. A cancelled one is over and has no renewal to double-charge.
        if (status!.ManagedBy.Any(m => IsBilledManager(m) && m != "paddle"))
            return true; // app-store/play billing — always renews
        // A Paddle/web record renews unless CancelAtPeriodEnd is explicitly true; a missing Paddle
        // block counts as renewing.
        return status.Paddle?.CancelAtPeriodEnd != true; // paddle/web: only while renewing
    }

    /// <summary>
    /// True only when every billing record of the account is a store (App Store or
    /// Google Play). Without a server record the device's own live store entitlement
    /// decides; a record without billing managers never uses store wording.
    /// </summary>
    public static bool UsesStoreWording(ProStatusResponse? status, StoreSubscriptionState localStoreState)
    {
        if (status is null)
            return ManageSubscriptionPolicy.StoreEntitlementActive(localStoreState);

        var records = (status.ManagedBy ?? Array.Empty<string>()).Where(IsBilledManager).ToList();
        // Mixed records, e.g. app_store plus paddle, fall back to web wording.
        if (records.Count > 0)
            return records.All(m => m is "app_store" or "google_play");
        // A record without billed managers ignores the local store state.
        return false;
    }

    /// <summary>Managers that carry real billing.</summary>
    private static bool IsBilledManager(string manager) =>
        manager is "paddle" or "web"
            or "app_store" or "google_play";
}
