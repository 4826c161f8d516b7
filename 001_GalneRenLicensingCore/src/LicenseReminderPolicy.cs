/*
 * Decides whether a lease needs validation and whether a grace reminder is due. A reminder is due
 * at once if none was sent, then daily at Warning and hourly at Urgent; other levels never remind.
 */
using GalneRen.Licensing.Contracts;

namespace GalneRen.Licensing.Core;

public static class LicenseReminderPolicy
{
    public static readonly TimeSpan DailyInterval = TimeSpan.FromDays(1);
    public static readonly TimeSpan HourlyInterval = TimeSpan.FromHours(1);

    public static bool RequiresValidation(string plan, int featureCount)
    {
        // Plan names compare ordinally and case-sensitively, and a plan with zero features never
        // requires validation.
        return featureCount > 0
            && (plan == "professional" || plan == "organization");
    }

    public static bool ShouldRemind(GraceLevel level, DateTimeOffset? lastReminderUtc, DateTimeOffset now)
    {
        return level switch
        {
            GraceLevel.Warning => lastReminderUtc is null || now - lastReminderUtc.Value >= DailyInterval,
            GraceLevel.Urgent => lastReminderUtc is null || now - lastReminderUtc.Value >= HourlyInterval,
            _ => false,
        };
    }
}
