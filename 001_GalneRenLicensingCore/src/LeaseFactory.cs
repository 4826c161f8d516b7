using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

/// <summary>Issues assertion leases. Time is a <see cref="TimeProvider"/>.</summary>
public sealed class LeaseFactory
{
    private readonly TimeProvider _clock;

    public LeaseFactory(TimeProvider clock)
    {
        _clock = clock;
    }

    /// <summary>
    /// Times come only from the injected clock, so tests can pin them. With now at 12:00, renewal
    /// is due 72 hours later and grace ends 240 hours later.
    /// </summary>
    public LicenseLease Create(EffectiveLicense license, Guid deviceId, string leaseId)
    {
        var now = _clock.GetUtcNow();

        return new LicenseLease(
            leaseId: leaseId,
            userId: license.UserId,
            deviceId: deviceId,
            organizationId: license.OrganizationId,
            plan: FeatureCatalog.PlanName(license.Plan),
            features: license.FeatureWireNames,
            issuedAtUtc: now,
            renewAfterUtc: now + LicensingLimits.GraceWarning,
            graceUntilUtc: now + LicensingLimits.GraceExpiry,
            licenseRevision: license.LicenseRevision);
    }
}
