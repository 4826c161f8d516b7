using System;
using System.Collections.Generic;

namespace GalneRen.Licensing.Contracts;

/// <summary>
/// One panel's last-known Pro link state on a device. Sent after the device
/// signs the server-issued challenge with its registered key, proving it owns
/// the linked installation.
/// </summary>
public sealed record ProLinkRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge,
    string LinkRequest,
    bool Explicit = false);

/// <summary>
/// Acknowledges a (re)issued panel Pro link. ProExpiresAtUtc is informational
/// only: comparing it against the device clock would brick Pro for anyone with a
/// skewed clock, so an elapsed horizon is never turned into entitlement locally.
/// </summary>
public sealed record ProLinkResponse(
    Guid OrganizationId,
    Guid PanelUserId,
    DateTimeOffset LinkedAtUtc,
    DateTimeOffset? ProExpiresAtUtc);

/// <summary>
/// One panel's user-scoped Pro link state, as reported by the server. Per-user
/// (not per-organization) so one family's device can resolve Pro for another
/// family it joined as a member only after a cryptographic claim of that
/// family's panel org id, without ever carrying the panel's server-minted org
/// ids across (a panel-minted organization id can otherwise double as a valid
/// family-app organization id). ProActive is the server's own
/// assignment-plus-override decision, including manual overrides of either sign.
/// </summary>
public sealed record OrganizationProLink(
    Guid UserId,
    bool ProActive,
    DateTimeOffset LinkedAtUtc,
    DateTimeOffset? ProExpiresAtUtc);

/// <summary>
/// The device's last-seen state of every panel it has ever linked to.
/// </summary>
public sealed record OrganizationProLinksResponse(IReadOnlyList<OrganizationProLink> Links);

/// <summary>
/// Revokes one panel's Pro link identity. <paramref name="UserId"/> is
/// required, not optional: a null-id link shares
/// the org's Pro server-wide, so letting the unauthenticated device that created
/// it un-share it for every other device was an open Pro-sharing revocation.
/// </summary>
public sealed record ProLinkRevokeRequest(Guid UserId);

/// <summary>
/// Revoked reports whether a link was removed by this call; false is an ordinary answer, not an
/// error.
/// </summary>
public sealed record ProLinkRevokeResponse(bool Revoked);

/// <summary>
/// Store-of-purchase UI owners shared with the backend Guard. The manager string
/// is a cross-manager release blocker: the activation guard compares it between
/// an incoming signed activation and the cached entitlement.
/// </summary>
public static class ProBillingManagers
{
    /// <summary>
    /// These values are compared as exact strings between a signed activation and the cached
    /// entitlement, so changing one's spelling makes existing entitlements stop matching new
    /// activations from the same store.
    /// </summary>
    public const string Paddle = "paddle";
    public const string AppStore = "app_store";
    public const string GooglePlay = "google_play";
    public const string Web = "web";
    public const string Promotional = "promotional";
    public const string Development = "development";

    /// <summary>
    /// Returns null for any source kind not listed, so a caller cannot assume every purchase source
    /// has a store name. Several kinds share one name: RevenueCatWeb and Stripe both map to "web",
    /// so the activation guard treats those two as the same store.
    /// </summary>
    public static string? For(LicenseSourceKind kind) =>
        kind switch
        {
            LicenseSourceKind.Paddle => Paddle,
            LicenseSourceKind.AppleAppStore => AppStore,
            LicenseSourceKind.GooglePlay => GooglePlay,
            LicenseSourceKind.RevenueCatWeb => Web,
            LicenseSourceKind.Stripe => Web,
            LicenseSourceKind.Promotional => Promotional,
            LicenseSourceKind.Development => Development,
            _ => null,
        };
}

/// <summary>
/// A device's request to start the paired panel's Paddle checkout. Reuses the
/// panel-link proof-of-possession (a fresh server-issued challenge id signed
/// with the device's registered key) because that is exactly the assertion the
/// server needs before it will act on a device's organization id at all; a
/// parallel websecret header would have duplicated, in a second header,
/// exactly what this envelope already proves.
/// </summary>
public sealed record ProCheckoutRequest(
    Guid UserId,
    Guid DeviceRegistrationId,
    string ChallengeId,
    string SignedChallenge,
    string Interval);
