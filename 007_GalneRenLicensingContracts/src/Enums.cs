namespace GalneRen.Licensing.Contracts;

/// <summary>
/// Enum members carry explicit numbers so stored or serialized values stay stable; append new
/// members, never renumber.
/// </summary>
public enum BillingInterval
{
    Monthly = 0,
    Yearly = 1
}

public enum IdentityKind
{
    Standalone = 0,
    Organization = 1
}

public enum LicensePlan
{
    None = 0,
    Professional = 1,
    Organization = 2
}

/// <summary>
/// Features are separate from plans, so one plan can grant several of them.
/// </summary>
public enum LicenseFeature
{
    Professional = 0,
    ServerSync = 1,
    LocalAi = 2,
    AdvancedExport = 3,
    OrganizationMember = 4
}

public enum SubscriptionState
{
    Unknown = 0,
    Active = 1,
    InGracePeriod = 2,
    BillingIssue = 3,
    Expired = 4,
    Cancelled = 5
}

/// <summary>
/// Paddle was appended as 7 rather than grouped with the other payment sources, which keeps
/// existing stored values valid.
/// </summary>
public enum LicenseSourceKind
{
    AppleAppStore = 0,
    GooglePlay = 1,
    RevenueCatWeb = 2,
    Stripe = 3,
    OrganizationSeat = 4,
    Promotional = 5,
    Development = 6,
    Paddle = 7
}

public enum DevicePlatform
{
    Unknown = 0,
    IOS = 1,
    Android = 2,
    Windows = 3,
    MacOS = 4,
    Linux = 5
}

public enum DeviceStatus
{
    Active = 0,
    Revoked = 1
}

/// <summary>
/// Decides whether a license may move between users or devices.
/// </summary>
public enum TransferPolicy
{
    PermanentUserBinding = 0,
    OrganizationReassignable = 1,
    ProductPolicy = 2,
    AdminPolicy = 3,
    DebugOnly = 4
}
