using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>Pure mappings from verified server/local state to presentation vocabulary.</summary>
public static class ProStatusPresentation
{
    /// <summary>
    /// Matching is exact and case-sensitive, so any other plan value, including null, shows the
    /// free plan.
    /// </summary>
    public static string PlanKey(LicenseStatus status) => status.Plan switch
    {
        "organization" => "License_PlanOrganization",
        "professional" => "License_PlanProfessional",
        _ => "License_PlanFree",
    };

    /// <summary>Whether premium can be purchased here and now.</summary>
    public static bool CanSubscribe(ProPurchaseAvailability availability, LicenseStatus personal, ProStatusResponse? billing) =>
        availability == ProPurchaseAvailability.Allowed
        && !personal.PremiumActive
        && billing?.ProActive != true
        && (billing?.CheckoutAvailable ?? true);

    public static string StatusKey(LicenseStatus status)
    {
        // Without an identity no error code is consulted, so device or expiry states never show
        // before an account exists.
        if (!status.HasIdentity) return "License_FreeNoAccount";
        // Listed errors take precedence over PremiumActive. "provider.unavailable" with premium
        // still active falls through to License_Active.
        return status.Error switch
        {
            "device.limit_reached" => "License_StatusDeviceLimit",
            "device.revoked" => "License_StatusDeviceRevoked",
            "subscription.expired" => "License_StatusExpired",
            // Envelope says network was unavailable; still show whatever we
            // have rather than an unexplained "no premium".
            "provider.unavailable" when !status.PremiumActive => "License_StatusOffline",
            _ => status.PremiumActive ? "License_Active" : "License_NoPremium",
        };
    }

    public static string? ManagedByKey(ProStatusResponse? billing)
    {
        // Only active Pro billing names its manager. Null or inactive billing yields no key.
        if (billing?.ProActive != true) return null;
        var by = billing.ManagedBy;
        // Checks run in order, so a list naming both paddle and app_store reports Paddle. Matching
        // is whole-element and case-sensitive.
        if (by.Contains("paddle", StringComparer.Ordinal))
            return billing.Paddle?.CancelAtPeriodEnd == true
                ? "License_ManagedPaddleEnding"
                : "License_ManagedPaddle";
        if (by.Contains("app_store", StringComparer.Ordinal)) return "License_ManagedAppStore";
        if (by.Contains("google_play", StringComparer.Ordinal)) return "License_ManagedGooglePlay";
        if (by.Contains("web", StringComparer.Ordinal)) return "License_ManagedWeb";
        return by.Contains("promotional", StringComparer.Ordinal)
            || by.Contains("development", StringComparer.Ordinal)
                ? "License_ManagedPromotional"
                : null;
    }

    /// <summary>Only Paddle subscriptions expose a portal URL server-side.</summary>
    public static bool CanManageSubscription(ProStatusResponse? billing) =>
        billing?.ManagedBy.Contains("paddle", StringComparer.Ordinal) == true;

    /// <summary>
    /// Null and unknown codes show the unreachable message. The device limit reuses its status key
    /// rather than a separate error key.
    /// </summary>
    public static string ErrorKey(string? code) => code switch
    {
        "pro.already_active" => "License_ErrAlreadyActive",
        "pro.checkout_platform_unsupported" => "License_ErrPlatform",
        "pro.billing_unavailable" => "License_ErrBillingUnavailable",
        "pro.billing_not_found" => "License_ErrNoPurchase",
        "pro.portal_unavailable" => "License_ErrPortalUnavailable",
        "identity.recovery_failed" => "License_ErrRecoverFailed",
        "device.limit_reached" => "License_StatusDeviceLimit",
        _ => "License_ErrUnreachable",
    };
}
