/*
 * Collects the licensing problem codes as string constants. Each value is an area prefix, a dot
 * and a snake_case reason, such as "seat.limit_reached". The prefix usually matches the start of
 * the constant name, but not always, so compare against these constants rather than rebuilding
 * codes from names. Because they are const, the strings are copied into every assembly that uses
 * them at compile time, so changing a value means those callers must be rebuilt.
 */
namespace GalneRen.Licensing.Contracts;

public static class LicensingProblemCodes
{
    public const string IdentityInvalid = "identity.invalid";
    public const string IdentityRecoveryFailed = "identity.recovery_failed";
    public const string IdentityDeleteForbidden = "identity.delete_forbidden";
    public const string IdentityStoreSubscriptionActive = "identity.store_subscription_active";
    /// <summary>
    /// Uses the "deletion." prefix, not "identity.", even though it sits among the identity codes.
    /// </summary>
    public const string DeletionUnknown = "deletion.unknown";
    public const string DeviceLimitReached = "device.limit_reached";
    public const string DeviceRevoked = "device.revoked";
    public const string DeviceInvalidProof = "device.invalid_proof";
    public const string DeviceNotFound = "device.not_found";
    public const string DeviceEnrollmentRequired = "device.enrollment_required";
    public const string DeviceKeyMismatch = "device.key_mismatch";
    public const string DeviceOwnershipMismatch = "device.ownership_mismatch";
    /// <summary>
    /// Carries the "device." prefix although its name has no Device part.
    /// </summary>
    public const string ChallengePurposeMismatch = "device.challenge_purpose_mismatch";
    public const string LicenseExpired = "license.expired";
    public const string LicenseRevoked = "license.revoked";
    public const string LicenseValidationRequired = "license.validation_required";
    public const string LicenseTransferNotAllowed = "license.transfer_not_allowed";
    public const string UserDisabled = "user.disabled";
    /// <summary>
    /// Distinct from LicenseExpired: the text here is "subscription.expired", not
    /// "license.expired".
    /// </summary>
    public const string SubscriptionExpired = "subscription.expired";
    public const string SeatLimitReached = "seat.limit_reached";
    public const string SeatNotTransferable = "seat.not_transferable";
    public const string SeatAlreadyAssigned = "seat.already_assigned";
    public const string SeatNotAssigned = "seat.not_assigned";
    public const string OrganizationInvalid = "organization.invalid";
    public const string OrganizationSubscriptionInactive = "organization.subscription_inactive";
    public const string OrganizationForbidden = "organization.forbidden";
    /// <summary>
    /// Codes from here through ProPortalUnavailable all use the "pro." prefix.
    /// </summary>
    public const string ProNotActive = "pro.not_active";
    public const string ProLinkRequestInvalid = "pro.link_request_invalid";
    public const string ProLinkCooldown = "pro.link_cooldown";
    public const string ProNotLinked = "pro.not_linked";
    public const string ProLinkReleased = "pro.link_released";
    public const string ProLinkedElsewhere = "pro.linked_elsewhere";
    public const string ProAlreadyActive = "pro.already_active";
    public const string ProBillingUnavailable = "pro.billing_unavailable";
    public const string ProCheckoutPlatformUnsupported = "pro.checkout_platform_unsupported";
    public const string ProIntervalInvalid = "pro.interval_invalid";
    public const string ProBillingNotFound = "pro.billing_not_found";
    public const string ProPortalUnavailable = "pro.portal_unavailable";
    /// <summary>
    /// Not tied to the surrounding groups; its prefix is "provider.".
    /// </summary>
    public const string ProviderUnavailable = "provider.unavailable";
    public const string AssertionInvalid = "assertion.invalid";
    public const string AssertionRequired = "assertion.required";
    public const string InstallationInvalid = "installation.invalid";
    /// <summary>
    /// The three enrollment key codes and PublicKeyInvalid share the "installation." prefix with
    /// InstallationInvalid, despite their names.
    /// </summary>
    public const string EnrollmentKeyInvalid = "installation.enrollment_key_invalid";
    public const string EnrollmentKeyUsed = "installation.enrollment_key_used";
    public const string EnrollmentKeyExpired = "installation.enrollment_key_expired";
    public const string InstallationConflict = "installation.conflict";
    public const string PublicKeyInvalid = "installation.public_key_invalid";
}
