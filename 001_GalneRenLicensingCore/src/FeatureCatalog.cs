using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// The single mapping — architecture decision #6 — from "what license this account has" to
/// "which features it grants".
/// </summary>
/// <remarks>
/// <para>
/// This is deliberately the ONLY place in the system that knows. Every
/// <see cref="LicenseSourceKind"/>, and every future entitlement source (a Stripe webhook, a
/// manual grant, an admin console), maps to <i>named features from this catalog</i> and
/// nothing else — it never grants a bare tier or plan name (guardrail G1).
/// </para>
/// <para>
/// Because every grant flows through here, a single missing mapping here is the single place
/// an entitlement would silently go unrealized. A kind the catalog does not map returns an
/// empty set rather than falling back to "professional", which would hand out the paid tier
/// for a source the system could not even place.
/// </para>
/// </remarks>
public static class FeatureCatalog
{
    /// <summary>
    /// The feature set a license source kind grants: Professional's, or Organization's when
    /// the kind is organization-scoped. ORS1 — FAM-23,
    /// <c>api/docs/organization-license-spec.md#42[-41]</c>: the organization's PRO-equivalent
    /// feature set EXCLUDES the user-level <c>multipleProfiles</c> child-profile capability.
    /// </summary>
    public static IReadOnlyList<LicenseFeature> FeaturesFor(LicenseSourceKind kind)
    {
        // The same shared arrays are returned on every call; callers copy out of them and must not
        // cast and modify them.
        return kind switch
        {
            LicenseSourceKind.Organization => OrganizationSet,
            LicenseSourceKind.AdminGrant => ProfessionalSet,
            LicenseSourceKind.Trial => ProfessionalSet,
            LicenseSourceKind.Promotional => ProfessionalSet,
            LicenseSourceKind.GooglePlaySubscription => ProfessionalSet,
            LicenseSourceKind.GooglePlayOneTime => ProfessionalSet,
            LicenseSourceKind.UnclassifiedPlay => ProfessionalSet,
            LicenseSourceKind.OrganizationSeat => OrganizationSet,

            // Any kind not placed above earns nothing rather than earning Professional.
            _ => Array.Empty<LicenseFeature>(),
        };
    }

    /// <summary>The plan a source kind resolves to.</summary>
    public static LicensePlan PlanFor(LicenseSourceKind kind)
    {
        // Every kind other than the two organization kinds maps to Professional here, including
        // kinds that FeaturesFor maps to an empty set; such a source can lift the plan while
        // granting no features.
        return kind switch
        {
            LicenseSourceKind.Organization => LicensePlan.Organization,
            LicenseSourceKind.OrganizationSeat => LicensePlan.Organization,
            _ => LicensePlan.Professional,
        };
    }

    // ORS1 (FAM-23): the organization's PRO-equivalent set — every Professional feature EXCEPT
    // multipleProfiles.
    private static readonly LicenseFeature[] OrganizationSet =
    [
        LicenseFeature.PremiumSelfKnowledge,
        LicenseFeature.AdvancedInsights,
        LicenseFeature.ActiveBehaviorTraining,
    ];

    // The Professional feature set, in a stable order so two calculations over the same
    // entitlements produce the same arrays.
    private static readonly LicenseFeature[] ProfessionalSet =
    [
        LicenseFeature.PremiumSelfKnowledge,
        LicenseFeature.AdvancedInsights,
        LicenseFeature.ActiveBehaviorTraining,
        LicenseFeature.MultipleProfiles,
    ];

    /// <summary>Human-readable plan name, for the decision log only — never a wire value.</summary>
    public static string PlanName(LicensePlan plan)
    {
        // Unmapped plans, None included, fall to "none".
        return plan switch
        {
            LicensePlan.Professional => "professional",
            LicensePlan.Organization => "organization",
            _ => "none",
        };
    }
}
