/*
 * Finds the service rate item for an activity type on a date. Candidates keeps active items whose
 * date window covers the date and that are either generic or tied to that type. Resolve also drops
 * kilometer-billed items and returns one winner, or null when none or several remain.
 */
using GalneRen.Core.Domain;

namespace GalneRen.Core.Services;

public static class RateResolver
{
    public static IReadOnlyList<ServiceRateItem> Candidates(
        IEnumerable<ServiceRateItem> items,
        Guid? activityTypeId,
        DateOnly date)
    {
        ArgumentNullException.ThrowIfNull(items);

        return items.Where(i => i.IsActive)
            .Where(i => WithinWindow(i, date))
            .Where(i => i.ActivityTypeId is null
                || i.ActivityTypeId == activityTypeId)
            .ToList();
    }

    public static ServiceRateItem? Resolve(
        IEnumerable<ServiceRateItem> items,
        Guid? activityTypeId,
        DateOnly date)
    {
        var candidates = Candidates(items, activityTypeId, date)
            .Where(i => i.BillingUnit != BillingUnit.Kilometer)
            .ToList();

        if (candidates.Count == 0)
        {
            return null;
        }

        if (candidates.Count == 1)
        {
            return candidates[0];
        }

        // With several left, only an item tied to the exact, non-null activity type wins. Two
        // generic items, or two specific ones, yield null.
        var matching = candidates
            .Where(i => i.ActivityTypeId == activityTypeId && activityTypeId is not null)
            .ToList();

        return matching.Count == 1 ? matching[0] : null;
    }

    private static bool WithinWindow(ServiceRateItem item, DateOnly date)
    {
        // Both bounds are inclusive, and a missing bound leaves that side open.
        if (item.StartDate is { } start && date < start)
        {
            return false;
        }

        if (item.EndDate is { } end && date > end)
        {
            return false;
        }

        return true;
    }
}
