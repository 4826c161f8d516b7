namespace GalneRen.Client.Core;

/// <summary>On-device store-entitlement snapshot for manage-subscription gating.</summary>
public readonly record struct StoreSubscriptionSnapshot(
    StoreSubscriptionState State,
    StoreSubscriptionState LastVerifiedState,
    TimeSpan LastVerifiedAge);

/// <summary>
/// Purchase/self-serve gating for the native app shell.
/// </summary>
public static class ManageSubscriptionPolicy
{
    /// <summary>
    /// Used when Evaluate gets no cacheValidity.
    /// </summary>
    public static readonly TimeSpan DefaultCacheValidity = TimeSpan.FromHours(24);

    /// <summary>True when the store entitlement is active or in its grace period.</summary>
    public static bool StoreEntitlementActive(StoreSubscriptionState state)
        => state is StoreSubscriptionState.ActiveRenewing
            or StoreSubscriptionState.ActiveCancelled;

    /// <summary>
    /// VISIBLE when (1) the user is licensed on the professional plan, OR (2) the store
    /// entitlement is confirmed active (or in billing grace) right now, OR (3) the store state
    /// is unknown right now and the last successful verification was an active state within
    /// <paramref name="cacheValidity"/>. CHECKING when the store state is unknown and the last
    /// active verification is older than that. HIDDEN otherwise.
    /// </summary>
    public static ManageSubscriptionVisibility Evaluate(
        bool isLicensed,
        string? plan,
        StoreSubscriptionSnapshot store,
        TimeSpan? cacheValidity = null)
    {
        // Plan match is ordinal and case-sensitive; "Professional" does not count.
        if (isLicensed && string.Equals(plan, "professional", StringComparison.Ordinal))
        {
            return ManageSubscriptionVisibility.Visible;
        }

        if (StoreEntitlementActive(store.State))
        {
            return ManageSubscriptionVisibility.Visible;
        }

        // A cached result is used only when the store cannot answer now; an explicit inactive
        // state hides the button even if a recent check was active.
        if (store.State == StoreSubscriptionState.Unknown &&
            StoreEntitlementActive(store.LastVerifiedState))
        {
            var validity = cacheValidity ?? DefaultCacheValidity;
            // The boundary is inclusive: with the 24-hour default, an age of exactly 24h is still
            // Visible and 24h plus one tick is Checking.
            return store.LastVerifiedAge <= validity
                ? ManageSubscriptionVisibility.Visible
                : ManageSubscriptionVisibility.Checking;
        }

        return ManageSubscriptionVisibility.Hidden;
    }

    /// <summary>
    /// Device-context variant of <see cref="Evaluate"/>: without a server connection and outside
    /// the organization plan, a hidden result becomes visible.
    /// </summary>
    public static ManageSubscriptionVisibility EvaluateForDevice(
        bool isLicensed,
        string? plan,
        bool hasServerConnection,
        StoreSubscriptionSnapshot store,
        TimeSpan? cacheValidity = null)
    {
        var visibility = Evaluate(isLicensed, plan, store, cacheValidity);
        // Only Hidden is promoted; Checking stays Checking. Example: no server, plan null, store
        // inactive gives Visible, while plan "organization" in the same case stays Hidden.
        return hasServerConnection || string.Equals(plan, "organization", StringComparison.Ordinal)
            || visibility != ManageSubscriptionVisibility.Hidden
                ? visibility
                : ManageSubscriptionVisibility.Visible;
    }

    /// <summary>
    /// Purchase and restore are allowed only when there is no server connection.
    /// </summary>
    public static bool PurchaseAndRestoreAllowed(bool hasServerConnection)
        => !hasServerConnection;
}
