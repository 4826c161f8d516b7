using GalneRen.Client.Core;
using GalneRen.Licensing.Contracts;

namespace GalneRen.Desktop.Services.Licensing;

/// <summary>Why a recovery is (not) allowed (LICENSING.md A 11).</summary>
public enum ProRecoverDecision
{
    Allowed,
    InvalidInput,
    SameIdentity,
    BlockedActiveSubscription,
}

/// <summary>The recover guard as a pure function (LICENSING.md A 11): blocks while an active
/// subscription is managed by "paddle"; without a billing status it falls back to an active
/// professional plan on the personal slot.</summary>
public static class ProRecoverGuard
{
    /// <summary>
    /// Compared against the trimmed length. For example, a code of 10 characters with 3 surrounding
    /// spaces counts as 7 and is InvalidInput.
    /// </summary>
    public const int MinimumRecoveryCodeLength = 8;

    public static ProRecoverDecision Evaluate(
        Guid? currentUserId, string? requestedId, string? recoveryCode,
        ProStatusResponse? billing, LicenseStatus? personal)
    {
        // Input is validated first, so malformed input is InvalidInput even for the current
        // identity. Guid.Empty is rejected.
        if (!Guid.TryParse(requestedId?.Trim(), out var requested) || requested == Guid.Empty
            || string.IsNullOrWhiteSpace(recoveryCode)
            || recoveryCode.Trim().Length < MinimumRecoveryCodeLength)
            return ProRecoverDecision.InvalidInput;
        if (currentUserId == requested) return ProRecoverDecision.SameIdentity;

        // Fresh device: nothing on this side can block the recovery.
        if (currentUserId is null) return ProRecoverDecision.Allowed;

        // A billing status, when present, decides alone and the personal slot is ignored. An
        // active subscription not managed by "paddle" is allowed; the match is case-sensitive.
        if (billing is not null)
        {
            var paddleActive = billing.ProActive
                && billing.ManagedBy.Contains("paddle", StringComparer.Ordinal);
            return paddleActive ? ProRecoverDecision.BlockedActiveSubscription : ProRecoverDecision.Allowed;
        }

        // This fallback blocks only an active plan named exactly "professional", using an ordinal
        // comparison.
        var professionalActive = personal is { PremiumActive: true }
            && string.Equals(personal.Plan, "professional", StringComparison.Ordinal);
        return professionalActive ? ProRecoverDecision.BlockedActiveSubscription : ProRecoverDecision.Allowed;
    }
}
