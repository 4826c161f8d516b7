/*
 * Records holding a customer's subscription state and entitlements, with a check for whether a
 * named entitlement is active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FF = GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

public sealed record RevenueCatEntitlement(
    string Identifier,
    bool IsActive,
    DateTimeOffset? ExpiresAtUtc,
    string ProductIdentifier,
    FF.LicenseSourceKind Store);

public sealed record RevenueCatCustomerInfo(
    string AppUserId,
    FF.SubscriptionState State,
    IReadOnlyList<RevenueCatEntitlement> Entitlements,
    DateTimeOffset RetrievedAtUtc)
{
    /// <summary>
    /// True only if an active entitlement has exactly this identifier, compared case-sensitively;
    /// an empty list gives false.
    /// </summary>
    public bool HasActiveEntitlement(string identifier)
        => Entitlements.Any(e => e.IsActive && string.Equals(e.Identifier, identifier, StringComparison.Ordinal));
}
