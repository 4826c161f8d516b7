using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>
/// The complete, resolved licensing state of one account: every feature it grants, which
/// kinds they came from, and the snapshot revision it was computed from.
/// </summary>
/// <remarks>
/// Derived entirely from a set of confirmed sources — it carries no grace state of its own.
/// Grace applies to the local snapshot as a whole, not to individual features, so it lives
/// on the snapshot rather than here. An empty <see cref="Features"/> set with
/// <see cref="Plan"/> <see cref="LicensePlan.None"/> means "no active license".
/// </remarks>
public sealed record EffectiveLicense(
    Guid UserId,
    LicensePlan Plan,
    IReadOnlyCollection<LicenseFeature> Features,
    IReadOnlyCollection<LicenseSourceKind> Sources,
    IReadOnlyCollection<LicenseSourceKind> EffectiveSources,
    IReadOnlyCollection<LicenseSourceKind> SuppressedSources,
    Guid? OrganizationId,
    long LicenseRevision)
{
    /// <summary>
    /// Both conditions must hold: a plan with an empty feature set, or features with plan None,
    /// does not count as licensed.
    /// </summary>
    public bool HasAnyLicense
    {
        get { return Plan != LicensePlan.None && Features.Count > 0; }
    }

    /// <summary>
    /// Membership test on the resolved set only; suppressed sources never reach it, so a personal
    /// feature hidden by an organization license reports false.
    /// </summary>
    public bool Has(LicenseFeature feature)
    {
        return Features.Contains(feature);
    }

    /// <summary>
    /// Sorted ordinally so the list is the same whatever the set's iteration order, which keeps
    /// output from equal states identical.
    /// </summary>
    public IReadOnlyList<string> FeatureWireNames
    {
        get
        {
            return Features
                .Select(LicenseFeatureNames.ToWireName)
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
        }
    }

    /// <summary>
    /// Lists every confirmed kind, including suppressed ones; use EffectiveSourceNames for the
    /// kinds that actually granted features.
    /// </summary>
    public IReadOnlyList<string> SourceNames
    {
        get
        {
            return Sources
                .Select(s => s.ToString())
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
        }
    }

    /// <summary>
    /// The sources that actually granted something: <see cref="SourceNames"/>, minus any
    /// the same-account suppression rule pushed aside.
    /// </summary>
    public IReadOnlyList<string> EffectiveSourceNames
    {
        get
        {
            return EffectiveSources
                .Select(s => s.ToString())
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
        }
    }

    /// <summary>
    /// Sources that contributed nothing because an organization license is present on the
    /// same account. Empty in almost every real snapshot.
    /// </summary>
    public IReadOnlyList<string> SuppressedSourceNames
    {
        get
        {
            return SuppressedSources
                .Select(s => s.ToString())
                .OrderBy(x => x, StringComparer.Ordinal)
                .ToList();
        }
    }

    /// <summary>The empty state: no license of any kind.</summary>
    public static EffectiveLicense None(Guid userId)
    {
        // Revision 0 and no organization id; the empty arrays keep every collection non-null so
        // callers can count and enumerate without checks.
        return new EffectiveLicense(
            userId,
            LicensePlan.None,
            Array.Empty<LicenseFeature>(),
            Array.Empty<LicenseSourceKind>(),
            Array.Empty<LicenseSourceKind>(),
            Array.Empty<LicenseSourceKind>(),
            null,
            0);
    }
}
