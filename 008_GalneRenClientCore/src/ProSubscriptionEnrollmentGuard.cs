using GalneRen.Licensing.Contracts;

namespace GalneRen.Client.Core;

/// <summary>
/// Decides a Pro opt-in from the premium plan and the live store subscription state.
/// A cancelled store subscription allows the opt-in, an actively renewing one blocks it,
/// and an indeterminate state blocks it as well.
/// </summary>
public static class ProSubscriptionEnrollmentGuard
{
    /// <summary>The Professional tier — the only plan that requires a store check.</summary>
    public const string ProfessionalPlan = "professional";

    public static bool RequiresStoreCheck(bool premiumActive, string? plan)
        => premiumActive && plan == ProfessionalPlan;

    public static EnrollmentGuardDecision Evaluate(
        bool premiumActive, string? plan, StoreSubscriptionState state)
    {
        // Every other plan, or inactive premium, is allowed without consulting the store.
        if (!RequiresStoreCheck(premiumActive, plan))
            return EnrollmentGuardDecision.Allowed;

        // Unknown or any unlisted state blocks, so a failed store query never lets a double
        // subscription through.
        return state switch
        {
            StoreSubscriptionState.ActiveRenewing => EnrollmentGuardDecision.BlockedActiveSubscription,
            StoreSubscriptionState.ActiveCancelled => EnrollmentGuardDecision.Allowed,
            _ => EnrollmentGuardDecision.BlockedIndeterminate,
        };
    }
}
