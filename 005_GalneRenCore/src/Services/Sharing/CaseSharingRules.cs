namespace GalneRen.Core.Services.Sharing;

/// <summary>Pure rules of case sharing and responsibility transfer; unit-testable without Services.</summary>
public static class CaseSharingRules
{
    /// <summary>Availability of sharing functions, independent of WPF and the UI layer (BUILD spec § 6.12).</summary>
    public static CaseSharingAvailability Availability(bool serverBound, bool serverReachable)
    {
        // A missing server binding outranks reachability, so the reachable flag is ignored until a
        // server is bound.
        if (!serverBound)
        {
            return CaseSharingAvailability.NotConnected;
        }

        return serverReachable ? CaseSharingAvailability.Full : CaseSharingAvailability.Offline;
    }

    /// <summary>Removing someone is offered only when connected, permissions derive individually.</summary>
    public static bool CanRemoveParticipant(bool connected, bool viaTeam, bool isSelf)
    {
        // All three conditions must hold. Someone who joined through a team, and the current user,
        // are never removable here, even when online.
        return connected && !viaTeam && !isSelf;
    }

    /// <summary>Selection list for "Share with colleague", without colleagues already involved (BUILD spec § 6.13).</summary>
    public static IReadOnlyList<T> ShareCandidates<T>(IEnumerable<T> colleagues, Func<T, Guid> userId,
        IEnumerable<Guid> participantIds)
    {
        // Lookup goes through a set, so duplicate participant IDs do no harm. Duplicate colleagues
        // are kept as given.
        var taken = participantIds.ToHashSet();
        return colleagues.Where(c => !taken.Contains(userId(c))).ToList();
    }

    /// <summary>The local calendar boundaries of an absence converted to real UTC boundaries (CONC-05).</summary>
    public static (DateTimeOffset From, DateTimeOffset Until) DelegationWindow(DateTime fromLocalDate,
        DateTime untilLocalDate, TimeZoneInfo zone)
    {
        // An absence is a day window in local time: from the start of its start day up to, and excluding, the following day. The time boundaries thus form the real transition of the day; unspecified/local moments are deliberately interpreted in the time zone of the device, because the device runs in it when the absence is set (CONC-05).
        var fromMoment = DateTime.SpecifyKind(fromLocalDate.Date, DateTimeKind.Unspecified);
        // Adding a day makes the end exclusive. An absence from 3 to 5 March ends at 6 March 00:00
        // local time.
        var untilMoment = DateTime.SpecifyKind(untilLocalDate.Date.AddDays(1), DateTimeKind.Unspecified);
        // The offset is looked up separately for each boundary. If a window crosses a
        // daylight-saving change, one end can use +01:00 and the other +02:00.
        var from = new DateTimeOffset(fromMoment, zone.GetUtcOffset(fromMoment));
        var until = new DateTimeOffset(untilMoment, zone.GetUtcOffset(untilMoment));
        return (from.ToUniversalTime(), until.ToUniversalTime());
    }

    /// <summary>Validity window of an absence (BUILD spec § 6.12, CONC-05): end not before start nor before today, and at most <paramref name="maxDays"/> days long.</summary>
    public static bool IsDelegationWindowValid(DateTime fromLocalDate, DateTime untilLocalDate,
        DateTime todayLocal, int maxDays)
    {
        // The start may lie in the past. Only an end before the start, or an end before today, is
        // rejected.
        if (untilLocalDate.Date < fromLocalDate.Date || untilLocalDate.Date < todayLocal.Date)
        {
            return false;
        }

        // The day count includes both ends. 1 to 3 March gives 2 + 1 = 3 days, and a single day
        // gives 1. A maxDays of zero or less rejects every window.
        return (untilLocalDate.Date - fromLocalDate.Date).TotalDays + 1 <= maxDays;
    }
}
