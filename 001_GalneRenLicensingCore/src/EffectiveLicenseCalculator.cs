using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// The one place (architecture decision #5) that turns a set of confirmed license sources
/// into a single <see cref="EffectiveLicense"/>.
/// </summary>
/// <remarks>
/// Pure: no IO, no DbContext, no wall clock. It reads the persisted entitlement tables as
/// plain data and returns a value; persisting the result is the caller's job.
/// <para>
/// The CALCULATOR IS STATELESS BETWEEN REQUESTS — this is guardrail G6. Nothing here may hold
/// license state: no static cache, no field assigned during <see cref="Compute"/>. Every bit
/// of the answer must come back out of the persisted sources the caller re-reads each time.
/// That is precisely why the API can run as many instances as it likes and still agree:
/// they share PostgreSQL, not memory.
/// </para>
/// </remarks>
public sealed class EffectiveLicenseCalculator
{
    /// <summary>
    /// Computes the effective license for <paramref name="userId"/> from the account's
    /// <strong>confirmed</strong> sources.
    /// </summary>
    /// <param name="userId">The account the sources belong to.</param>
    /// <param name="activeSources">
    /// The account's currently-confirmed sources, already mapped to plain input values by the
    /// caller. May be empty — a free account with no entitlements is a valid input.
    /// </param>
    /// <param name="licenseRevision">
    /// The account's current server-side revision, which becomes
    /// <see cref="EffectiveLicense.LicenseRevision"/>. Supplied by the caller (from
    /// <see cref="Domain.LicenseStateRevision"/>) rather than computed here.
    /// </param>
    /// <returns>The resolved license. Never null: an account with no sources resolves to
    /// <see cref="EffectiveLicense.None"/>.</returns>
    public EffectiveLicense Compute(
        Guid userId,
        IReadOnlyCollection<ActiveLicenseInput> activeSources,
        long licenseRevision)
    {
        // Early return also means the revision the caller supplied is dropped; the None state
        // always carries revision 0.
        if (activeSources.Count == 0)
        {
            return EffectiveLicense.None(userId);
        }

        // Sets absorb duplicates, so two sources of the same kind, or overlapping feature lists,
        // collapse to one entry each.
        var features = new HashSet<LicenseFeature>();
        var sourceKinds = new HashSet<LicenseSourceKind>();
        var effectiveKinds = new HashSet<LicenseSourceKind>();
        var suppressedKinds = new HashSet<LicenseSourceKind>();
        // Plan only ever rises in the loop, relying on the enum's numeric order: with Professional
        // below Organization, the organization plan wins whenever an effective organization source
        // exists.
        var plan = LicensePlan.None;
        Guid? organizationId = null;

        // Suppression: when an organization license is present on the account, a personal
        // PLAN contributes nothing worth having.
        //
        // Without this, an account with both an organization admitted to the family and its
        // own individual subscription resolves to the OR of all of it — at best wasteful, and
        // at worst a route to the organization's features that the admin's roster never
        // granted them.
        //
        // Only plans are suppressed. Google Play is suppressed too, deliberately: for a
        // family plan the seat-holder's entitlement is a *promotion* of the same agreement,
        // and granting it alongside the family license would double-grant. The admin's
        // organization license then covers the seat — which is exactly the model the
        // organization-account vertical wants.
        //
        // This does not gate anything; it only decides which sources feed the answer.
        var organizationPresent = activeSources.Any(s => s.Kind == LicenseSourceKind.Organization);

        foreach (var source in activeSources)
        {
            // Recorded before the suppression check so Sources lists every confirmed kind,
            // suppressed or not.
            sourceKinds.Add(source.Kind);

            // OrganizationSeat is not personal, so it is never suppressed and still contributes
            // even alongside an organization license.
            if (organizationPresent && IsPersonalKind(source.Kind))
            {
                suppressedKinds.Add(source.Kind);
                continue;
            }

            effectiveKinds.Add(source.Kind);

            foreach (var feature in FeatureCatalog.FeaturesFor(source.Kind))
            {
                features.Add(feature);
            }

            var sourcePlan = FeatureCatalog.PlanFor(source.Kind);
            // Only effective sources raise the plan, so a suppressed personal source cannot lift
            // it to Professional.
            if (sourcePlan > plan)
            {
                plan = sourcePlan;
            }

            // If several organization sources carry ids, the last one iterated wins; a source
            // without an id leaves any earlier id in place.
            if (source.Kind == LicenseSourceKind.Organization && source.OrganizationId is { } org)
            {
                organizationId = org;
            }
        }

        return new EffectiveLicense(
            userId,
            plan,
            features,
            sourceKinds,
            effectiveKinds,
            suppressedKinds,
            organizationId,
            licenseRevision);
    }

    /// <summary>
    /// Personal sources: a plan bought for one account, which a organization license on the
    /// same account supersedes. <see cref="LicenseSourceKind.UnclassifiedPlay"/> is here too
    /// on purpose — see <see cref="Compute"/>.
    /// </summary>
    private static bool IsPersonalKind(LicenseSourceKind kind)
    {
        // Anything outside this list, including Organization and OrganizationSeat, counts as not
        // personal and is never suppressed.
        return kind switch
        {
            LicenseSourceKind.AdminGrant
                or LicenseSourceKind.Trial
                or LicenseSourceKind.Promotional
                or LicenseSourceKind.GooglePlaySubscription
                or LicenseSourceKind.GooglePlayOneTime
                or LicenseSourceKind.UnclassifiedPlay => true,
            _ => false,
        };
    }
}
