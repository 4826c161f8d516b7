/*
 * Declares enums with explicit integer values for subscription state, billing period, setup-link
 * consent, secure-store reads, recovery-code state and restore results.
 */
namespace GalneRen.Client.Core;

public enum StoreSubscriptionState
{
    None = 0,
    ActiveRenewing = 1,
    ActiveCancelled = 2,
    Unknown = 3
}

public enum SubscriptionBillingPeriod
{
    /// <summary>
    /// Unknown is zero, so an unset billing period defaults to Unknown.
    /// </summary>
    Unknown = 0,
    Weekly = 1,
    Monthly = 2,
    Yearly = 3,
    Other = 4
}

public enum SetupLinkConsentOutcome
{
    Confirmed = 0,
    Cancelled = 1,
    Invalid = 2,
    HostNotTrusted = 3
}

public enum SecureStoreReadStatus
{
    Found = 0,
    Missing = 1,
    Corrupt = 2,
    Locked = 3,
    TemporarilyUnavailable = 4,
    PermanentlyUnavailable = 5
}

public enum RecoveryCodeState
{
    /// <summary>
    /// Current is zero, so an uninitialized value reads as Current, not Unknown.
    /// </summary>
    Current = 0,
    Stale = 1,
    Missing = 2,
    Unknown = 3,
    NoIdentity = 4
}

public enum RestoreStatus
{
    Restored = 0,
    NothingToRestore = 1,
    Failed = 2
}
