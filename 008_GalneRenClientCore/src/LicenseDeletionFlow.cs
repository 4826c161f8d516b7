using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>Ergebnis einer Löschung der Lizenz-Identität.</summary>
/// <param name="ExpectedByUtc">Zeitpunkt, bis zu dem der Abschluss erwartet wird, sofern bekannt.</param>
public sealed record LicenseIdentityDeletionResult(
    LicenseIdentityDeletionOutcome Outcome,
    bool StoreSubscriptionContinues = false,
    bool SubscriptionCanceled = false,
    DateTimeOffset? ExpectedByUtc = null);

/// <summary>Stand eines Löschauftrags für die Lizenz-Identität.</summary>
public sealed record LicenseDeletionStatus(
    LicenseDeletionProgress Progress,
    DateTimeOffset? ExpectedByUtc,
    DateTimeOffset? CompletedAtUtc,
    bool Interrupted = false);
