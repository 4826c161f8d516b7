/*
 * Builds an unsigned LicenseLease from an effective license. It copies identity, plan and feature
 * names, and stamps issue, warning and expiry times from the injected TimeProvider, so tests can
 * fix the clock.
 */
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

    public LicenseLease Create(EffectiveLicense license, Guid deviceId, string leaseId)
    {
        // One clock reading feeds all three timestamps, so warning is always exactly 72 hours and
        // expiry 240 hours after issue.
        var now = _clock.GetUtcNow();

        return new LicenseLease(
            LeaseId: leaseId,
            UserId: license.UserId,
            DeviceId: deviceId,
            OrganizationId: license.OrganizationId,
            Plan: FeatureCatalog.PlanName(license.Plan),
            Features: license.FeatureWireNames,
            IssuedAtUtc: now,
            WarningAtUtc: now + LicensingLimits.GraceWarning,
            ExpiresAtUtc: now + LicensingLimits.GraceExpiry,
            LicenseRevision: license.LicenseRevision);
    }
}
