namespace GalneRen.Client.Core;

/// <summary>
/// Overlays the personal subject's status on the organization subject's when both are
/// shown at once (shell header, Personal Plan screen). An active subscription on either
/// side wins.
/// </summary>
public static class LicenseStatusMerge
{
    /// <summary>Picks the status worth reporting — organization's unless only personal has Pro.</summary>
    public static LicenseStatus Merge(LicenseStatus organization, LicenseStatus personal)
    {
        // Organization Pro is checked first, so when both sides are active the organization status
        // is the one returned.
        if (organization.PremiumActive)
        {
            return organization;
        }

        if (personal.PremiumActive)
        {
            return personal;
        }

        // Pin the organization subject's header (and the badge riding with it) unless
        // organization membership is silenced and personal's own plan is the real story.
        if (!LicenseReminderGate.Applies(organization) && LicenseReminderGate.Applies(personal))
        {
            return personal;
        }

        return organization;
    }
}
