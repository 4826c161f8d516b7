/*
 * Sealed positional records that carry Pro checkout, billing request, portal and status data.
 * ProStatusResponse nests a ProPaddleSubscriptionStatus, which may be null.
 */
namespace GalneRen.Licensing.Contracts;

public sealed record ProCheckoutResponse(string CheckoutUrl, string Interval);

public sealed record ProBillingRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge);

/// <summary>
/// All three links are nullable, so any of them may be absent.
/// </summary>
public sealed record ProPortalResponse(
    string? PortalUrl,
    string? CancelSubscriptionUrl,
    string? UpdatePaymentMethodUrl);

public sealed record ProPaddleSubscriptionStatus(
    string State,
    string Interval,
    DateTimeOffset? CurrentPeriodEndUtc,
    bool CancelAtPeriodEnd);

public sealed record ProStatusResponse(
    bool ProActive,
    IReadOnlyList<string> ManagedBy,
    bool CheckoutAvailable,
    ProPaddleSubscriptionStatus? Paddle);
