/*
 * Declares the licensing enums: billing intervals, identity kinds, plans, features, subscription
 * states, license sources, device platforms and statuses, and transfer policies. Every member has
 * an explicit number, so inserting or reordering members does not change the integer any existing
 * member converts to.
 */
namespace GalneRen.Licensing.Contracts;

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
    /// <summary>
    /// None is zero, so default(LicensePlan) is None; likewise a SubscriptionState or
    /// DevicePlatform that was never set reads as Unknown.
    /// </summary>
    None = 0,
    Professional = 1,
    Organization = 2
}

public enum LicenseFeature
{
    Professional = 0,
    ServerSync = 1,
    LocalAi = 2,
    AdvancedExport = 3,
    OrganizationMember = 4,
    AiAssistant = 5,
    AiChat = 6,
    Pro = 7,
    Scheduling = 8,
    Templates = 9,
    TextSnippetsPro = 10,
    OwnChecker = 11,
    Registration = 12,
    DocumentationRateAgreements = 13,
    ManagedConfidentiality = 14,
    PremiumSelfKnowledge = 15,
    AdvancedInsights = 16,
    ActiveBehaviorTraining = 17,
    MultipleProfiles = 18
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

public enum LicenseSourceKind
{
    AppleAppStore = 0,
    GooglePlay = 1,
    RevenueCatWeb = 2,
    Stripe = 3,
    OrganizationSeat = 4,
    Promotional = 5,
    Development = 6,
    Paddle = 7,
    Organization = 8,
    AdminGrant = 9,
    Trial = 10,
    GooglePlaySubscription = 11,
    GooglePlayOneTime = 12,
    UnclassifiedPlay = 13,
    Family = 14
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
    /// <summary>
    /// Active is zero, so a DeviceStatus that was never assigned reads as Active, not Revoked.
    /// </summary>
    Active = 0,
    Revoked = 1
}

public enum TransferPolicy
{
    PermanentUserBinding = 0,
    OrganizationReassignable = 1,
    ProductPolicy = 2,
    AdminPolicy = 3,
    DebugOnly = 4,
    UserToUserTransferable = 5,
    Revocable = 6,
    FamilyShared = 7
}
